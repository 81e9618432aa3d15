/*
 * Thumbnail states; Unknown is zero, so items start as Unknown by default.
 */
namespace Melratra
{
    public enum ThumbStates
    {
        Unknown,
        Extracting,
        NoneFound,
        Thumb96,
        Thumb256,
        Thumb256NoDir,
        Failed,
        CloudSkipped,
        Waiting
    }
}
