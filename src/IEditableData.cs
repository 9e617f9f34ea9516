/// <summary>
/// Data the animation editor edits and lists side by side: animations (AnimData) and effects (FXData).
/// </summary>
public interface IEditableData
{
}
