namespace FileJugglerCore.Variables.FileContents
{
    /// <summary>
    /// Describes the position of the match in the text and the capture group within that
    /// </summary>
    public class FileContentsPreviewPosition
    {
        /// <summary>
        /// The position at which the match occurs in the contents of the file
        /// </summary>
        public int MatchIndex { get; set; }
        /// <summary>
        /// The length of the match
        /// </summary>
        public int MatchLength { get; set; }
        /// <summary>
        /// The position at which the capture group occurs in the contents of the file
        /// </summary>
        public int? CaptureIndex { get; set; }
        /// <summary>
        /// The length of the capture group
        /// </summary>
        public int? CaptureLength { get; set; }
    }
}
