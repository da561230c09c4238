/*
 * Holds one file's full path, timestamps and length as plain settable properties.
 */
using System;

namespace FileJugglerCore
{
	public class RuleFileInformationHistoryItem
	{
		public string FullName { get; set; }
		public DateTime Created { get; set; }
		public DateTime Modified { get; set; }
		public DateTime Accessed { get; set; }
		public long Length { get; set; }
	}
}
