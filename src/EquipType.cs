/// <summary>
/// Equipment slots that the equipment type table can name besides the five of
/// <see cref="EquipmentPosition"/>; the equipment picker gives them no tab.
/// </summary>
public enum EquipType
{
	Capsule = EquipmentPosition.Count,
	Shoes
}
