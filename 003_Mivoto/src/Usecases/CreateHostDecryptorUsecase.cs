/*
 * Factory delegate returning an ICryptoTransform, named for decrypting host data.
 */
using LibSync;
using System.Security.Cryptography;

namespace Mivoto.Usecases
{
    public delegate ICryptoTransform CreateHostDecryptorUsecase();
}
