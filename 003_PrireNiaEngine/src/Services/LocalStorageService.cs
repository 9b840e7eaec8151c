/*
 * Keeps service settings in an encrypted file under the common application-data folder.
 * ReadSettings reads the file bytes, decrypts them through the encrypt service, decodes them as
 * UTF-8 and deserializes the JSON, and WriteSettings runs the same chain in reverse. When the
 * folder or the file is missing, ReadSettings creates the folder, writes an empty settings object
 * through WriteSettings and returns that object. Both methods log failures instead of throwing, so
 * a failed read returns empty settings and a failed write gives the caller no signal.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using PrireNia.Common.Dto;
using PrireNia.Common.Services.Interfaces;
using PrireNia.Engine.Dto;
using PrireNia.Engine.Services.Interface;

namespace PrireNia.Engine.Services
{
    public class LocalStorageService : ILocalStorageService
    {
        /// <summary>
        /// The path is joined with a backslash, and the settings file sits directly inside this
        /// folder.
        /// </summary>
        public static readonly string AppDataFolder = Environment.
            GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\PrireNia";

        private const string SettingsFileName = "settings.dat";
        private readonly ILogService _logService;
        private readonly IEncryptService _encryptService;

        private readonly string _fullSettingsFileName;

        public LocalStorageService(ILogService logService, IEncryptService encryptService)
        {
            _encryptService = encryptService;
            _logService = logService;
            // Only the path is computed here; the folder itself is created later by ReadSettings
            // or WriteSettings.
            _fullSettingsFileName = AppDataFolder + "\\" + SettingsFileName;
        }

        public ServiceSettings ReadSettings()
        {
            try
            {
                if (Directory.Exists(AppDataFolder))
                {
                    if (File.Exists(_fullSettingsFileName))
                    {
                        var encryptedBytes = File.ReadAllBytes(_fullSettingsFileName);
                        var decriptedBytes = _encryptService.Decrypt(encryptedBytes);
                        var decriptedString = Encoding.UTF8.GetString(decriptedBytes);

                        var restored = JsonConvert.DeserializeObject<ServiceSettings>(decriptedString);

                        _logService.Trace("Service settings restored successfully");

                        return restored;
                    }
                }
                else
                    Directory.CreateDirectory(AppDataFolder);

                // Reached both when the folder was just created and when the folder existed
                // without the file.
                _logService.Trace("Settings local storage does not exist, creating a new empty one...");
                var empty = new ServiceSettings(new FaxDeviceSettings[0]);
                // WriteSettings catches its own errors, so the empty object is returned even when
                // this write fails.
                WriteSettings(empty);
                _logService.Trace("Settings local storage created successfully");
                
                return empty;
            }
            catch (Exception ex)
            {
                _logService.TraceError(ex, "LocalStorageService.ReadSettings() error");
                // Any read, decrypt or parse failure returns empty settings and leaves the
                // existing file on disk untouched.
                return new ServiceSettings(new FaxDeviceSettings[0]);
            }
        }

        public void WriteSettings(ServiceSettings settings)
        {
            try
            {
                if (!Directory.Exists(AppDataFolder))
                    Directory.CreateDirectory(AppDataFolder);

                // This must mirror ReadSettings step for step (JSON, then UTF-8 bytes, then
                // encryption), or stored settings can no longer be read back.
                var settingsString = JsonConvert.SerializeObject(settings, Formatting.Indented);
                var bytes = Encoding.UTF8.GetBytes(settingsString);
                var encryptedBytes = _encryptService.Encrypt(bytes);
                File.WriteAllBytes(_fullSettingsFileName, encryptedBytes);
            }
            catch (Exception ex)
            {
                _logService.TraceError(ex, "LocalStorageService.WriteSettings() error");
            }
        }
    }
}
