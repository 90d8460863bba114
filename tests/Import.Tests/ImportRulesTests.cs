using System.Text;
using com.melmetia.import.data;
using com.melmetia.import.@extension;
using Newtonsoft.Json.Linq;

namespace Import.Tests;

/// <summary>
/// Rules the import jobs rest on: CSV values, names and keys, event values, and the post-SQL step.
/// </summary>
public class ImportRulesTests
{
   [Fact]
   public void CsvValuesAndNames_FollowTheirRules()
   {
      Assert.Equal("Acme", "Acme".EscapeForCsv());
      Assert.Equal("\"Café, Ltd\"", "Café, Ltd".EscapeForCsv());
      Assert.Equal("\"say \"\"hi\"\"\"", "say \"hi\"".EscapeForCsv());
      Assert.Equal("\"two\r\nlines\"", "two\r\nlines".EscapeForCsv());
      Assert.Equal("", DBNull.Value.ToNullableString());

      Assert.Equal("cbd-import-acme", "acme".BucketFromDomain());
      Assert.Equal("cbd-import-acme-corp", "Acme Corp".BucketFromDomain());
      var batch = new BatchType { ImportType = "JobCost", Overwrite = true, PackageName = "Night Shift" };
      Assert.Equal("Night_Shift-JobCost-Edit", batch.BatchName);
      Assert.Equal("import/Night Shift/jobcost-edit.csv", batch.RemotePath);
   }

   [Fact]
   public void EventValuesAndErrorAnswers_TakeTheShapesTheirReadersExpect()
   {
      var job = JObject.Parse("{ \"Name\": \"Renamed\", \"Hours\": 7.5, \"Id\": 5, \"Due\": null }");
      Assert.Equal("Renamed", job.GetProperty("Name"));
      Assert.Equal(7.5, job.GetProperty("Hours"));
      Assert.Equal(5L, job.GetProperty("Id"));
      Assert.Equal(DBNull.Value, job.GetProperty("Due"));
      Assert.Equal(DBNull.Value, job.GetProperty("Missing"));

      JObject error = Probe.Error("cxBatchs_onSave", "SummaryMessage", new Exception("API down"));
      Assert.Equal("API down", (string?)error["cxBatchs_onSave"]!.First!["SummaryMessage"]);
   }

   [Fact]
   public void PostSqlStep_ReadsTheWrittenCsvAndReportsQErrors()
   {
      string folder = Directory.CreateTempSubdirectory("import-rules-").FullName;
      try
      {
         "Id,Name\n1,Café\n".WriteToFile(Path.Combine(folder, "job", "job-add.csv"));
         string output = "q".Execute("-e iso-8859-1 -O -H -d , \"select Name from job-add.csv\"", Path.Combine(folder, "job"));
         Assert.Equal("Name\nCafé\n", output);

         var failure = Assert.Throws<InvalidOperationException>(() => "q".Execute("-H -d , \"select * from missing.csv\"", folder));
         Assert.Contains("missing.csv", failure.Message);
      }
      finally
      {
         Directory.Delete(folder, true);
      }
   }

   private sealed class Probe : AbstractPackage
   {
      internal static JObject Error(string root, string field, Exception ex) => MakeErrorObject(root, field, ex);
   }
}
