namespace FileJugglerCore
{

    /// <summary>
    /// One entry in the unsafe directory list, matched either exactly or as a prefix.
    /// </summary>
    public class UnsafePath
    {
        /// <summary>
        /// Gets/Sets the folder path which includes closing directory separator e.g. c:\windows\
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// Gets/Sets whether you want to include sub folders to the path
        /// e.g. is c:\windows\system32\*.* also unsafe
        /// </summary>
        public bool IncludeSubfolders { get; set; }
    }
}
