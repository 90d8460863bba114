using System.Net;
using Amazon.S3;
using Amazon.S3.Model;

namespace com.melmetia.import.web;

/// <summary>
/// Reads and writes objects in the domains' buckets. The endpoint, region and keys come from the
/// standard AWS settings (AWS_ENDPOINT_URL_S3, AWS_REGION, AWS_ACCESS_KEY_ID, AWS_SECRET_ACCESS_KEY, ...).
/// </summary>
internal static class S3
{
   /// <summary>
   /// Puts the file under the key. The file is read shared, since the domain log is still being written.
   /// </summary>
   internal static async Task UploadObjectAsync(string filePath, string bucket, string key)
   {
      using var client = new AmazonS3Client();
      await using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
      await client.PutObjectAsync(new PutObjectRequest {
         BucketName = bucket,
         Key = key,
         InputStream = stream,
         UseChunkEncoding = false,
      });
   }

   /// <summary>
   /// The object's text, or an empty string when the bucket holds no such key.
   /// </summary>
   internal static async Task<string> GetObjectAsStringAsync(string bucket, string key)
   {
      using var client = new AmazonS3Client();
      try
      {
         using GetObjectResponse response = await client.GetObjectAsync(bucket, key);
         using var reader = new StreamReader(response.ResponseStream);
         return await reader.ReadToEndAsync();
      }
      catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
      {
         return string.Empty;
      }
   }
}
