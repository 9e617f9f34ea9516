/// <summary>
/// Two enrollment actions: talking or competing.
/// </summary>
public enum EnrollActionType
{
    Talk,
    Compete
}
