/// <summary>
/// Asset categories marked editable: Sprite, Audio, FX, Anim and NativeFX.
/// </summary>
public enum EditableAssetType
{
    Sprite,
    Audio,
    FX,
    Anim,
    NativeFX
}
