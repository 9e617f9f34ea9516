/// <summary>
/// Numbers item-info string fields from 1 to 7, so 0 matches no field.
/// </summary>
public enum ItemInfoStringField
{
    ContainMartial = 1,
    ContainKnowledge,
    ContainerRecipe,
    ProjectileSP,
    MaleClothSP,
    FemaleClothSP,
    DisguiseSP
}
