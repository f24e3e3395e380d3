namespace JaldeMex.SoftwareUpdate
{
    using System;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Protects the proxy password that the settings keep in the registry, for the current user
    /// (Windows data protection), as base64 text.
    /// </summary>
    public static class PasswordEncryption
    {
        /// <summary>
        /// Protects a password.
        /// </summary>
        /// <param name="password">The plain password.</param>
        /// <returns>The protected password; empty for an empty password.</returns>
        public static string Protect(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return string.Empty;
            }

            byte[] protectedBytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(protectedBytes);
        }

        /// <summary>
        /// Reads back a password protected by <see cref="Protect"/>.
        /// </summary>
        /// <param name="protectedPassword">The protected password.</param>
        /// <returns>The plain password; empty for an empty value.</returns>
        public static string Unprotect(string protectedPassword)
        {
            if (string.IsNullOrEmpty(protectedPassword))
            {
                return string.Empty;
            }

            byte[] passwordBytes = ProtectedData.Unprotect(Convert.FromBase64String(protectedPassword), null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(passwordBytes);
        }
    }
}
