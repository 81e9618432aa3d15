/*
 * Two verbosity levels; Normal is zero, so it is the default.
 */
namespace Melratra
{
    public enum MessageVerbosityLevels
    {
        Normal,
        ErrorsOnly
    }
}
