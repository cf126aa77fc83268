/*
 * Flattens a control tree depth-first in pre-order, yielding lazily as the caller enumerates.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Mivoto.Extensions
{
    static class ControlsExtensions
    {
        public static IEnumerable<Control> AllDescendants(this Control.ControlCollection controls)
        {
            foreach (Control one in controls)
            {
                yield return one;

                // Each child's whole subtree follows the child itself, so a parent always comes
                // before its descendants.
                foreach (Control c in AllDescendants(one.Controls))
                    yield return c;
            }
        }
    }
}
