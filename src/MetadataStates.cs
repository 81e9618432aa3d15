/*
 * Metadata extraction states; Unknown is zero, so unset items read Unknown.
 */
namespace Melratra
{
    public enum MetadataStates
    {
        Unknown,
        Extracting,
        NoneFound,
        Single,
        Full,
        Failed,
        CloudSkipped
    }
}
