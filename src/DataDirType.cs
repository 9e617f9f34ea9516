/// <summary>
/// The kind of folder a model's data is kept in (see CreateModelAttribute).
/// </summary>
public enum DataDirType
{
    UserData,
}
