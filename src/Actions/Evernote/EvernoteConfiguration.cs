/*
 * Supplies fixed Evernote settings: the service host that callers join with service paths, plus
 * consumer key and secret strings.
 */
namespace FileJugglerCore.Actions.Evernote
{
	public static class EvernoteConfiguration
	{
		public static string EvernoteHost
		{
			get
			{
				return "https://www.evernote.com";
			}
		}

		public static string ConsumerKey
		{
			get
			{
				return "YOUR_CONSUMER_KEY";
			}
		}

		public static string ConsumerSecret
		{
			get
			{
				return "YOUR_CONSUMER_SECRET";
			}
		}
	}
}
