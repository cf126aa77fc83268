/*
 * Derives one identifier for the signed-in account by hashing the client's host and user ID
 * together, or gives null while the client is not ready.
 */
using System;

namespace Mivoto.Usecases.CloudSync
{
    /// <summary>
    /// ホスト名とユーザーID の組み合わせの識別子を算出する
    /// </summary>
    public class GetLoggedInUserHashUsecase
    {
        private readonly Sha256Usecase _sha256Usecase;
        private readonly Lazy<MivotoClient> _client;

        public GetLoggedInUserHashUsecase(Lazy<MivotoClient> client, Sha256Usecase sha256Usecase)
        {
            _sha256Usecase = sha256Usecase;
            _client = client;
        }

        /// <summary>
        /// ホスト名とユーザーID の組み合わせの識別子を算出する
        /// </summary>
        public string GetLoggedInUserHash()
        {
            var client = _client.Value;
            if (!client.Ready)
            {
                return null;
            }

            // For host h and user u the hashed text is "h/u", and the result is the Base64 form of
            // its SHA-256 digest.
            return _sha256Usecase.GetHashedBase64From($"{client.Host}/{client.UserId}");
        }
    }
}
