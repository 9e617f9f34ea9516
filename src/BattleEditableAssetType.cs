/*
 * Serializable editable battle asset kinds (native effects, audio and custom effects), each
 * labelled by a Description attribute; Count is 3.
 */
using System;
using System.ComponentModel;

[Serializable]
public enum BattleEditableAssetType
{
    [Description("系统特效")]
    NativeFX,

    [Description("音效")]
    Audio,

    [Description("自制特效")]
    FX,

    Count
}
