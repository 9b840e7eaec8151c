/*
 * Keeps dashboard preferences and the lock-screen PIN in the persisted Settings.Default store, and
 * reads an HTML snippet from disk. The property getters read the store on every access. Each Write
 * method assigns a value and calls Save at once, so changes persist immediately. The PIN passes
 * through the injected encrypt service in both directions, so only its encrypted form is kept in
 * settings.
 */
using System;
using System.IO;
using System.Security;
using PrireNia.Common.Services.Interfaces;
using PrireNia.Dashboard.Models.Services.Interfaces;
using PrireNia.Dashboard.Properties;

namespace PrireNia.Dashboard.Models.Services
{
    public class LocalStorageService : ILocalStorageService, ILockScreenSettings
    {
        private readonly IEncryptService _encryptService;

        public event EventHandler<bool> LockScreenEnabledChanged;

        public LocalStorageService(IEncryptService encryptService)
        {
            _encryptService = encryptService;
        }


        public bool LockScreenEnabled => Settings.Default.IsLockScreenEnabled;

        public int LockScreenDelay => Settings.Default.LockScreenDelay;

        /// <summary>
        /// Decrypts the stored value on every read rather than caching it.
        /// </summary>
        public SecureString LockScreenPin => _encryptService.DecryptSecureString(Settings.Default.Pin);

        public string UserName => Settings.Default.UserName;

        public string EmailSupportAddress => Settings.Default.EmailSupportAddress;

        public string UserGuideUrl => Settings.Default.UserGuideUrl;

        public string FaqUrl => Settings.Default.FaqUrl;


        public void WriteUserName(string userName)
        {
            SaveUserName(userName);
        }

        public void ClearUserName()
        {
            SaveUserName();
        }

        public void WriteLockScreenEnabled(bool enabled)
        {
            // Returns early when the value is unchanged, so LockScreenEnabledChanged fires only on
            // a real change and only after Save has run.
            if (Settings.Default.IsLockScreenEnabled == enabled)
                return;

            Settings.Default.IsLockScreenEnabled = enabled;
            Settings.Default.Save();
            LockScreenEnabledChanged?.Invoke(this, enabled);
        }

        public void WriteLockScreenDelay(int delay)
        {
            Settings.Default.LockScreenDelay = delay;
            Settings.Default.Save();
        }

        public void WritePin(SecureString pin)
        {
            var encrypted = _encryptService.EncryptSecureString(pin);
            Settings.Default.Pin = encrypted;
            Settings.Default.Save();
        }

        public string ReadAdHtml()
        {
            // The relative path resolves against the process's current directory, which need not
            // be the executable's folder.
            return File.ReadAllText(@"Content\AdHtml.txt");
        }

        /// <summary>
        /// ClearUserName calls this with no argument, which stores an empty string rather than
        /// null.
        /// </summary>
        private static void SaveUserName(string userName = "")
        {
            Settings.Default.UserName = userName;
            Settings.Default.Save();
        }
    }
}
