/*
 * Three metadata properties; Resolution is zero, so it is the default value.
 */
namespace Melratra
{
    public enum MetadataProps
    {
        Resolution,
        Duration,
        DateTaken
    }
}
