/*
 * Holds one domain's name, API credentials, working directory and log file, and starts its work.
 * Start runs the subscription packages first, then registers the import packages with the
 * scheduler. A failure to subscribe to import events is logged as a warning and does not stop
 * package scheduling. Errors from loading or starting packages propagate to the caller.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using com.melmetia.import.extension;
using com.melmetia.import.schedule;
using com.melmetia.import.subscription;
using NLog;

namespace com.melmetia.import.data {

    class Domain {

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private string _logFile;

        public static Domain MakeDomain(string name, string apiClient, string apiSecret, string localDirectory, string logFile) {
            return new Domain {
                Name = name,
                ApiClient = apiClient,
                ApiSecret = apiSecret,
                LocalDirectory = localDirectory,
                LogFile = logFile
            };
        }

        public string Name { get; set; }

        // Never expose API client or secret keys externally
        public string ApiClient { get; set; }

        /// <summary>
        /// Derived from Name on each access rather than stored.
        /// </summary>
        internal string Bucket => Name.BucketFromDomain();

        public string ApiSecret { get; set; }

        public string LocalDirectory { get; set; }

        public override string ToString() {
            return Name;
        }

        public string LogFile {
            // Falls back to import.log inside LocalDirectory, or to a bare import.log relative to
            // the current directory when LocalDirectory is null.
            get => _logFile.ValidString() ? _logFile : Path.Combine(LocalDirectory ?? "", "import.log");
            set => _logFile = value;
        }

        internal async Task Start() {
            await StartSubscriptions();
            await StartPackages();
        }

        private async Task StartPackages() {
            var packages = await ImportPackage.GetPackages(Name);
            var scheduler = Scheduler.Instance;
            foreach (ImportPackage package in packages) {
                // Per-batch scheduling takes over as soon as any batch has its own schedule. Each
                // batch is then scheduled by its list index, using its own cron or else the
                // package's, and batches with neither are skipped. Otherwise the whole package
                // runs on the package cron, and a package with no cron anywhere is not scheduled.
                bool hasBatchCronSchedule = package.BatchTypes.Any(bt => bt.CronSchedule.ValidString());
                if (hasBatchCronSchedule) {
                    for (int i = 0; i < package.BatchTypes.Count; i++) {
                        BatchType batchType = package.BatchTypes[i];
                        string cronSchedule = batchType.CronSchedule.ValidString() ? batchType.CronSchedule : package.CronSchedule;
                        if (cronSchedule.ValidString()) {
                            Log.Info($"Batch {package.Name}/{batchType.ImportType}-{(batchType.Overwrite ? "Edit" : "Add")} now scheduled on cron schedule {cronSchedule} | Domain: {Name}");
                            // The batch is identified by its position in the list, not by its
                            // name.
                            await scheduler.ScheduleBatchJob(package.Name, i, cronSchedule, Name);
                        }
                    }
                } else if (package.CronSchedule.ValidString()) {
                    Log.Info($"Package {package.Name} now scheduled on cron schedule {package.CronSchedule} | Domain: {Name}");
                    await scheduler.SchedulePackageJob(package.Name, package.CronSchedule, Name);
                }
            }
        }

        private async Task StartSubscriptions() {
            var packages = await SubscriptionPackage.GetPackages(Name, "subscription.json");
            Log.Info($"Total subscriptions packages: {packages.Count} | Domain: {Name}");
            foreach (SubscriptionPackage package in packages) {
                Log.Info($"Starting package {package.Name} | Domain: {Name}");
                await package.Start(Name);
            }
            try {
                // Runs after every subscription package has started.
                await SubscriptionPackage.SubscribeToImportEvents(this);
            } catch (System.Exception ex) {
                Log.Warn(ex, $"Could not subscribe to import events | Domain: {Name}");
            }
        }

    }

}
