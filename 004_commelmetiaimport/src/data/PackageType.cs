/*
 * Lists package kinds, which Newtonsoft.Json writes as names rather than numbers.
 */
using Newtonsoft.Json;

namespace com.melmetia.import.data;

[JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
internal enum PackageType
{
   Database,
   API,
   External
}
