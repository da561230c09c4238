/*
 * Choices that configure actions: what to do when the target file already exists, and how files
 * are sorted.
 */
namespace FileJugglerCore.Actions
{
    public enum TargetFileExistsHandling
    {
        Rename,
        Overwrite,
        Skip
    }

    public enum SortType
    {
        ByFileType,
        ByMonth,
        ByDay
    }
}
