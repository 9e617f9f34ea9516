/*
 * Holds recipe definitions and the lookup tables around them. String recipe IDs are the shared key
 * across RecipeInfoMap, the lists in TechUnlockMap, the keys of MaterialBuildingMap and the user's
 * collected lists. The integer recipe type joins TypeInfoMap with CollectedRecipeMap.
 */
using System.Collections.Generic;

public class RecipeTypeInfo
{
    public string RequiredKnowledge; // 需要的知识
    // 派单模式
    public DispatchType Dispatch;
    public int BuildingID;
    // 科技与数量，如：tech.0:10|tech.7:10
    public string TechValueWorkerCount;
    // 科技与扩产数量，如：tech.0:10|tech.7:10|tech.15:10|tech.17:10|tech.22:10
    public string TechValueProductCount;
    // 派单时的自由提示
    public int DispatchFreeText;
    // 派单时的繁忙提示
    public int DispatchWorkText;
    // 完成的提示
    public int FinishText;
    // 失败的提示
    public int FailedText;
    // 完成（非派单模式）的提示
    public int DoneText;
    // 配方类型下制作物品的子类型
    public List<int> SubItemTypeList;
    // 应用失败模式的成品物品ID
    public string FailProductID;
    // 各品质的失败概率，从低到高，如：0.2|0.1|0|0|0
    public List<float> FailRate;
}

public class RecipeUserData
{
    public Dictionary<int, List<string>> CollectedRecipeMap; // <配方类型，配方ID列表>
}

public class RecipeGameData : BaseGameData
{
    public Dictionary<string, RecipeInfo> RecipeInfoMap; // <配方ID，配方>
    /// <summary>
    /// A single tech instance ID can unlock several recipes, so each value is a list of recipe IDs.
    /// </summary>
    public Dictionary<string, List<string>> TechUnlockMap; // <科技insID，配方ID列表>
    public Dictionary<int, RecipeTypeInfo> TypeInfoMap; // <配方类型，配方类型信息>
    public Dictionary<string, int> MaterialBuildingMap; // <材料配方ID，建筑ID>
}

public class RecipeModGameData
{
    public Dictionary<string, RecipeInfo> RecipeInfoMap; // <配方ID，配方，不保存到存档
}
