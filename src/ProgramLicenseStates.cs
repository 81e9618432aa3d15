namespace Melratra
{
    /// <summary>
    /// The licence found for a Store release. StoreFree is first, so the default is the free,
    /// unpaid state.
    /// </summary>
    public enum ProgramLicenseStates
    {
        StoreFree,
        StorePro,
        StoreProAddon,
        StoreTrial,
        StoreTrialUnknown
    }
}
