/*
 * Kinds of pasteable clipboard content; Unknown is zero, so it is the default value.
 */
namespace Melratra
{
    public enum ClipboardPasteableTypes
    {
        Unknown,
        Text,
        VideoLink,
        Path
    }
}
