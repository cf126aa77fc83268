/*
 * Internal interface exposing a current version number as an int.
 */
namespace Mivoto.Interfaces
{
    interface IVersionServer
    {
        int CurrentVersion { get; }
    }
}
