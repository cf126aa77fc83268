/*
 * Exposes the response JSON as a UserEntry sharing the same object.
 */
namespace Libms2 {
    public class GetUserResponse : JsonResponse {
        public UserEntry User {
            get {
                return new UserEntry {
                    Js = Js
                };
            }
        }
    }
}
