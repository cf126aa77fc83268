namespace Mivoto.Util
{
    /// <summary>
    /// Registered by the module and taken by LocalService; nothing in this tree calls a member of
    /// it, so it has none.
    /// </summary>
    public class FileDeleter
    {
    }
}
