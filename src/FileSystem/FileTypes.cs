/*
 * The kinds a file is sorted into. Unknown comes first, so it is the enum's default value.
 */
namespace FileJugglerCore.FileSystem
{
    public enum FileTypes
    {
        Unknown,
        Video,
        Audio,
        Image,
        Compressed,
        Document,
        Program
    }
}
