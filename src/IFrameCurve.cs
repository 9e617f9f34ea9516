/// <summary>
/// Common type of the keyframed curves (FrameCurve&lt;T&gt; and its Vector3, Quaternion, Color and
/// sprite curves) of the editable animations. Callers work on the typed curves; this only marks them.
/// </summary>
public interface IFrameCurve
{
}
