/// <summary>
/// Localization text IDs used by the AI actions, named after their ID: Id_1123 is text "1123".
/// </summary>
public static class ConstTextID
{
    public const string Id_1121 = "1121";
    public const string Id_1122 = "1122";
    public const string Id_1123 = "1123";
    public const string Id_1124 = "1124";
    public const string Id_1125 = "1125";
    public const string Id_1126 = "1126";
    public const string Id_1127 = "1127";
    public const string Id_1132 = "1132";
    public const string Id_1133 = "1133";
    public const string Id_1134 = "1134";
    public const string Id_1135 = "1135";
    public const string Id_1149 = "1149";
    public const string Id_1150 = "1150";
    public const string Id_1151 = "1151";
    public const string Id_1171 = "1171";
    public const string Id_1417 = "1417";
}
