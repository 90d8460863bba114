using System.Net;
using System.Text;
using com.melmetia.import.@extension;
using Newtonsoft.Json.Linq;

namespace Import.Tests;

/// <summary>
/// The service's jobs, each run through its program against the loopback servers.
/// </summary>
public class ImportJobsTests
{
   /// <summary>
   /// The seconds field is `*`, so a batch on this schedule runs every second and a test sees a run
   /// within its polling window.
   /// </summary>
   private const string EVERY_SECOND = "* * * * * ?";

   /// <summary>
   /// JToken.FromObject turns this anonymous object into one package entry, keeping the property
   /// names as the JSON keys. Folder stays null unless given, and the connection defaults to the
   /// test database.
   /// </summary>
   private static object Package(string name, object[] batches, string? cron = null, string type = "Database", string? connection = null, string? folder = null) => new {
      Name = name, Folder = folder, PackageType = type, ConnectionString = connection ?? Servers.Database, CronSchedule = cron, BatchTypes = batches,
   };

   /// <summary>
   /// Nightly carries its cron on the package. Split carries it only on its Job batch, and its
   /// Company batch has none. The test therefore expects "Split/Job-Add" to be scheduled and
   /// "Split/Company-Add" not to be.
   /// </summary>
   [Fact]
   public async Task Start_LoadsDomainsWritesLogSubscribesAndSchedulesPackages()
   {
      string domain = Servers.NewDomain("start");
      await Servers.PutPackageFiles("cbd-import-" + domain, new() {
         ["import.json"] = new[] {
            Package("Nightly", [new { ImportType = "Job", Sql = "select 1" }], cron: "0 0 3 * * ?"),
            Package("Split", [new { ImportType = "Job", Sql = "select 1", CronSchedule = "0 0 4 * * ?" }, new { ImportType = "Company", Sql = "select 1" }]),
         },
         ["subscription.json"] = new[] { new { Name = "JobSync", subscriptions = new[] { new { subscriptionType = "Job", sql = "select 1", properties = new { Id = "int" } } } } },
      });
      using var service = new ServiceProcess(domain);

      await service.WaitForOutput($"Package Nightly now scheduled on cron schedule 0 0 3 * * ? | Domain: {domain}");
      await service.WaitForOutput($"Batch Split/Job-Add now scheduled on cron schedule 0 0 4 * * ? | Domain: {domain}");
      Assert.Contains("Loaded 1 domains", service.Output);
      Assert.DoesNotContain("Split/Company-Add now scheduled", service.Output);
      Assert.Contains($"Now listening for Job events | Domain: {domain}", service.Output);
      await Servers.Eventually(() => service.ImportEventSubscription(), () => "no importEvent subscription\n" + service.Output);
      Assert.Contains($"Package Nightly now scheduled", File.ReadAllText(Path.Combine(service.LocalDirectory, "import.log")));
   }

   [Fact]
   public async Task ScheduledImport_RunsSqlAndPostSqlUploadsCsvAndSavesBatch()
   {
      string domain = Servers.NewDomain("cron");
      string table = "jobs_" + domain;
      // The second row's name holds a comma, which exercises the quoting of CSV values.
      Servers.Sql($"create table {table} (id int, name text); insert into {table} values (1, 'Acme'), (2, 'Café, Ltd')");
      await Servers.PutPackageFiles("cbd-import-" + domain, new() {
         ["import.json"] = new[] { Package("Nightly", folder: domain, batches: [new {
            // PostSql queries the generated job-add.csv and keeps only Id 2. The expected upload
            // "Id,Name\n2,\"Café, Ltd\"\n" shows that its result replaces the file and that the
            // comma value comes out quoted.
            ImportType = "Job", CronSchedule = EVERY_SECOND, Sql = $"select id as \"Id\", name as \"Name\" from {table} order by id",
            PostSql = new[] { "select Id, Name from job-add.csv where Id > 1" } }]) },
      });
      using var service = new ServiceProcess(domain);

      // The package has a folder, so the batch is looked up as "{domain}-Job-Add", not
      // "Nightly-Job-Add".
      JObject batch = await Servers.Eventually(() => Servers.Batch(domain + "-Job-Add"), () => "no batch saved\n" + service.Output);
      // WaitForObject tolerates the every-second schedule rewriting the object while it is polled.
      await Servers.WaitForObject(service.Bucket, $"import/{domain}/job-add.csv", "Id,Name\n2,\"Café, Ltd\"\n", () => service.Output);
      Servers.Sql($"drop table {table}");

      // On success the batch's first attachment points at the uploaded CSV, and ErrorMessage is an
      // empty string rather than null.
      Assert.Equal($"import/{domain}/job-add.csv", (string?)batch["Attachments"]![0]!["Key"]);
      Assert.Equal("", (string?)batch["ErrorMessage"]);
      Assert.NotNull(await Servers.GetObject(service.Bucket, "import/import.log"));
   }

