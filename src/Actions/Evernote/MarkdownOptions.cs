/*
 * Settable options for Markdown conversion; nothing is initialized here, so every boolean starts
 * false and the suffix starts null.
 */
namespace FileJugglerCore.Actions.Evernote
{
	public class MarkdownOptions
	{
		public bool AutoHyperlink { get; set; }

		public bool AutoNewlines { get; set; }

		public string EmptyElementSuffix { get; set; }

		public bool EncodeProblemUrlCharacters { get; set; }

		public bool LinkEmails { get; set; }

		public bool StrictBoldItalic { get; set; }
	}
}
