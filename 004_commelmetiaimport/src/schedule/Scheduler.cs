using System.Collections.Specialized;
using com.melmetia.import.data;
using Quartz;
using Quartz.Impl;

namespace com.melmetia.import.schedule;

/// <summary>
/// Runs import packages on the program's scheduler: one job per domain and package, or per domain,
/// package and batch, each on its cron schedule.
/// </summary>
internal sealed class Scheduler
{
   private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

   // MARK: - Constants

   internal const string PACKAGE_NAME = "packageName",
                         DOMAIN = "domain",
                         BATCH_INDEX = "batchIndex";

   private const string SCHEDULER_NAME = "ImportScheduler";

   /// <summary>
   /// Batch index of a job that runs the whole package.
   /// </summary>
   private const int WHOLE_PACKAGE = -1;

   // MARK: - Singleton

   private static readonly Scheduler _instance = new();

   private Scheduler() { }

   internal static Scheduler Instance => _instance;

   private IScheduler Core { get; set; } = null!;

   // MARK: - Public Methods

   internal Task Start()
   {
      var properties = new NameValueCollection { ["quartz.scheduler.instanceName"] = SCHEDULER_NAME };
      Core = new StdSchedulerFactory(properties).GetScheduler();
      Core.Start();
      return Task.CompletedTask;
   }

   /// <summary>
   /// Shuts the scheduler down, so the process can end.
   /// </summary>
   internal Task Clear()
   {
      Core.Shutdown();
      return Task.CompletedTask;
   }

   internal Task ScheduleBatchJob(string packageName, int batchIndex, string cronSchedule, string domain)
   {
      ScheduleJob(packageName, batchIndex, cronSchedule, domain);
      return Task.CompletedTask;
   }

   internal Task SchedulePackageJob(string packageName, string cronSchedule, string domain)
   {
      ScheduleJob(packageName, WHOLE_PACKAGE, cronSchedule, domain);
      return Task.CompletedTask;
   }

   /// <summary>
   /// Runs the whole package now; its job is stored first when the package has no package cron.
   /// </summary>
   internal Task TriggerPackageJob(string packageName, string domain)
   {
      JobKey jobKey = MakeJobKey(packageName, WHOLE_PACKAGE, domain);
      if (!Core.CheckExists(jobKey))
      {
         Core.AddJob(MakeJob(packageName, WHOLE_PACKAGE, domain), true);
      }
      Core.TriggerJob(jobKey);
      return Task.CompletedTask;
   }

   // MARK: - Private Methods

   private void ScheduleJob(string packageName, int batchIndex, string cronSchedule, string domain)
   {
      IJobDetail job = MakeJob(packageName, batchIndex, domain);
      ITrigger trigger = TriggerBuilder.Create()
                                       .WithIdentity(job.Key.Name, job.Key.Group)
                                       .WithCronSchedule(cronSchedule)
                                       .Build();
      Core.ScheduleJob(job, trigger);
   }

   private static IJobDetail MakeJob(string packageName, int batchIndex, string domain)
   {
      return JobBuilder.Create<ImportJob>()
                       .WithIdentity(MakeJobKey(packageName, batchIndex, domain))
                       .UsingJobData(PACKAGE_NAME, packageName)
                       .UsingJobData(DOMAIN, domain)
                       .UsingJobData(BATCH_INDEX, batchIndex)
                       .StoreDurably()
                       .DisallowConcurrentExecution()
                       .Build();
   }

   /// <summary>
   /// Grouped by domain, since several domains may hold packages of the same name.
   /// </summary>
   private static JobKey MakeJobKey(string packageName, int batchIndex, string domain) =>
      new(batchIndex == WHOLE_PACKAGE ? packageName : $"{packageName}/{batchIndex}", domain);

   /// <summary>
   /// Re-reads the package from its file, then runs all of it or its one batch.
   /// </summary>
   internal sealed class ImportJob : IJob
   {
      public void Execute(IJobExecutionContext context)
      {
         JobDataMap data = context.MergedJobDataMap;
         string packageName = (string)data[PACKAGE_NAME];
         string domain = (string)data[DOMAIN];
         int batchIndex = (int)data[BATCH_INDEX];
         Log.Info($"Running package {packageName}{(batchIndex == WHOLE_PACKAGE ? "" : $", batch {batchIndex}")} | Domain: {domain}");
         ImportPackage? package = ImportPackage.GetPackage(packageName, domain).GetAwaiter().GetResult();
         if (package == null)
         {
            Log.Warn($"Package {packageName} not found | Domain: {domain}");
         }
         else if (batchIndex == WHOLE_PACKAGE)
         {
            package.Post().GetAwaiter().GetResult();
         }
         else
         {
            package.PostBatch(batchIndex).GetAwaiter().GetResult();
         }
      }
   }
}
