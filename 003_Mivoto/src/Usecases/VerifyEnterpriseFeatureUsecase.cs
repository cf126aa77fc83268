using Mivoto.Util;
using Libms2.Model;

namespace Mivoto.Usecases
{
    /// <summary>
    /// プランで使用可能な機能
    /// </summary>
    public class VerifyEnterpriseFeatureUsecase
    {
        /// <summary>
        /// プランで使用可能な機能
        /// </summary>
        public EnterpriseFeature Verify(Enterprise enterprise)
        {
            // mivoto_type 1 is the only value that triggers the upgrade suggestion, and it
            // disables both sync and the web menu.
            var suggestPlanUpgrade = enterprise.mivoto_type == 1;
            // Sync needs both conditions: no upgrade suggestion and a plan in the explicit list
            // below. An unknown or null plan disables sync, so new plan codes have to be added
            // here.
            return new EnterpriseFeature
            {
                SuggestPlanUpgrade = suggestPlanUpgrade,
                // MivotoSync は、アップグレードを提案する場合は使えない
                // MivotoSync は、フリープランは使えない
                UseSync = !suggestPlanUpgrade
                    && (enterprise.plan == "trial"
                        || enterprise.plan == "custom"
                        || enterprise.plan == "2017"
                        || enterprise.plan == "mb"
                        || enterprise.plan == "2021"
                        || enterprise.plan == "u2025_3"
                        || enterprise.plan == "u2025_4"
                        || enterprise.plan == "u2025_5"
                        || enterprise.plan == "trial_u2025_3"
                        || enterprise.plan == "trial_u2025_4"),
                UseULDL = true,

                // 各種リンクは、アップグレードを提案する場合は使えない
                UseWebMenu = !suggestPlanUpgrade,
            };
        }
    }
}
