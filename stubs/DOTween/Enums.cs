// Stand-in for the DOTween tween library: its enums and delegates.
namespace DG.Tweening
{
    public delegate void TweenCallback();
    internal delegate T DOGetter<out T>();
    internal delegate void DOSetter<in T>(T pNewValue);

    /// <summary>
    /// Unlike DOTween's Ease, this has no INTERNAL_Zero or INTERNAL_Custom members.
    /// </summary>
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic,
        InOutCubic, InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo,
        InOutExpo, InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack,
        InOutBack, InBounce, OutBounce, InOutBounce, Flash, InFlash, OutFlash, InOutFlash
    }

    public enum LoopType { Restart, Yoyo, Incremental }

    public enum LogBehaviour { Default, Verbose, ErrorsOnly }
}
