/*
 * Three preset kinds; Rename is zero, so it is the default.
 */
namespace Melratra
{
    public enum PresetTypes
    {
        Rename,
        Convert,
        Script
    }
}