   [Fact]
   public async Task ScheduledImport_ReportsFailingSqlAndTakesExternalCsvFromApi()
   {
      string domain = Servers.NewDomain("branch");
      // This listener stands in for the External source on port 4351. It answers every request
      // with one JSON object whose companies_edit key holds the CSV text.
      using var api = new HttpListener();
      api.Prefixes.Add("http://127.0.0.1:4351/export/");
      api.Start();
      byte[] answer = Encoding.UTF8.GetBytes(new JObject { ["companies_edit"] = "Id,Name\n7,Globex\n" }.ToString());
      // The loop serves requests until the listener stops, which happens when `api` is disposed at
      // the end of the test.
      _ = Task.Run(async () => {
         while (api.IsListening)
         {
            HttpListenerContext request = await api.GetContextAsync();
            request.Response.OutputStream.Write(answer);
            request.Response.Close();
         }
      });
      // Broken queries a missing table. Lambda is External and reads from the listener. Its
      // Company batch has Overwrite set, which gives "Edit", and its Job batch gives "Add", a key
      // the answer lacks.
      await Servers.PutPackageFiles("cbd-import-" + domain, new() {
         ["import.json"] = new[] {
            Package("Broken" + domain, [new { ImportType = "Job", Sql = "select * from no_such_table" }], cron: EVERY_SECOND),
            Package("Lambda" + domain, [new { ImportType = "Company", Overwrite = true }, new { ImportType = "Job" }], cron: EVERY_SECOND, type: "External", connection: "http://127.0.0.1:4351/export"),
         },
      });
      using var service = new ServiceProcess(domain);
      // A CSV an earlier run left for a type the answer no longer holds.
      "Id\n1\n".WriteToFile(Path.Combine(service.LocalDirectory, "Lambda" + domain, "job-add.csv"));

      // A failing query still produces a saved batch, and its ErrorMessage carries the database's
      // text naming the table.
      JObject broken = await Servers.Eventually(() => Servers.Batch($"Broken{domain}-Job-Add"), () => "no batch saved\n" + service.Output);
      await Servers.WaitForObject(service.Bucket, $"import/Lambda{domain}/company-edit.csv", "Id,Name\n7,Globex\n", () => service.Output);

      Assert.Contains("no_such_table", (string?)broken["ErrorMessage"]);
      Assert.Equal("", (string?)(await Servers.Eventually(() => Servers.Batch($"Lambda{domain}-Company-Edit"), () => service.Output))["ErrorMessage"]);
      await Servers.Eventually(() => Servers.Batch($"Lambda{domain}-Job-Add"), () => service.Output);
      Assert.Null(await Servers.GetObject(service.Bucket, $"import/Lambda{domain}/job-add.csv"));
   }

