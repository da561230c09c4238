/*
 * Moves the file like MoveFile, but into a subfolder chosen by file type, or by the year and the
 * month or day of its modification time. The subfolder goes under TargetDirectory or, when that is
 * blank, under the file's own folder.
 */
using FileJugglerCore.Attributes;
using FileJugglerCore.FileSystem;
using FileJugglerCore.RuleExecution;
using System.Globalization;
using System.IO;

namespace FileJugglerCore.Actions
{
    [ClassName("Sort in folders")]
    [ClassGroupName("3")]
    [ClassOrder(9)]
    public class SortInFolders : MoveFile
    {
        public SortType SortType { get; set; }

        protected override ActionStatus RunInternal()
        {
            // TargetDirectory is a setting of the action, so it is saved here and restored after
            // the move; otherwise each run would nest another subfolder and keep the blank
            // fallback.
            var targetDir = TargetDirectory;
            if (string.IsNullOrWhiteSpace(TargetDirectory))
                TargetDirectory = Path.GetDirectoryName(FileInformation.FullName);

            var sortInFolder = "";

            switch (SortType)
            {
                case SortType.ByFileType:
                    sortInFolder = FileType.GetFileTypeName(FileInformation.Extension);
                    break;
                case SortType.ByMonth:
                    // The year, a space, then the month name in the current culture.
                    sortInFolder = FileInformation.Modified.Year.ToString() + " " + DateTimeFormatInfo.CurrentInfo.GetMonthName(FileInformation.Modified.Month);
                    break;
                case SortType.ByDay:
                    // Year, month and day as numbers separated by spaces, without zero padding.
                    sortInFolder = FileInformation.Modified.Year.ToString() + " " + FileInformation.Modified.Month.ToString(CultureInfo.CurrentCulture) + " " + FileInformation.Modified.Day.ToString();
                    break;
            }

            // With any other SortType the subfolder stays empty, and Path.Combine leaves the
            // target folder unchanged.
            TargetDirectory = Path.Combine(TargetDirectory, sortInFolder);

            // MoveFile and CopyMoveFile then resolve this target, including variables and
            // MaintainSubfolderStructure.
            var result = base.RunInternal();
            TargetDirectory = targetDir;
            return result;
        }
    }
}
