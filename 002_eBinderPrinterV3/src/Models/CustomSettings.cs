/*
 * Keeps the signed-in user's session and credentials. The user name lives only in memory as a
 * SecureString, while the stored user name, tokens, expiration and region are encrypted through
 * SecureIt and written to the application's user settings. Each persisted property decrypts on
 * every read and encrypts and saves on every write, so there is no cached copy to keep in step.
 * Credentials change only through SetCredentials and ClearCredentials, because their setters are
 * private.
 */
using System;
using System.Globalization;
using System.Security;

namespace eBinderPrinterV3.Models
{
    internal static class CustomSettings
    {
        #region - Const Members -
        internal static readonly string PRINTJOB_FOLDER_NAME = "Jobs";
        internal static readonly string APPLICATION_NAME = "Landevio eBinderPrinter";
        #endregion

        /// <summary>
        /// Backing SecureString for CurrentLoggedInUser. The setter disposes the previous instance
        /// before storing a new one, and a null value leaves the field empty.
        /// </summary>
        private static SecureString currentLoggedInUser;
        internal static string CurrentLoggedInUser
        {
            get => Utilities.SecureIt.ToInsecureString(currentLoggedInUser);
            set
            {
                if (currentLoggedInUser != null)
                {
                    currentLoggedInUser.Dispose();
                    currentLoggedInUser = default;
                }
                if (value != null)
                {
                    currentLoggedInUser = Utilities.SecureIt.ToSecureString(value);
                }
            }
        }
        /// <summary>
        /// True only when the in-memory user name has non-whitespace text; the persisted tokens and
        /// their expiration are not consulted.
        /// </summary>
        internal static bool IsAuthenticated => !string.IsNullOrWhiteSpace(CurrentLoggedInUser);

        internal static string Username
        {
            get
            {
                using (SecureString senc = Utilities.SecureIt.DecryptString(Properties.Settings.Default.username))
                {
                    return Utilities.SecureIt.ToInsecureString(senc);
                }
            }
            // Encrypts the value and saves settings at once, so every assignment is a separate
            // write to the settings store.
            private set
            {
                using (SecureString senc = Utilities.SecureIt.ToSecureString(value))
                {
                    Properties.Settings.Default.username = Utilities.SecureIt.EncryptString(senc);
                    Properties.Settings.Default.Save();
                }
            }
        }

        internal static string AccessToken
        {
            get
            {
                using (SecureString senc = Utilities.SecureIt.DecryptString(Properties.Settings.Default.accessToken))
                {
                    return Utilities.SecureIt.ToInsecureString(senc);
                }
            }
            private set
            {
                using (SecureString senc = Utilities.SecureIt.ToSecureString(value))
                {
                    Properties.Settings.Default.accessToken = Utilities.SecureIt.EncryptString(senc);
                    Properties.Settings.Default.Save();
                }
            }
        }

        internal static string RefreshToken
        {
            get
            {
                using (SecureString senc = Utilities.SecureIt.DecryptString(Properties.Settings.Default.refreshToken))
                {
                    return Utilities.SecureIt.ToInsecureString(senc);
                }
            }
            private set
            {
                using (SecureString senc = Utilities.SecureIt.ToSecureString(value))
                {
                    Properties.Settings.Default.refreshToken = Utilities.SecureIt.EncryptString(senc);
                    Properties.Settings.Default.Save();
                }
            }
        }

        internal static DateTime AccessTokenExpiration
        {
            get
            {
                using (SecureString senc = Utilities.SecureIt.DecryptString(Properties.Settings.Default.accessTokenExpiration))
                {
                    // Written and read with the invariant culture. When TryParse cannot read the
                    // text, the result stays DateTime.MinValue.
                    _ = DateTime.TryParse(Utilities.SecureIt.ToInsecureString(senc), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result);
                    return result;
                }
            }
            // Stored with the invariant culture's general format, which keeps whole seconds only.
            // Fractional seconds and the DateTimeKind are lost, so a read returns an Unspecified
            // kind.
            private set
            {
                using (SecureString senc = Utilities.SecureIt.ToSecureString(value
                    .ToString(CultureInfo.InvariantCulture)))
                {
                    Properties.Settings.Default.accessTokenExpiration = Utilities.SecureIt.EncryptString(senc);
                    Properties.Settings.Default.Save();
                }
            }
        }

        /// <summary>
        /// Writes the four values in this order, and each setter saves settings on its own, so
        /// settings are saved four times; the in-memory CurrentLoggedInUser is not touched.
        /// </summary>
        internal static void SetCredentials(string username, string accessToken, string refreshToken, DateTime accessTokenExpiration)
        {
            Username = username;
            AccessToken = accessToken;
            RefreshToken = refreshToken;
            AccessTokenExpiration = accessTokenExpiration;
        }

        /// <summary>
        /// Overwrites every stored credential with default values and the expiration with
        /// DateTime.MinValue, then drops the in-memory user name.
        /// </summary>
        internal static void ClearCredentials()
        {
            SetCredentials(default, default, default, DateTime.MinValue);
            CurrentLoggedInUser = default;
        }

        /// <summary>
        /// Unlike the credential properties, its setter is public, so the region can be changed on
        /// its own; it is stored encrypted and saved the same way.
        /// </summary>
        internal static string DefaultRegion
        {
            get
            {
                using (SecureString senc = Utilities.SecureIt.DecryptString(Properties.Settings.Default.region))
                {
                    return Utilities.SecureIt.ToInsecureString(senc);
                }
            }
            set
            {
                using (SecureString senc = Utilities.SecureIt.ToSecureString(value))
                {
                    Properties.Settings.Default.region = Utilities.SecureIt.EncryptString(senc);
                    Properties.Settings.Default.Save();
                }
            }
        }
    }
}
