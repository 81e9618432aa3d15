namespace Melratra
{
    /// <summary>
    /// How this copy of the program was released. StandAlone, the portable build, is first, so it
    /// is the value MainSettings.ProgramRelease keeps when nothing sets it.
    /// </summary>
    public enum ProgramReleases
    {
        StandAlone,
        StandaloneX86,
        Installed,
        ClickOnce,
        StoreFree,
        StorePro
    }
}
