/*
 * Loads an optional appsettings.json once, through a singleton, from a directory chosen by
 * platform. Key lookups prefer a non-empty environment variable of the same name over the file.
 * Typed and section reads go straight to the loaded configuration, and missing keys yield empty
 * strings or default values.
 */
using Microsoft.Extensions.Configuration;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using com.melmetia.import.@extension;
using Extensions = com.melmetia.import.@extension.Extensions;

namespace com.melmetia.import.config;

internal sealed class ConfigFile
{
   // MARK: - Local Variables

   private const string SETTINGS_FILE = "appsettings.json";

   // MARK: - Constants

   internal const string TEST_ONLY = "testonly",
                         LOG_FILE = "logfile",
                         ODBC_TEXT_DRIVER = "textdriver",
                         CREDENTIALS_PATH = "credentialspath";

   // MARK: - Paths

   private static readonly string
      RELATIVE_CONFIG_PATH = "../../ProgramData",
      RELEASE_CONFIG_PATH = Path.Combine("C:\\ProgramData", "ControlBoard", "Import"),
      DEBUG_CONFIG_PATH = Path.Combine(Path.GetPathRoot(Assembly.GetEntryAssembly()!.Location)!, "work\\src\\melmetia\\cbrd\\code\\import\\source");

   // MARK: - Singleton

   private static readonly ConfigFile _instance = new();

   /// <summary>
   /// Runs from the static _instance initializer. The path fields are declared above it, so they
   /// are already set when ConfigSettingsDirectory is read here.
   /// </summary>
   private ConfigFile()
   {
      // The file is optional and reloaded on change, so a missing appsettings.json gives an empty
      // configuration instead of an exception.
      ConfigRoot = new ConfigurationBuilder()
                  .SetBasePath(ConfigSettingsDirectory)
                  .AddJsonFile(SETTINGS_FILE, true, true)
                  .Build();
   }

   // MARK: - Getter/Setter

   internal static ConfigFile Instance => _instance;

   private IConfigurationRoot ConfigRoot { get; set; }

   // MARK: - Public Methods

   internal Dictionary<string, string> GetSettings(List<string> keys)
   {
      Dictionary<string, string> settings = new Dictionary<string, string>();

      foreach (string key in keys)
      {
         // Dictionary.Add throws on a repeated key, so the list must hold no duplicates; absent
         // keys map to an empty string.
         settings.Add(key, GetString(key));
      }

      return settings;
   }

   internal T GetObject<T>(string sectionName)
   {
      T? obj = ConfigRoot.GetSection(sectionName).Get<T>();

      // Checked only in debug builds; otherwise a missing section returns null or default.
      Debug.Assert(obj != null);

      return obj;
   }

   internal static bool Windows => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

   // MARK: - Private Methods

   internal string GetString(string key)
   {
      // A variable set to an empty string counts as absent, so the file value is used.
      string? obj = HasEnvSetting(key) ? Environment.GetEnvironmentVariable(key) : Get<string>(key);

      return obj ?? string.Empty;
   }

   internal bool HasSetting(string key) => HasEnvSetting(key) || HasFileSetting(key);

   private static bool HasEnvSetting(string key) => !Environment.GetEnvironmentVariable(key).EmptyString();

   /// <summary>
   /// Only top-level keys are compared, case-sensitively.
   /// </summary>
   private bool HasFileSetting(string key) => ConfigRoot.ValidObject() && ConfigRoot.GetChildren().Any(t => t.Key.Equals(key));

   internal T Get<T>(string key)
   {
      return HasSetting(key) ? GetRuntimeValue<T>(key) : default!;
   }

   // MARK: - Application Methods

   internal static string ConfigSettingsDirectory => Windows ? WindowsPath : Directory.GetCurrentDirectory();

   /// <summary>
   /// Existence of ../../ProgramData, relative to the working directory, selects the installed
   /// path; otherwise a path under the entry assembly's drive root is used.
   /// </summary>
   private static string WindowsPath => Directory.Exists(RELATIVE_CONFIG_PATH) ? RELEASE_CONFIG_PATH : DEBUG_CONFIG_PATH;

   // MARK: - Setting Methods

   private T GetRuntimeValue<T>(string key) => ConfigRoot.GetValue<T>(key)!;
}
