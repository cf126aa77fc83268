/*
 * Delegate returning a directory path for host data.
 */
namespace Mivoto.Usecases
{
    public delegate string GetHostDataDirUsecase();
}
