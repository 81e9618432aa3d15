/*
 * OneDrive status states; Unset is zero, so new values start Unset.
 */
namespace Melratra
{
    public enum OneDriveStates
    {
        Unset,
        NotOD,
        Extracting,
        Set
    }
}
