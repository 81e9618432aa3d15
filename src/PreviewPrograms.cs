/*
 * Preview program choices; OC is zero, so it is the default.
 */
namespace Melratra
{
    public enum PreviewPrograms
    {
        OC,
        QuickLook,
        Seer
    }
}
