/*
 * Carries search keywords in a list that starts empty, not null.
 */
using System.Collections.Generic;

namespace Libms2.Model.Search
{
    public class Request
    {
        public List<string> Keywords { get; set; } = new List<string>();
    }
}
