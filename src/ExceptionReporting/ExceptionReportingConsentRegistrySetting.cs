/*
 * Stores the user's consent to remote error reporting as a named value under a per-user key below
 * HKEY_CURRENT_USER\Software. GetValue reads it back as a bool and HasValue tells whether any
 * value was ever stored, so "never asked" and "declined" can be told apart.
 */
using Microsoft.Win32;

namespace FileJugglerCore.ExceptionReporting
{
    public class ExceptionReportingConsentRegistrySetting
    {
        const string KeyName = "RemoteErrorReportingConsent";
        public void SetValue(bool enabled)
        {
            // CreateSubKey opens a subkey that already exists or creates it, so the first SetValue
            // builds the whole path.
            using (RegistryKey software = Registry.CurrentUser.OpenSubKey(@"Software", true))
            using (RegistryKey garlera = software.CreateSubKey(@"Garlera"))
            using (RegistryKey fileJuggler = garlera.CreateSubKey(@"File Juggler 3"))
                fileJuggler.SetValue(KeyName, enabled);
        }

        public bool GetValue()
        {
            try
            {
                using (var software = Registry.CurrentUser.OpenSubKey(@"Software"))
                using (var garlera = software.OpenSubKey(@"Garlera"))
                using (var fileJuggler = garlera.OpenSubKey(@"File Juggler 3"))
                {
                    // A missing value yields "", and anything other than the text "True" reads as
                    // false. RegistryKey.SetValue stores a bool as its ToString text, which is
                    // what this compares against.
                    var val = fileJuggler.GetValue(KeyName, "").ToString();

                    return val == "True";
                }
            }
            catch
            {
                // A missing key makes OpenSubKey return null, and the resulting exception lands
                // here, as does an access error; both read as no consent.
                return false;
            }
        }

        public bool HasValue()
        {
            try
            {
                using (var software = Registry.CurrentUser.OpenSubKey(@"Software"))
                using (var garlera = software.OpenSubKey(@"Garlera"))
                using (var fileJuggler = garlera.OpenSubKey(@"File Juggler 3"))
                    return fileJuggler.GetValue(KeyName) != null;
            }
            catch
            {
                return false;
            }
        }
    }
}
