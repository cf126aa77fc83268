namespace Mivoto.Models
{
    /// <summary>
    /// The STORM update data the module reads from the StormUpdate resource (YAML). No caller reads
    /// a field of it yet, so it holds none and the resource is an empty mapping.
    /// </summary>
    public class StormUpdateModel
    {
    }
}
