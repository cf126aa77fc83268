/*
 * Exposes the response JSON as an EnterpriseEntry sharing the same object.
 */
namespace Libms2
{
    public class GetEnterpriseResponse : JsonResponse
    {
        public EnterpriseEntry Entry
        {
            get
            {
                return new EnterpriseEntry { Js = Js };
            }
        }
    }
}
