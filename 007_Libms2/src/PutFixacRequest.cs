/*
 * Request carrying one Id, which is set through the WithUserId fluent method.
 */
namespace Libms2 {
    public class PutFixacRequest {
        public string Id;

        public PutFixacRequest WithUserId(string Id)
        {
            this.Id = Id;
            return this;
        }
    }
}
