/*
 * Extracts a compressed file into a folder beside it, named after the archive.
 * DetermineExtractAction first inspects the archive with SharpCompress and sets ExtractAction,
 * ExtractFile and MultipartArchive. RunInternal then uses these to choose between random-access
 * extraction and a forward-only reader, or to do nothing. For multipart RAR sets, extraction
 * starts from the first volume and waits until the set is complete. Once the set is extracted, the
 * first volume is recorded in the rule's State so that the set is not extracted again.
 */
using FileJugglerCore.Attributes;
using FileJugglerCore.FileSystem;
using FileJugglerCore.RuleExecution;
using System;
using System.IO;
using System.Linq;
using SharpCompress.Archives;
using SharpCompress.Archives.Rar;
using SharpCompress.Readers;

namespace FileJugglerCore.Actions
{
    [ClassName("Extract files")]
    [ClassGroupName("3")]
    [ClassOrder(6)]
    public class Extract : Action
    {
        /// <summary>
        /// ExtractRandomAccess opens the archive and writes all its entries; ExtractReader streams
        /// entries one after another; DoNothing ends the run with the status already stored in
        /// ReturnStatus.
        /// </summary>
        private enum ExtractActionType { ExtractRandomAccess, ExtractReader, DoNothing };

        public Extract()
        {
            ErrorCheckFileExists = true;
        }

        /// <summary>
        /// These properties carry decisions from DetermineExtractAction to RunInternal and the
        /// extract methods.
        /// </summary>
        private ExtractActionType ExtractAction { get; set; }
        private ActionStatus ReturnStatus { get; set; }

        private string ExtractFile { get; set; }
        private bool MultipartArchive { get; set; }

        protected override ActionStatus RunInternal()
        {
            // Reset at the start of each run; DetermineExtractAction may set it to Success when it
            // decides there is nothing to do.
            ReturnStatus = ActionStatus.Pending;

            try
            {
                // Read access is checked here because Action.Run only offers existence,
                // write-access and safety checks.
                if (!Access.HasReadAccessToFile(FileInformation.FullName))
                {
                    Logger.Error("Trying again later. Read access denied: {file}", FileInformation.FullName);
                    return ActionStatus.Retry;
                }

                // This test uses only the extension; the content is checked when SharpCompress
                // opens the archive below.
                if (FileType.GetFileType(FileInformation.Extension) != FileTypes.Compressed)
                {
                    Logger.Error("Not a compressed file: {file}", FileInformation.FullName);
                    return ActionStatus.Fail;
                }

                DetermineExtractAction();
            }
            catch (Exception e)
            {
                Logger.Error("Could not determine compressed file type", e);
                return ActionStatus.Fail;
            }

            // When DoNothing was chosen, the Success stored by DetermineExtractAction is returned
            // without touching any files.
            if (ExtractAction != ExtractActionType.DoNothing)
            {
                try
                {
                    SourceRule.Status.BeginAction("Exctracting " + FileInformation.FullName);

                    switch(ExtractAction)
                    {
                        case ExtractActionType.ExtractRandomAccess:
                            ExtractRandomAccess();
                            break;

                        case ExtractActionType.ExtractReader:
                            ExtractReader();
                            break;
                    }

                    // The set is recorded only after extraction succeeded, so a failed run leaves
                    // it unrecorded.
                    if (MultipartArchive)
                        MarkMultipartArchiveExtracted();

                    SourceRule.Status.BeginAction("Extracted " + FileInformation.FullName);
                    Logger.Information("Extracted compressed file");
                    ReturnStatus = ActionStatus.Success;
                }
                catch (Exception e)
                {
                    Logger.Error("Could not extract compressed file. {message}", e.Message);
                    ReturnStatus = ActionStatus.Fail;
                }
                finally
                {
                    SourceRule.Status.EndAction();
                }
            }

            return ReturnStatus;
        }

