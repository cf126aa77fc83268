/*
 * Request type for fetching a user; it carries no parameters at all.
 */
namespace Libms2 {
    public class GetUserRequest {
        public GetUserRequest() {}
    }
}
