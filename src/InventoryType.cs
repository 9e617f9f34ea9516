/// <summary>
/// Numbers Vault 0 and Backpack 1 with Count 2, unlike ItemStorageType, where Backpack is 1 and
/// Vault 2.
/// </summary>
public enum InventoryType
{
    Vault,
    Backpack,
    Count
}
