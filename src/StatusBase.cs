/*
 * Turns a byte count into a short readable size string for status classes to display.
 */
using System;

namespace FileJugglerCore
{
    public class StatusBase
    {
        protected string FriendlyFileProcessedSize(long bytes)
        {
            decimal filesize = bytes;

            int unit = 0;
            // Divides by 1024 at most four times, so tb is the largest unit; e.g. 1,572,864 bytes
            // becomes 1536 and then 1.5 with unit 2, shown as "2 mb". Exactly 1024 stays "1024
            // bytes" because the test is strict.
            while (filesize > 1024)
            {
                filesize = filesize / 1024;
                unit++;
                if (unit == 4)
                {
                    break;
                }
            }

            switch (unit)
            {
                case 0:
                    return Math.Round(filesize).ToString() + " bytes";
                case 1:
                    return Math.Round(filesize).ToString() + " kb";
                case 2:
                    return Math.Round(filesize).ToString() + " mb";
                case 3:
                    // gb and tb keep two decimals; smaller units are rounded to whole numbers.
                    return Math.Round(filesize, 2).ToString() + " gb";
                default:
                    return Math.Round(filesize, 2).ToString() + " tb";
            }
        }
    }
}
