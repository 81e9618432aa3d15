namespace Melratra
{
    /// <summary>
    /// Why the program is closing. None is first, so a program that is not closing reads None.
    /// </summary>
    public enum ClosingStates
    {
        None,
        RestartProgram,
        RestartAsAdmin,
        ComputerShuttingDown
    }
}
