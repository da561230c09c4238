using Microsoft.Win32;

namespace FileJugglerCore.ExceptionReporting
{
    public class ExceptionReportingConsentRegistrySetting
    {
        const string KeyName = "RemoteErrorReportingConsent";
        /// <summary>
        /// Creates any missing keys. A bool is stored as the string "True" or "False".
        /// </summary>
        public void SetValue(bool enabled)
        {
            RegistryKey garlera = Registry.CurrentUser.OpenSubKey(@"Software", true).CreateSubKey(@"Garlera");
            RegistryKey fileJuggler = garlera.CreateSubKey(@"File Juggler 3");
            fileJuggler.SetValue(KeyName, enabled);
        }

        public bool GetValue()
        {
            try
            {
                // A missing key yields null, and the resulting exception returns false. Only the
                // exact string "True" counts as consent.
                var val = Registry.CurrentUser.OpenSubKey(@"Software").OpenSubKey(@"Garlera").OpenSubKey(@"File Juggler 3").GetValue(KeyName, "").ToString();

                return val == "True" ? true : false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Tells an unanswered setting apart from a declined one.
        /// </summary>
        public bool HasValue()
        {
            try
            {
                var val = Registry.CurrentUser.OpenSubKey(@"Software").OpenSubKey(@"Garlera").OpenSubKey(@"File Juggler 3").GetValue(KeyName);
                return val != null;
            }
            catch
            {
                return false;
            }
        }
    }
}
