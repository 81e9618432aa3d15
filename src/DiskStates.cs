/*
 * Disk state values; Unknown is zero, so new fields start as Unknown.
 */
namespace Melratra
{
    public enum DiskStates
    {
        Unknown,
        Active,
        Sleeping,
        Unavailable
    }
}
