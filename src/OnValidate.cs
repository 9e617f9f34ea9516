/// <summary>
/// A parameterless void callback type; any matching method can be assigned.
/// </summary>
public delegate void OnValidate();
