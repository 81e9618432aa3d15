namespace Melratra
{
    /// <summary>
    /// Where the settings folder lives (SettingsManager.AllSettingsDir): User is
    /// %USERPROFILE%\Melratra, AppData is %LOCALAPPDATA%\Melratra, Program is the folder of the
    /// executable (the portable layout).
    /// </summary>
    public enum SettingsDirs
    {
        User,
        AppData,
        Program
    }
}
