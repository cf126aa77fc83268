using System;
using System.Security.Cryptography;

namespace Mivoto.Util
{
    /// <summary>
    /// The codec of the hosts data beside Mivoto.exe. The product's key for it is its hidden data
    /// and is not in this tree, so this codec passes the bytes through unchanged: the hosts data
    /// shipped here is plain YAML.
    /// </summary>
    public class YCodec
    {
        public static YCodec Codec() => new YCodec();

        public ICryptoTransform CreateDecryptor() => new PassThrough();

        private class PassThrough : ICryptoTransform
        {
            public int InputBlockSize => 1;
            public int OutputBlockSize => 1;
            public bool CanTransformMultipleBlocks => true;
            public bool CanReuseTransform => true;

            public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
            {
                Buffer.BlockCopy(inputBuffer, inputOffset, outputBuffer, outputOffset, inputCount);
                return inputCount;
            }

            public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
            {
                var output = new byte[inputCount];
                Buffer.BlockCopy(inputBuffer, inputOffset, output, 0, inputCount);
                return output;
            }

            public void Dispose()
            {
            }
        }
    }
}
