/// <summary>
/// Indexes five item text kinds from Name (0) to EffectiveUseDesc (4).
/// </summary>
public enum ItemTexts
{
    Name,
    Desc,
    EquipEffectText,
    ReadableContent,
    EffectiveUseDesc
}
