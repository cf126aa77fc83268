/*
 * Holds a string text_value and a nullable property_value that starts null.
 */
namespace Libms2.Model.Prop
{
    public class TextProp : IBaseProp
    {
        public int? property_value = null;
        public string text_value;
    }
}
