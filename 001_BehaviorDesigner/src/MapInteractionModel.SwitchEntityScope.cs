public partial class MapInteractionModel
{
    /// <summary>
    /// The environment entity a switch operation works on, handed to ApplySwitchOperation.
    /// </summary>
    public struct SwitchEntityScope
    {
        public EnvironmentEntity environmentEntity;
    }
}
