using Newtonsoft.Json.Linq;
using NLog;

namespace com.melmetia.import.web;

/// <summary>
/// Fetches the JSON object an External package's CSV texts come from.
/// </summary>
internal static class ExternalApiClient
{
   private static readonly Logger Log = LogManager.GetCurrentClassLogger();
   private static readonly HttpClient Client = new();

   /// <summary>
   /// GETs the URL and parses the answer as a JSON object; null when the call or the parse fails.
   /// </summary>
   internal static async Task<JObject?> CallAsync(string url)
   {
      try
      {
         using HttpResponseMessage response = await Client.GetAsync(url);
         response.EnsureSuccessStatusCode();
         return JObject.Parse(await response.Content.ReadAsStringAsync());
      }
      catch (Exception ex)
      {
         Log.Error(ex, $"External API call to {url} failed");
         return null;
      }
   }
}
