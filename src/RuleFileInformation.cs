using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BitMiracle.Docotic.Pdf;
using FileJugglerCore.FileContentReading;
using FileJugglerCore.FileSystem;
using FileJugglerCore.Variables;

namespace FileJugglerCore
{
    /// <summary>
    /// The file a rule is working on. Variables are looked up by id among the built-in and the
    /// user's variables; each is cloned and gets its content once for the file's current path.
    /// </summary>
    public class RuleFileInformation
    {
        private static readonly List<Variable> builtInVariables = new VariableEnumerator().Where(v => v.Id != Guid.Empty).ToList();

        private readonly Dictionary<Guid, Variable> variables;
        private readonly Dictionary<Guid, Variable> variablesWithContent = new Dictionary<Guid, Variable>();
        private readonly List<RuleFileInformationHistoryItem> history = new List<RuleFileInformationHistoryItem>();
        private string fileContents;
        private bool fileContentsRead;

        public RuleFileInformation(string fullName, IEnumerable<Variable> userVariables)
        {
            variables = builtInVariables.Concat(userVariables).GroupBy(v => v.Id).ToDictionary(g => g.Key, g => g.Last());
            FileInfo = new FileInfo(fullName);
            FileInfo.Refresh();
        }

        public FileInfo FileInfo { get; private set; }

        public string FullName => FileInfo.FullName;

        /// <summary>
        /// The path before any action moved or renamed the file.
        /// </summary>
        public string OriginalFullName => history.Count > 0 ? history[0].FullName : FullName;

        public string Name => FileInfo.Name;

        public string FileNameWithoutExtension => Path.GetFileNameWithoutExtension(FileInfo.Name);

        public string Extension => FileInfo.Extension;

        public string Folder => FileInfo.DirectoryName;

        public long Length => FileInfo.Length;

        public DateTime Created => FileInfo.CreationTime;

        public DateTime Modified => FileInfo.LastWriteTime;

        public DateTime Accessed => FileInfo.LastAccessTime;

        /// <summary>
        /// Called by an action that moved the file; what was read about the old path is dropped.
        /// The history item takes the old path's times and length as read when it was set, since
        /// the file is no longer there.
        /// </summary>
        public void UpdateFileInfo(string newFullName)
        {
            history.Add(new RuleFileInformationHistoryItem
            {
                FullName = FullName,
                Created = Created,
                Modified = Modified,
                Accessed = Accessed,
                Length = Length
            });
            FileInfo = new FileInfo(newFullName);
            FileInfo.Refresh();
            variablesWithContent.Clear();
            fileContentsRead = false;
        }

        /// <summary>
        /// Throws KeyNotFoundException for an id that is no known variable.
        /// </summary>
        public Variable GetVariableWithContent(Guid variableId)
        {
            if (!variablesWithContent.TryGetValue(variableId, out var variable))
            {
                variable = (Variable)variables[variableId].Clone();
                variable.GetContent(this);
                variablesWithContent[variableId] = variable;
            }

            return variable;
        }

        /// <summary>
        /// The watch folder of the rule that holds the file; the file's own folder when none does.
        /// </summary>
        public string GetSourceWatchdirectoryPath(Rule rule)
        {
            var watchDirectory = rule.WatchDirectories.FirstOrDefault(w => !string.IsNullOrWhiteSpace(w.Path) && Folder.IsSubdirOfOrEqualTo(w.Path));
            return watchDirectory?.Path ?? Folder;
        }

        /// <summary>
        /// The text of a text, PDF or Word file, read once; null for other files and when the file
        /// can't be read.
        /// </summary>
        public string GetFileContents()
        {
            if (!fileContentsRead)
            {
                fileContents = ReadFileContents();
                fileContentsRead = true;
            }

            return fileContents;
        }

        private string ReadFileContents()
        {
            try
            {
                switch (Extension.ToLower())
                {
                    case ".pdf":
                        using (var pdfDocument = new PdfDocument(FullName))
                            return pdfDocument.GetText();
                    case ".docx":
                        return new DocxContentReader(FileInfo).ReadContent();
                }

                switch (FileType.GetFileType(Extension))
                {
                    case FileTypes.Unknown:
                    case FileTypes.Document:
                        return new TextFileContentReader(FileInfo).ReadContent();
                    default:
                        return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
