/*
 * Displayable item elements; Name is zero, so it is the default element.
 */
namespace Melratra
{
    public enum RenderElements
    {
        Name,
        Extension,
        DateTime,
        DateTimeCreated,
        Size,
        Age,
        Time,
        Attributes,
        Owner,
        Parent,
        Metadata
    }
}
