/*
 * Holds a string date_value and a nullable property_value that starts null.
 */
namespace Libms2.Model.Prop
{
    public class DateProp : IBaseProp
    {
        public int? property_value = null;
        public string date_value;
    }
}
