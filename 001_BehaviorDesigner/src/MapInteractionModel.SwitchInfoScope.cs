public partial class MapInteractionModel
{
    /// <summary>
    /// The environment object info of a switch operation (texts, tool wear), handed to
    /// ApplySwitchOperation.
    /// </summary>
    public struct SwitchInfoScope
    {
        public EnvironmentObjInfo envObjInfo;
    }
}
