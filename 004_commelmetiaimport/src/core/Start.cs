/*
 * Entry point. It hooks an unhandled-exception logger and installs a fresh NLog configuration:
 * console output plus either a rolling file (Windows) or an AWS CloudWatch target (other
 * platforms). It then builds a generic host whose only hosted service is ImportBackgroundService.
 * Service mode applies only when no debugger is attached and no arguments are given; it uses
 * Production, adds the Windows service lifetime on Windows, and keeps the built host in
 * ImportHost. Otherwise the host runs as a console app, using Development on Windows and
 * Production elsewhere.
 */
using com.melmetia.import.config;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using NLog.Targets;

namespace com.melmetia.import.core;


    internal class Start
    {
        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        static async Task Main(string[] args)
        {
            // Registered first, so failures during logging setup or host building are still
            // reported.
            AppDomain.CurrentDomain.UnhandledException += (sender, ex) => UnhandledExceptionHandler(sender!, ex);
            // Must precede the first Log call below. On Windows it also reads the logfile setting
            // from ConfigFile.Instance.
            ConfigureLogging();
            // For example, a launch with no arguments and no debugger gives true; any command-line
            // argument or an attached debugger gives console mode.
            bool asService = !System.Diagnostics.Debugger.IsAttached && args.Length == 0;
            Log.Info(ConfigFile.Windows ? $"Running as a Windows service: {asService}" : "Running in container mode");
            var builder = CreateHostBuilder(args);
            if(asService){
                builder.UseEnvironment(Microsoft.Extensions.Hosting.Environments.Production);
                if(ConfigFile.Windows) builder.UseWindowsService();
                // ImportHost is assigned only on this path, so in console mode the
                // unhandled-exception handler has no host to stop.
                ImportHost = builder.Build();
                await ImportHost.RunAsync();
            }else{
                builder.UseEnvironment(ConfigFile.Windows ? Microsoft.Extensions.Hosting.Environments.Development : Microsoft.Extensions.Hosting.Environments.Production);
                await builder.RunConsoleAsync();
            }
        }

        private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs ex){
            // ExceptionObject is rendered with ToString, which for an Exception includes its type,
            // message and stack trace.
            Log?.Error("Unhandled fatal system exception: " + ex.ExceptionObject.ToString());
            // The stop request is not awaited; the handler returns right after starting it.
            ImportHost?.StopAsync();
        }

        private static Microsoft.Extensions.Hosting.IHostBuilder CreateHostBuilder(string[] args) =>
            Microsoft.Extensions.Hosting.Host.CreateDefaultBuilder(args)
                .ConfigureServices((hostContext, services) =>
                {
                    services.AddHostedService<ImportBackgroundService>();
                });


        private static Microsoft.Extensions.Hosting.IHost? ImportHost{get;set;}
        /// <summary>
        /// Replaces any existing NLog configuration entirely. Main calls it before the host is
        /// built, so the per-domain targets that ImportBackgroundService adds later are kept.
        /// </summary>
        public static void ConfigureLogging(){
            //create console target    
            var config = new NLog.Config.LoggingConfiguration();

            // Targets where to log to: File and Console
            var logconsole = new NLog.Targets.ConsoleTarget("logConsole"){
                Layout = "${date}|${level:uppercase=true}|${message} ${exception}|${logger}|${all-event-properties}",
            };
            config.AddTarget(logconsole);
            // The console receives every level from every logger on both platforms.
            config.AddRuleForAllLevels(logconsole,"*");

            if(ConfigFile.Windows){
                //create file target
                var logFile = ConfigFile.Instance.GetString("logfile");
                // The directory, base name and extension are split so the archive pattern can be
                // built. For example, a logfile of C:\logs\import.log archives as
                // C:\logs\import_{###}.log, where ### becomes a sequence number.
                var logDirectory = Path.GetDirectoryName(logFile);
                var logFileName = Path.GetFileNameWithoutExtension(logFile);
                var logFileExtension = Path.GetExtension(logFile);

                // Each start moves the previous log into an archive; at most 14 archives are kept,
                // and the file is reopened for each write.
                var logfile = new NLog.Targets.FileTarget("logfile"){
                    FileName = logFile,
                    Layout ="${date}|${level:uppercase=true}|${message} ${exception}|${logger}|${all-event-properties}",
                    ArchiveOldFileOnStartup = true,
                    ArchiveFileName = Path.Combine(logDirectory!, $"{logFileName}_{{###}}{logFileExtension}"),
                    MaxArchiveFiles = 14,
                    KeepFileOpen = false
                };
                config.AddTarget(logfile);
                config.AddRuleForAllLevels(logfile,"*");
            }else{
                var cloudWatch = new NLog.AWS.Logger.AWSTarget{
                    Name = "cloudwatch",
                    LogGroup = "/ecs/cbd-import",
                    Region = "us-east-1",
                    Layout = "${date}|${level:uppercase=true}|${message} ${exception}|${logger}|${all-event-properties}",
                };
                config.AddTarget(cloudWatch);
                // Unlike the console and file targets, the cloud target receives only Info and
                // above.
                config.AddRule(NLog.LogLevel.Info, NLog.LogLevel.Fatal, cloudWatch, "*");
            }
            
            // Apply config
            NLog.LogManager.Configuration = config;
        }

    }
