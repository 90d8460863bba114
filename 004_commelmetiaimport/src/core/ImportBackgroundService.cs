/*
 * Runs as the host's background service. At start it logs the version and settings directory. On
 * Windows it first asks UpdateChecker whether an installer was launched, and if so it only waits
 * for cancellation. Otherwise it starts the shared Scheduler, loads the domain list from
 * configuration into the static AbstractPackage.Domains, adds an NLog file target for each domain
 * that has a log file, and starts the domains one at a time in list order. Whether startup
 * succeeds or fails, the method then waits until the stopping token fires, and StopAsync clears
 * the scheduler before the base stop runs.
 */
using com.melmetia.import.config;
using com.melmetia.import.data;
using com.melmetia.import.@extension;
using com.melmetia.import.schedule;

namespace com.melmetia.import.core;

    //Microsoft IHostedService implementation
    internal class ImportBackgroundService : Microsoft.Extensions.Hosting.BackgroundService{
        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The returned task stays pending until stoppingToken is cancelled, because
        /// SchedulePackages ends in an unbounded delay.
        /// </summary>
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            await SchedulePackages(stoppingToken);
        }
        private static async Task SchedulePackages(CancellationToken stoppingToken){
            // If cancellation is already requested, nothing is started and the task completes at
            // once.
            if(!stoppingToken.IsCancellationRequested)
            {
                try{
                    var config = ConfigFile.Instance;
                    Log.Info($"App version: {Version}");
                    Log.Info($"Default directory: {ConfigFile.ConfigSettingsDirectory}");
                    // The && short-circuits, so the update endpoint is contacted only on Windows.
                    // A true result means an installer was launched, so domain startup is skipped
                    // and the service just idles.
                    if(ConfigFile.Windows && await UpdateChecker.CheckAndInitiateUpdateAsync()){
                        // A delay of -1 never elapses on its own; only cancellation ends it, and
                        // the resulting TaskCanceledException is caught below.
                        await Task.Delay(-1, stoppingToken);
                        return;
                    }
                    else{
                        // The scheduler is started before the domain list is read, so it runs even
                        // when no domains load.
                        await Scheduler.Instance.Start();
                        Log.Info("Loading domains...");
                        List<Domain>? domains = config.GetObject<List<Domain>>("domains");
                        AbstractPackage.Domains = domains!;
                        if(AbstractPackage.Domains.IsEmpty()){
                            Log.Error("No domains found in configuration. Check appsettings.json for errors.");
                        }else{
                            Log.Info($"Loaded {domains!.Count} domains");

                            // Per-domain log targets are added before any domain starts, so
                            // messages logged during domain startup can already reach those files.
                            ConfigureDomainLogs(domains);

                            // Domains start sequentially. An exception from one domain's Start
                            // jumps to the catch, so the domains after it in the list are not
                            // started.
                            foreach(Domain domain in domains!){
                                Log.Info($"Starting domain {domain.Name}");
                                await domain.Start();
                            }
                            
                        }
                    }
                }catch(TaskCanceledException){
                }catch(Exception ex){
                    // The failure is only logged. Execution still falls through to the unbounded
                    // wait, so the host stays up.
                    Log.Error(ex, "Failed during domain startup");
                }
                await Task.Delay(-1, stoppingToken);
            }
        }
        /// <summary>
        /// Adds to the live NLog configuration instead of replacing it, so the console and global
        /// targets set up in Start stay in place.
        /// </summary>
        private static void ConfigureDomainLogs(IEnumerable<Domain> domains) {
            var logConfiguration = NLog.LogManager.Configuration;

            foreach (var domain in domains) {
                // Domains without a usable LogFile get no extra target and log only through the
                // global targets.
                if (domain.LogFile.ValidString()) {
                    // The target is named after the domain. It archives weekly on Monday with a
                    // five-digit numbered suffix, keeps at most 10 archives, and reopens the file
                    // for each write.
                    var fileTarget = new NLog.Targets.FileTarget(domain.Name) {
                        FileName = domain.LogFile,
                        Layout = "${date}|${level:uppercase=true}|${message} ${exception}|${logger}",
                        ArchiveEvery = NLog.Targets.FileArchivePeriod.Monday,
                        ArchiveSuffixFormat = ".{#####}",
                        KeepFileOpen = false,
                        MaxArchiveFiles = 10,
                    };

                    logConfiguration.AddTarget(fileTarget);

                    // The rule covers every logger from Info to Fatal, but its default filter
                    // action is Ignore, so only events accepted by the filter below reach the
                    // file.
                    var rule = new NLog.Config.LoggingRule("*", NLog.LogLevel.Info, NLog.LogLevel.Fatal, fileTarget) {
                        FilterDefaultAction = NLog.Filters.FilterResult.Ignore,
                    };
                    // The doubled braces escape C# interpolation, so NLog receives ${message}. The
                    // match is on message text: a domain named "east" gets every message
                    // containing "east", whichever code logged it.
                    rule.Filters.Add(new NLog.Filters.ConditionBasedFilter {
                        Condition = $"contains( '${{message}}', '{domain.Name}' )",
                        Action = NLog.Filters.FilterResult.Log,
                    });

                    logConfiguration.LoggingRules.Add(rule);
                }
            }

            // Assigning the configuration back makes NLog apply the added targets and rules.
            NLog.LogManager.Configuration = logConfiguration;
        }

        private static string Version => System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToNullableString();

        /// <summary>
        /// Triggered when the application host is stopping.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public override async Task StopAsync(CancellationToken cancellationToken)
        {
            // Failures while clearing the scheduler are swallowed, so base.StopAsync always runs
            // and the host can finish stopping.
            try{
                Scheduler scheduler = Scheduler.Instance;
                await scheduler.Clear();
                Log.Info("Shutting down the ControlBoard import service...");
            }catch{
            }
            await base.StopAsync(cancellationToken);
        }

    }
