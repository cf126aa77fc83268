/*
 * Describes a typed property definition. Each check compares type against an exact, case-sensitive
 * string, so a null or unknown type makes all four checks return false.
 */
namespace Libms2.Model
{
    public class Property
    {
        public int id;
        public int volume_id;
        public string type;
        public string name;

        public bool isString()
        {
            return "string".Equals(type);
        }
        public bool isInteger()
        {
            return "integer".Equals(type);
        }
        public bool isDate()
        {
            return "date".Equals(type);
        }
        public bool isText()
        {
            return "text".Equals(type);
        }
    }
}
