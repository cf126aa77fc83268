/*
 * Plain record pairing a numeric tag id with its word.
 */
namespace Libms2.Model
{
    public class Tag
    {
        public int id;
        public string word;
    }
}
