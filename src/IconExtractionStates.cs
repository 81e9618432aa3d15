/*
 * Icon extraction stages; Unknown is zero, so items start as Unknown by default.
 */
namespace Melratra
{
    public enum IconExtractionStates
    {
        Unknown,
        Extracting,
        Extracted,
        ExtractingWithOverlay,
        ExtractedWithOverlay,
        TryAgain,
        Invalid
    }
}
