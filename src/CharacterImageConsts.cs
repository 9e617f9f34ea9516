/// <summary>
/// Compile-time string constants for the character image config and list paths; because they are
/// const, callers get the values copied in when compiled.
/// </summary>
public static class CharacterImageConsts {
    public const string CharacterConfigPath = "CIC";

    public const string CharacterListPath = "CL";
}
