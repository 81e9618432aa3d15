namespace Melratra
{
    /// <summary>
    /// The broad kind of a file, looked up from its extension in FileTypeHelper. Undetermined means
    /// not looked up yet; Unknown means looked up and not found.
    /// </summary>
    public enum GeneralFileTypes
    {
        Undetermined,
        Unknown,
        Application,
        Archive,
        Audio,
        CAD,
        Comic,
        Document,
        Ebook,
        Image,
        Link,
        Message,
        Movie,
        Pdf,
        Photo,
        Song,
        Text,
        Video
    }
}
