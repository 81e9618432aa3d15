/*
 * Sort keys; FileName is zero and the default, while None sits at value 6, in the middle of the
 * list.
 */
namespace Melratra
{
    public enum FilesSorting
    {
        FileName,
        FileType,
        FileDate,
        FileDateCreated,
        FileSize,
        FullPath,
        None,
        ColorTag,
        Resolution,
        Duration,
        DateTaken
    }
}
