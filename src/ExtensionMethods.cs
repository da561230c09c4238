/*
 * Pads to two digits: 7 gives "07", 12 stays "12".
 */
namespace FileJugglerCore
{
	public static class ExtensionMethods
	{
		public static string LeadingZero(this int number)
		{
			if (number < 10)
			{
				return "0" + number;
			}
			return number.ToString();
		}
	}
}