   [Fact]
   public async Task OnDemandImport_ImportEventRunsThePackageNow()
   {
      string domain = Servers.NewDomain("ondemand");
      await Servers.PutPackageFiles("cbd-import-" + domain, new() {
         ["import.json"] = new[] { Package("Adhoc", [new { ImportType = "Job", Sql = "select 1 as \"One\"" }]) },
      });
      // Adhoc has no cron, so only the pushed importEvent can make it run. With no folder set, its
      // upload path uses the package name.
      using var service = new ServiceProcess(domain, testOnly: true);
      // The test waits for the subscription first, so the push has a subscriber to reach.
      await Servers.Eventually(() => service.ImportEventSubscription(), () => "no importEvent subscription\n" + service.Output);

      await Servers.Push("importEvent", new { DomainName = domain, PackageName = "Adhoc" });

      await Servers.WaitForObject(service.Bucket, "import/Adhoc/job-add.csv", "One\n1\n", () => service.Output);
      Assert.Contains($"On-demand import requested for Adhoc | Domain: {domain}", service.Output);
   }

   [Fact]
   public async Task WriteBack_JobEventWritesTheFetchedJobToTheLocalDatabase()
   {
      string domain = Servers.NewDomain("writeback");
      string table = "jobs_" + domain;
      // A random id keeps the API object and the table row from matching those of other runs.
      int id = Random.Shared.Next(1000, 1_000_000);
      Servers.Sql($"create table {table} (id int, name text, hours float); insert into {table} values ({id}, 'Old', 0)");
      await Servers.PutApiObject("Job", new { Id = id, Name = "Renamed", Hours = 7.5 });
      await Servers.PutPackageFiles("cbd-import-" + domain, new() {
         ["subscription.json"] = new[] { new { Name = "JobSync", ConnectionString = Servers.Database, subscriptions = new[] { new {
            // The properties are listed in the same order as the `?` placeholders: name, hours,
            // id.
            subscriptionType = "Job", sql = $"update {table} set name = ?, hours = ? where id = ?",
            properties = new { Name = "string", Hours = "double", Id = "int" } } } } },
      });
      using var service = new ServiceProcess(domain, testOnly: true);
      await service.WaitForOutput($"Now listening for Job events | Domain: {domain}");

      // The event is pushed again on each poll, because a push sent before the service is ready
      // would go unheard. Each try waits 300 ms and then reads the row, where PostgreSQL renders
      // the float 7.5 as "7.5".
      string row = await Servers.Eventually(async () => {
         await Servers.Push("jobEvent", new[] { new { EventId = 1, ObjectType = "Job", Dependencies = new[] { new { Id = id, SourceMutationObjectType = "Job" } } } });
         await Task.Delay(300);
         // Returning null keeps Eventually polling. ExecuteScalar's object matches only when it is
         // exactly that string.
         return Servers.Sql($"select name || ':' || hours from {table}") is "Renamed:7.5" ? "updated" : null;
      }, () => "row not updated\n" + service.Output);
      Servers.Sql($"drop table {table}");

      Assert.Equal("updated", row);
   }

   [Fact]
   public async Task Stop_CtrlCStopsTheHostAndClearsTheScheduler()
   {
      string domain = Servers.NewDomain("stop");
      // A 3 AM cron keeps the package from running during the test.
      await Servers.PutPackageFiles("cbd-import-" + domain, new() {
         ["import.json"] = new[] { Package("Nightly", [new { ImportType = "Job", Sql = "select 1" }], cron: "0 0 3 * * ?") },
      });
      using var service = new ServiceProcess(domain, testOnly: true);
      await service.WaitForOutput($"Package Nightly now scheduled");

      service.Interrupt();

      // The first wait bounds the time allowed to stop. The parameterless WaitForExit then lets
      // the redirected output handlers finish, so Output holds the last lines.
      Assert.True(service.Process.WaitForExit(15_000), "still running after Ctrl+C\n" + service.Output);
      service.Process.WaitForExit();
      Assert.Contains("Shutting down the ControlBoard import service...", service.Output);
   }
}
