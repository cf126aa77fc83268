/*
 * Fluent request object carrying only the id of an enterprise to fetch.
 */
namespace Libms2
{
    public class GetEnterpriseRequest
    {
        public string Id { get; set; }

        public GetEnterpriseRequest WithId(string Id)
        {
            this.Id = Id;
            return this;
        }
    }
}
