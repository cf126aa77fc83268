namespace Mivoto.Models
{
    /// <summary>
    /// The Dokan environment the module reads from the DokanEnv resource (YAML). No caller reads a
    /// field of it yet, so it holds none and the resource is an empty mapping.
    /// </summary>
    public class DokanEnv
    {
    }
}
