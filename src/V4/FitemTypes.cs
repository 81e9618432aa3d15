namespace Melratra.V4
{
    /// <summary>
    /// Which of the two FitemBase kinds an item is: an internal F, which inherits FitemBase only to
    /// reach the FSI members, or a public Fitem, which also implements the filter interface members.
    /// </summary>
    enum FitemTypes
    {
        F,
        Fitem
    }
}
