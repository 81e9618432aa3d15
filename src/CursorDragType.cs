/*
 * Drag kinds; Copy, not Unknown, is zero, so a default value means Copy.
 */
namespace Melratra
{
    public enum CursorDragType
    {
        Copy,
        Move,
        Open,
        More,
        Unknown
    }
}
