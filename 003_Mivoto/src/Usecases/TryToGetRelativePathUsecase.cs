using Mivoto.Extensions;

namespace Mivoto.Usecases
{
    /// <summary>
    /// 2つのパラメータから相対パスを算出します
    /// </summary>
    /// <param name="fullPath"></param>
    /// <param name="basePath"></param>
    /// <returns></returns>
    public delegate string TryToGetRelativePathUsecase(string fullPath, string basePath);
}
