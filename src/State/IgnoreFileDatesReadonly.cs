/*
 * Read-only snapshot of an IgnoreFileDates: both dates are copied once in the constructor, so
 * later changes to the source are not seen.
 */
namespace FileJugglerCore.State
{
    public class IgnoreFileDatesReadonly
    {
        /// <summary>
        /// A null argument throws NullReferenceException.
        /// </summary>
        public IgnoreFileDatesReadonly(IgnoreFileDates ignoreFileDates)
        {
            FileCreatedDate = ignoreFileDates.FileCreatedDate;
            FileModificationDate = ignoreFileDates.FileModificationDate;
        }

        public System.DateTime FileModificationDate { get; private set; }

        public System.DateTime FileCreatedDate { get; private set; }
    }
}
