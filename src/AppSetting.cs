/// <summary>
/// Application-wide settings of the editor tools that are not user preferences.
/// </summary>
public class AppSetting
{
    /// <summary>
    /// Folder of the sprite-trail preset assets, below Application.dataPath.
    /// </summary>
    public string TrailPresetPath = "/TrailPresets/";
}
