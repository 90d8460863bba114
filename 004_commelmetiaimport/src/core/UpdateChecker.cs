/*
 * Windows startup update step. It fetches a JSON version document and compares its "version" value
 * with the running assembly's version. If the remote version is newer, it downloads an MSI into a
 * new temporary directory and launches msiexec quietly without waiting for it. Only the version
 * check catches its own errors; download and launch errors propagate to the caller.
 */
using Newtonsoft.Json.Linq;
using NLog;
using System.Diagnostics;
using System.Net.Http;
using System.Reflection;

namespace com.melmetia.import.core;

    internal static class UpdateChecker
    {
        internal const string VERSION_CHECK_URL = "https://updates.example/downloads/version.json";
        private const string UPDATE_DOWNLOAD_URL = "https://updates.example/downloads/cb_import_install.msi";
        private const string INSTALLER_NAME = "cb_import_install.msi";
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Checks for an update and, if one is available, downloads the installer
        /// and starts it before the service begins importing. Returns true if the
        /// installer was started (in which case the caller should not proceed
        /// with domain startup, as the installer will shut the service down).
        /// </summary>
        internal static async Task<bool> CheckAndInitiateUpdateAsync()
        {
            Log.Info("Checking for updates...");
            // Any network or parsing failure during the check yields false, so startup continues
            // normally.
            bool available = await IsUpdateAvailableAsync();

            if (available)
            {
                string installerPath = await DownloadInstallerAsync();
                RunUnattendedInstaller(installerPath);
                return true;
            }

            Log.Info("No update available, continuing startup");
            return false;
        }

        private static async Task<bool> IsUpdateAvailableAsync()
        {
            try
            {
                using var client = new HttpClient();
                string json = await client.GetStringAsync(VERSION_CHECK_URL);

                JObject versionInfo = JObject.Parse(json);
                string latestVersion = versionInfo["version"]?.ToString() ?? "0.0.0.0";
                string currentVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

                Log.Info($"Current version: {currentVersion}, latest version: {latestVersion}");

                return Version.Parse(latestVersion) > Version.Parse(currentVersion);
            }
            catch (Exception ex)
            {
                // A failed version check should never block startup.
                Log.Warn(ex, "Failed to check for updates");
                return false;
            }
        }

        private static async Task<string> DownloadInstallerAsync()
        {
            // Each call creates a new, uniquely named temporary directory, so an earlier download
            // is not overwritten.
            string tempPath = Path.Combine(Directory.CreateTempSubdirectory().FullName, INSTALLER_NAME);
            Log.Info($"Downloading installer to {tempPath}");

            using var client = new HttpClient();
            // The whole installer is held in memory before it is written to disk. An HTTP failure
            // here throws out of CheckAndInitiateUpdateAsync.
            byte[] data = await client.GetByteArrayAsync(UPDATE_DOWNLOAD_URL);
            await File.WriteAllBytesAsync(tempPath, data);

            return tempPath;
        }

        private static void RunUnattendedInstaller(string installerPath)
        {
            Log.Info($"Running installer: {installerPath}");

            // In these msiexec switches, /i installs the package, /quiet suppresses the UI and
            // /norestart prevents a reboot. The path is quoted so spaces in the temporary path
            // survive.
            var args = $"/i \"{installerPath}\" /quiet /norestart";
            // The returned Process is discarded, so the installer runs on independently of this
            // method.
            Process.Start(new ProcessStartInfo
            {
                FileName = "msiexec.exe",
                Arguments = args,
                UseShellExecute = true
            });
        }
    }
