/*
 * Shell choices; CMD is zero, so an unset value means CMD.
 */
namespace Melratra
{
    public enum CommandShells
    {
        CMD,
        PowerShell,
        PowerShell7,
        Terminal,
        Custom
    }
}
