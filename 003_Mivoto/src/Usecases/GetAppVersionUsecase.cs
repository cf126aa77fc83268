/*
 * Delegate returning the application version as a string.
 */
using Mivoto.Util;

namespace Mivoto.Usecases
{
    public delegate string GetAppVersionUsecase();
}
