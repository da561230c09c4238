namespace FileJugglerCore.Actions.Evernote
{
    /// <summary>
    /// A notebook of the Evernote account, stored as a LiteDB document.
    /// </summary>
    public class NotebookIdentifier
    {
        public string Guid { get; set; }
        public string Name { get; set; }
        public bool Default { get; set; }
    }
}
