/*
 * Reports whether cloud sync may be turned on: the client must be ready and its enterprise
 * features must allow sync.
 */
using System;

namespace Mivoto.Usecases.CloudSync
{
    /// <summary>
    /// プランで MivotoSync を使えるかテストする
    /// </summary>
    public class QualificationTestUsecase
    {
        private readonly Lazy<MivotoClient> _client;
        
        public QualificationTestUsecase(Lazy<MivotoClient> client)
        {
            _client = client;
        }

        /// <summary>
        /// プランで MivotoSync を使えるかテストする
        /// </summary>
        public bool CanActivateCloudSync()
        {
            var client = _client.Value;
            // The && short-circuits, so EnterpriseFeature is not read while the client is not
            // ready.
            return client.Ready && client.EnterpriseFeature.UseSync;
        }
    }
}
