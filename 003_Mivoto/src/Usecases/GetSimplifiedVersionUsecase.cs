/*
 * Delegate mapping a version string to a simplified version string.
 */
namespace Mivoto.Usecases
{
    public delegate string GetSimplifiedVersionUsecase(string version);
}
