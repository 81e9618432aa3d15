namespace Melratra
{
    /// <summary>
    /// A file operation to run on a list of files. None is the plain copy under another name:
    /// FileOperationsHelper.AddFiles reads None as a copy, so both share one value.
    /// </summary>
    public enum FileOperations
    {
        Copy,
        Move,
        Recycle,
        DeletePerm,
        DeletePermSilent,
        None = Copy
    }
}
