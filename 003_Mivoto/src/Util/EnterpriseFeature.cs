namespace Mivoto.Util
{
    /// <summary>
    /// What the team's plan lets the client do (VerifyEnterpriseFeatureUsecase).
    /// </summary>
    public class EnterpriseFeature
    {
        public bool SuggestPlanUpgrade { get; set; }
        public bool UseSync { get; set; }
        public bool UseULDL { get; set; }
        public bool UseWebMenu { get; set; }
    }
}
