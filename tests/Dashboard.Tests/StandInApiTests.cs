using System.Reflection;
using System.Runtime.ExceptionServices;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Quartz.Dashboard.Components.Pages;
using Quartz.Dashboard.Services;

namespace Dashboard.Tests;

/// <summary>
/// The pages against the client of a host that answers some calls late, or cannot answer them, as a
/// host may register in place of the in-process one, which answers every call at once.
/// </summary>
public class StandInApiTests : DashboardTest
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    private readonly StandInApi api;

    public StandInApiTests()
    {
        var client = DispatchProxy.Create<IQuartzApiClient, StandInApi>();
        api = (StandInApi) client;
        Services.AddSingleton(services =>
        {
            api.Inner = new InProcessQuartzApiClient(services);
            return client;
        });
    }

    [Fact]
    public void Details_editor_shows_its_form_while_the_calendar_names_are_on_their_way()
    {
        api.Answers["GetCalendarNames"] = _ => new ValueTask<List<string>>(new TaskCompletionSource<List<string>>().Task);
        AddJob(NewScheduler("late-editor"), "g", "job");
        var page = Render<TriggerDetail>(p => p.Add(x => x.Group, "g").Add(x => x.Name, "job-trigger"));

        page.Find(".qz-trigger-edit").Click();
        Assert.Equal("", page.Find("#trigger-edit-description").GetAttribute("value"));
    }
}

/// <summary>
/// Answers the calls named in <see cref="Answers"/> itself and passes every other one to the
/// in-process client.
/// </summary>
public class StandInApi : DispatchProxy
{
    public IQuartzApiClient Inner { get; set; } = null!;

    public Dictionary<string, Func<object?[], object?>> Answers { get; } = [];

    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        if (Answers.TryGetValue(method!.Name, out var answer))
        {
            return answer(args!);
        }
        try
        {
            return method.Invoke(Inner, args);
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Throw(e.InnerException!);
            throw;
        }
    }
}
