/// <summary>
/// Names where an item sits; None is 0 and PersonalBackpack is 3.
/// </summary>
public enum ItemStorageType
{
    None,
    Backpack,
    Vault,
    PersonalBackpack
}
