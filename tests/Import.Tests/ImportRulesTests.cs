/*
 * Calls the service's helpers directly, without starting it: CSV escaping, bucket and batch
 * naming, a failing write-back over ODBC, and the post-SQL step's error reporting.
 */
using System.Data.Odbc;
using com.melmetia.import.data;
using com.melmetia.import.@extension;
using com.melmetia.import.subscription;

namespace Import.Tests;

/// <summary>
/// Rules the import jobs rest on: CSV values, names and keys, and the post-SQL step.
/// </summary>
public class ImportRulesTests
{
   [Fact]
   public void CsvValuesAndNames_FollowTheirRules()
   {
      Assert.Equal("Acme", "Acme".EscapeForCsv());
      // A value with quotes is wrapped in quotes and has its inner quotes doubled. A plain value
      // stays as it is.
      Assert.Equal("\"say \"\"hi\"\"\"", "say \"hi\"".EscapeForCsv());

      Assert.Equal("cbd-import-acme", "acme".BucketFromDomain());
      // The domain is lowercased, its space becomes a hyphen, and "cbd-import-" is put in front.
      Assert.Equal("cbd-import-acme-corp", "Acme Corp".BucketFromDomain());
      var batch = new BatchType { ImportType = "JobCost", Overwrite = true, PackageName = "Night Shift" };
      // Overwrite selects "Edit". The package name's space becomes an underscore in the batch name
      // but stays in the remote path, where the type and action are lowercased.
      Assert.Equal("Night_Shift-JobCost-Edit", batch.BatchName);
      Assert.Equal("import/Night Shift/jobcost-edit.csv", batch.RemotePath);
   }

   [Fact]
   public void WriteBack_ReportsAFailedWrite()
   {
      var subscription = new Subscription { Properties = [], SubscriptionType = "Job", Sql = "update no_such_table set name = 'x'" };
      Assert.Throws<OdbcException>(() => subscription.Update(Servers.Database, []));
   }

   [Fact]
   public void PostSqlStep_ReportsQErrors()
   {
      string folder = Directory.CreateTempSubdirectory("import-rules-").FullName;
      try
      {
         // Querying a CSV that the empty temp folder lacks must fail with an
         // InvalidOperationException whose message names that file.
         var failure = Assert.Throws<InvalidOperationException>(() => "q".Execute("-H -d , \"select * from missing.csv\"", folder));
         Assert.Contains("missing.csv", failure.Message);
      }
      finally
      {
         Directory.Delete(folder, true);
      }
   }
}