        /// <summary>
        /// Defaults to random-access extraction of the file that triggered the run; only RAR
        /// archives can change this.
        /// </summary>
        private void DetermineExtractAction()
        {
            ExtractFile = FileInformation.FullName;
            ExtractAction = ExtractActionType.ExtractRandomAccess;

            using (var archive = SharpCompress.Archives.ArchiveFactory.OpenArchive(FileInformation.FullName))
            {
                if (archive.Type == SharpCompress.Common.ArchiveType.Rar)
                {
                    using (var rarArchive = SharpCompress.Archives.Rar.RarArchive.OpenArchive(FileInformation.FullName))
                    {
                        // A multipart volume is extracted only when the first volume exists,
                        // reports the whole set as complete, and is not yet in the rule's State.
                        // Otherwise the run ends with Success and nothing is extracted.
                        if (rarArchive.IsMultipartVolume())
                        {
                            MultipartArchive = true;
                            
                            var archiveIsCompleted = true;

                            // The first volume found here becomes the file to extract from and the
                            // key stored in the rule's State.
                            var firstArchiveFile = new SharpCompress.Factories.RarFactory().GetFilePart(0, FileInformation.FileInfo);
                            if (firstArchiveFile == null || !File.Exists(firstArchiveFile.FullName))
                            {
                                archiveIsCompleted = false;
                            }
                            else
                            {
                                using (var firstArchive = SharpCompress.Archives.Rar.RarArchive.OpenArchive(firstArchiveFile.FullName))
                                {
                                    archiveIsCompleted = firstArchive.IsComplete;
                                }
                            }

                            if (!archiveIsCompleted)
                            {
                                Logger.Information("Discovered multipart archive file. Archive is incomplete.");

                                ExtractAction = ExtractActionType.DoNothing;
                                ReturnStatus = ActionStatus.Success;
                                return;
                            }

                            if (SourceRule.State.IsMultipartArchiveExtracted(firstArchiveFile))
                            {
                                Logger.Information("Discovered multipart archive file. Archive has been extracted.");

                                ExtractAction = ExtractActionType.DoNothing;
                                ReturnStatus = ActionStatus.Success;
                                return;
                            }

                            ExtractFile = firstArchiveFile.FullName;
                        }

                        // Solid RAR archives go through the sequential reader instead of random
                        // access.
                        if (rarArchive.IsSolid)
                            ExtractAction = ExtractActionType.ExtractReader;
                    }
                }
            }
        }

        /// <summary>
        /// Repeats the RAR probe to find the first volume and adds it to the rule's State, which
        /// DetermineExtractAction checks in later runs.
        /// </summary>
        private void MarkMultipartArchiveExtracted()
        {
            using (var archive = SharpCompress.Archives.ArchiveFactory.OpenArchive(FileInformation.FullName))
            {
                if (archive.Type == SharpCompress.Common.ArchiveType.Rar)
                {
                    using (var rarArchive = SharpCompress.Archives.Rar.RarArchive.OpenArchive(FileInformation.FullName))
                    {
                        if (rarArchive.IsMultipartVolume())
                        {
                            var firstArchiveFile = new SharpCompress.Factories.RarFactory().GetFilePart(0, FileInformation.FileInfo);
                            if (firstArchiveFile != null)
                                SourceRule.State.AddProcessedMultipartArchive(firstArchiveFile);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the output folder from ExtractFile's folder and its name without the last
        /// extension; for example, C:\In\movie.part01.rar gives C:\In\movie.part01.
        /// </summary>
        private string CreateDirectory()
        {
            var basePath = Path.Combine(Path.GetDirectoryName(ExtractFile), Path.GetFileNameWithoutExtension(ExtractFile));
            var dirPath = basePath;

            int i = 2;
            // Only an existing file with that name causes a number to be added, giving the base
            // name followed by 2, 3 and so on. An existing folder is reused, and extraction writes
            // into it.
            while(File.Exists(dirPath))
            {
                dirPath = basePath + " " + i;
                i++;
            }

            //Strip .part01 from multipart archives
            if (dirPath.ToLower().EndsWith(".part01"))
                dirPath = dirPath.Substring(0, dirPath.Length - 7);

            if (!Directory.Exists(dirPath))
                Directory.CreateDirectory(dirPath);

            return dirPath;
        }

        private void ExtractRandomAccess()
        {
            var dirPath = CreateDirectory();

            using (var archive = SharpCompress.Archives.ArchiveFactory.OpenArchive(ExtractFile))
            {
                // ExtractFullPath keeps the archive's internal folder structure under dirPath.
                archive.WriteToDirectory(dirPath, new SharpCompress.Common.ExtractionOptions
                {
                    ExtractFullPath = true
                });
            }
        }

        private void ExtractReader()
        {
            var dirPath = CreateDirectory();

            using (var archive = SharpCompress.Archives.ArchiveFactory.OpenArchive(FileInformation.FullName))
            {

                Stream stream = null;

                try
                {
                    // The reader reads ExtractFile sequentially from this stream, which is closed
                    // in finally even when extraction throws.
                    stream = File.OpenRead(ExtractFile);

                    var reader = SharpCompress.Readers.ReaderFactory.OpenReader(stream);
                    reader.WriteAllToDirectory(dirPath);
                }
                finally
                {
                    if (stream != null)
                        stream.Close();
                }
            }
        }
    }
}
