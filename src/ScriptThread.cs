/// <summary>
/// Persistent scene object that hosts coroutines which must outlive the object that started them
/// (scene loads started by ScenesManager).
/// </summary>
public class ScriptThread : SingletonMonoBehaviour<ScriptThread>
{
}
