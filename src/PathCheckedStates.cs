/*
 * Path check results; Unknown is zero, so unchecked paths read Unknown.
 */
namespace Melratra
{
    public enum PathCheckedStates
    {
        Unknown,
        Exists,
        Notexist,
        Special,
        ProbablySpecial
    }
}
