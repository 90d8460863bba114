using Quartz.Dashboard;
using Quartz.Impl;
using SchedulerDemo.Jobs;

// Host of the dashboard: the program's own scheduler runs 005's HelloSchedule, and the dashboard
// shows it under /quartz. Listens where --urls says.
var builder = WebApplication.CreateBuilder(args);
// Serves the dashboard's files from the build output in every environment, not only in Development.
builder.WebHost.UseStaticWebAssets();
builder.Services.AddQuartzDashboard();

var app = builder.Build();

new HelloSchedule().Run();
// The scheduler's thread keeps the process alive until the scheduler is shut down.
app.Lifetime.ApplicationStopping.Register(() =>
{
    foreach (var scheduler in SchedulerRepository.Instance.LookupAll())
    {
        scheduler.Shutdown();
    }
});

app.MapQuartzDashboard();
app.Run();
