using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace com.melmetia.import.@extension;

/// <summary>
/// String, collection and file helpers shared by the import classes.
/// </summary>
internal static class Extensions
{
   // MARK: - Constants

   private const string BUCKET_PREFIX = "cbd-import-";

   /// <summary>
   /// CSV files are written in the encoding the post-processing q command reads them with (-e iso-8859-1).
   /// </summary>
   private static readonly Encoding CSV_ENCODING = Encoding.Latin1;

   // MARK: - Strings

   internal static bool EmptyString(this string? s) => string.IsNullOrEmpty(s);

   internal static bool ValidString(this string? s) => !string.IsNullOrWhiteSpace(s);

   internal static string ToNullableString(this object? o) => o?.ToString() ?? string.Empty;

   internal static int Occurrences(this string s, string sub) => sub.Length == 0 ? 0 : (s.Length - s.Replace(sub, string.Empty).Length) / sub.Length;

   internal static List<string> Tokenize(this string s, string separator) => s.Split(separator).ToList();

   internal static string ToProperCase(this string s) => CultureInfo.InvariantCulture.TextInfo.ToTitleCase(s.ToLowerInvariant());

   internal static bool StringEquals(this string? a, string? b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

   internal static string QuotedString(this string s) => AppConstants.QUOTE + s + AppConstants.QUOTE;

   internal static string ReplaceFirst(this string s, string find, string replacement)
   {
      int index = s.IndexOf(find, StringComparison.Ordinal);
      return index < 0 ? s : string.Concat(s.AsSpan(0, index), replacement, s.AsSpan(index + find.Length));
   }

   /// <summary>
   /// Quotes a value holding a comma, quote or line break, doubling its quotes.
   /// </summary>
   internal static string EscapeForCsv(this string s) =>
      s.IndexOfAny([',', '"', '\r', '\n']) < 0 ? s : AppConstants.QUOTE + s.Replace(AppConstants.QUOTE, AppConstants.QUOTE + AppConstants.QUOTE) + AppConstants.QUOTE;

   /// <summary>
   /// The domain's bucket: "cbd-import-" and the domain name in lower case, any character a bucket name
   /// can't hold becoming a hyphen ("Acme Corp" gives "cbd-import-acme-corp").
   /// </summary>
   internal static string BucketFromDomain(this string domainName) =>
      BUCKET_PREFIX + Regex.Replace(domainName.Trim().ToLowerInvariant(), "[^a-z0-9.-]", AppConstants.HYPHEN);

   // MARK: - Objects and collections

   internal static bool ValidObject(this object? o) => o != null;

   internal static bool IsEmpty<T>(this IEnumerable<T>? e) => e == null || !e.Any();

   internal static bool HasItems<T>(this IEnumerable<T>? e) => e != null && e.Any();

   internal static string Concatenate(this IEnumerable<string> items, string separator) => string.Join(separator, items);

   internal static string WritePropertyDictionary(this Dictionary<string, object?> d) => d.Select(t => $"{t.Key}={t.Value}").Concatenate(", ");

   internal static bool NullOrEmpty(this JObject? o) => o == null || !o.HasValues;

   /// <summary>
   /// The plain value of a field (string, long, double, DateTime, bool); DBNull for a JSON null or a
   /// missing field, so it can go straight into an ODBC parameter.
   /// </summary>
   internal static object? GetProperty(this JToken token, string name) =>
      token[name] is JValue { Type: not JTokenType.Null } value ? value.Value : DBNull.Value;

   // MARK: - Files and processes

   /// <summary>
   /// Writes (or overwrites) the file, creating its folder.
   /// </summary>
   internal static void WriteToFile(this string content, string path)
   {
      string? directory = Path.GetDirectoryName(path);
      if (directory.ValidString())
         Directory.CreateDirectory(directory!);
      File.WriteAllText(path, content, CSV_ENCODING);
   }

   /// <summary>
   /// Runs the program in the folder and returns what it wrote to standard output; a non-zero exit
   /// throws with what it wrote to standard error.
   /// </summary>
   internal static string Execute(this string program, string arguments, string workingDirectory)
   {
      var startInfo = new ProcessStartInfo(program, arguments) {
         WorkingDirectory = workingDirectory,
         RedirectStandardOutput = true,
         RedirectStandardError = true,
         UseShellExecute = false,
         StandardOutputEncoding = Encoding.UTF8,
      };
      using Process process = Process.Start(startInfo)!;
      Task<string> error = process.StandardError.ReadToEndAsync();
      string output = process.StandardOutput.ReadToEnd();
      process.WaitForExit();
      if (process.ExitCode != 0)
         throw new InvalidOperationException($"{program} exited with code {process.ExitCode}: {error.Result.Trim()}");
      return output;
   }
}
