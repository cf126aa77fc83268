/*
 * Wraps a scheme string and returns it unchanged from ToString; IsProject is true only when the
 * scheme is exactly project.
 */
namespace Libms2.Model
{
    public class ItemScheme
    {
        private readonly string _scheme;

        public ItemScheme(string scheme)
        {
            _scheme = scheme;
            IsProject = scheme == "project";
        }

        public bool IsProject { get; }

        public override string ToString()
        {
            return _scheme;
        }
    }
}
