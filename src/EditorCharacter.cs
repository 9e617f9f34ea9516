/// <summary>
/// Picks the attack martial skill type from the equipped weapon's item info, returning 3 when no
/// weapon is equipped or its info lookup fails.
/// </summary>
public class EditorCharacter : Character
{
    public override int GetAtkMartialSkillType()
    {
        EditorEquipData editorWeapon = Info.GetEquipment(EquipmentPosition.Weapon);
        int skillType = 3;
        if (editorWeapon != null && SingletonMonoBehaviour<ItemModel>.Instance.TryGetItemInfo(editorWeapon.InfoID, out var info))
        {
            skillType = SingletonMonoBehaviour<MartialSkillModel>.Instance.GetTypeByEquipType(info.GetEquipType());
        }

        return skillType;
    }
}
