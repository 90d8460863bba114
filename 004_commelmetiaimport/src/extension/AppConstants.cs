/*
 * Holds shared string literals for separators, quoting, the CSV extension and the subscription
 * file name, as compile-time constants inlined into callers.
 */
namespace com.melmetia.import.@extension;

internal static class AppConstants
{
   internal const string SPACE = " ",
                         PERIOD = ".",
                         COMMA = ",",
                         PIPE = "|",
                         HYPHEN = "-",
                         QUOTE = "\"",
                         UNDERSCORE = "_",
                         CSV_EXTENSION = ".csv";

   internal const string SUBSCRIPTION_FILE = "subscription.json";
}
