/*
 * Empties the evaluated-file and user-ignore lists of the version-2 state files, calling each data
 * object's OnPropertyChanged right after the list is cleared.
 */
namespace FileJugglerCore.State
{
    public partial class RuleStateV2
    {
        public void ClearEvaluatedFiles()
        {
            EvaluatedIgnoreStateFile.Data.EvaluatedIgnoreFiles.Clear();
            EvaluatedIgnoreStateFile.Data.OnPropertyChanged();
        }

        /// <summary>
        /// Version 2 kept its processed files as user-ignored files.
        /// </summary>
        public void ClearProcessedFiles()
        {
            UserIgnoreStateFile.Data.UserIgnoreFiles.Clear();
            UserIgnoreStateFile.Data.OnPropertyChanged();
        }
    }
}
