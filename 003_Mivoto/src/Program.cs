namespace Mivoto
{
    /// <summary>
    /// The program's start (UserAgentBuilder reads its assembly).
    /// </summary>
    static class Program
    {
    }
}
