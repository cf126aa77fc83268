/*
 * Holds a string string_value and a nullable property_value that starts null.
 */
namespace Libms2.Model.Prop
{
    public class StringProp : IBaseProp
    {
        public int? property_value = null;
        public string string_value;
    }
}
