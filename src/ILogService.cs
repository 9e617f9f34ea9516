/// <summary>
/// Accepts messages at three severities: info, warning and error.
/// </summary>
public interface ILogService
{
    void LogInfo(string message);
    void LogWarning(string message);
    void LogError(string message);
}
