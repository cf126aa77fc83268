/*
 * Adds nothing to JsonResponse; callers read the raw Js object directly.
 */
namespace Libms2 {
    public class PutClientApplicationResponse : JsonResponse {
    }
}
