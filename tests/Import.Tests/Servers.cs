using System.Data.Odbc;
using System.Net;
using System.Text;
using Amazon.S3;
using Amazon.S3.Model;
using Newtonsoft.Json.Linq;

namespace Import.Tests;

/// <summary>
/// The servers .ci/import-services starts on loopback: s3rver, the GraphQL API stand-in and PostgreSQL.
/// </summary>
internal static class Servers
{
   internal const string GraphQL = "http://127.0.0.1:4350";
   internal const string Database = "Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=5432;Database=importtest;Uid=importtest;Pwd=importtest;";

   private static readonly HttpClient Http = new();

   static Servers()
   {
      // The standard AWS settings, seen by the S3 clients here and by the service processes started.
      Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", "http://127.0.0.1:4569");
      Environment.SetEnvironmentVariable("AWS_REGION", "us-east-1");
      Environment.SetEnvironmentVariable("AWS_ACCESS_KEY_ID", "S3RVER");
      Environment.SetEnvironmentVariable("AWS_SECRET_ACCESS_KEY", "S3RVER");
   }

   /// <summary>
   /// A fresh domain name, so each test has its own bucket, folder and batch names.
   /// </summary>
   internal static string NewDomain(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8];

   internal static async Task PutPackageFiles(string bucket, Dictionary<string, object> files)
   {
      using var s3 = new AmazonS3Client();
      await s3.PutBucketAsync(bucket);
      foreach (var (name, content) in files)
         await s3.PutObjectAsync(new PutObjectRequest {
            BucketName = bucket, Key = "import/" + name, ContentBody = JToken.FromObject(content).ToString(), UseChunkEncoding = false,
         });
   }

   /// <summary>
   /// The object's bytes, or null while the bucket has no such key.
   /// </summary>
   internal static async Task<byte[]?> GetObject(string bucket, string key)
   {
      using var s3 = new AmazonS3Client();
      try
      {
         using GetObjectResponse response = await s3.GetObjectAsync(bucket, key);
         using var bytes = new MemoryStream();
         await response.ResponseStream.CopyToAsync(bytes);
         return bytes.ToArray();
      }
      catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
      {
         return null;
      }
   }

   /// <summary>
   /// Waits until the object holds the expected text (read as ISO-8859-1, line ends as \n); the service may
   /// be writing it again meanwhile.
   /// </summary>
   internal static async Task WaitForObject(string bucket, string key, string expected, Func<string> output)
   {
      string? last = null;
      await Eventually(async () => (last = await GetObject(bucket, key) is byte[] bytes ? Encoding.Latin1.GetString(bytes).Replace("\r", "") : null) == expected ? last : null,
         () => $"{key} holds {last ?? "nothing"} instead of {expected}\n{output()}");
   }

   internal static async Task<JObject> State() => JObject.Parse(await Http.GetStringAsync(GraphQL + "/state"));

   internal static async Task<JObject?> Batch(string name) =>
      (JObject?)(await State())["batches"]!.FirstOrDefault(t => (string?)t["Name"] == name);

   internal static Task Push(string eventName, object payload) => Send(HttpMethod.Post, "/push/" + eventName, payload);

   internal static Task PutApiObject(string type, object record) => Send(HttpMethod.Put, "/objects/" + type, record);

   private static async Task Send(HttpMethod method, string path, object body)
   {
      using var request = new HttpRequestMessage(method, GraphQL + path) {
         Content = new StringContent(JToken.FromObject(body).ToString(), Encoding.UTF8, "application/json"),
      };
      (await Http.SendAsync(request)).EnsureSuccessStatusCode();
   }

   internal static object? Sql(string sql)
   {
      using var connection = new OdbcConnection(Database);
      connection.Open();
      using var command = new OdbcCommand(sql, connection);
      return command.ExecuteScalar();
   }

   /// <summary>
   /// Polls the probe (every 200 ms, at most the given seconds) until it gives a value.
   /// </summary>
   internal static async Task<T> Eventually<T>(Func<Task<T?>> probe, Func<string> whatFailed, int seconds = 30) where T : class
   {
      DateTime end = DateTime.UtcNow.AddSeconds(seconds);
      while (true)
      {
         if (await probe() is T value)
            return value;
         if (DateTime.UtcNow > end)
            throw new TimeoutException(whatFailed());
         await Task.Delay(200);
      }
   }
}
