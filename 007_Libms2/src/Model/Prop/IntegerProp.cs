/*
 * Holds an int integer_value and a nullable property_value that starts null.
 */
namespace Libms2.Model.Prop
{
    public class IntegerProp : IBaseProp
    {
        public int? property_value = null;
        public int integer_value;
    }
}
