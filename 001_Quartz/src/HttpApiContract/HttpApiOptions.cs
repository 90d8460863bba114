using System.Diagnostics.CodeAnalysis;

namespace Quartz.HttpApiContract;

/// <summary>Server-side policy for the Quartz Http API and its operator-facing web UI.</summary>
public record HttpApiServerOptions
{
    /// <summary>When false, the server answers every Http API and UI endpoint with 404.</summary>
    [SuppressMessage("Minor Code Smell", "S6967:Model types should validate all of their properties", Justification = "Initializer equals the binding default; description carries the contract")]
    public bool WebUI { get; init; } = false;

    /// <summary>Path floor for <c>HttpApi:WebUI</c>; <see langword="null"/> keeps the built-in anchors.
    /// Non-null fails validation unless the operator lists at least one anchor.</summary>
    public string[]? WebUIPath { get; init; }

    /// <summary>When false, the server answers every events endpoint with 404.</summary>
    [SuppressMessage("Minor Code Smell", "S6967:Model types should validate all of their properties", Justification = "true feeds EventsOff404Middleware.RejectWhenDisabled as OnDisabled — the known exception; binding default stricter via HttpApi:Events:Enabled")]
    public bool Events { get; init; } = true;

    /// <summary>Per-subscriber SSE queue floor; <see langword="null"/> keeps the 4096 default.
    /// Non-null requires <c>Events=true</c> and at least 16, else Http API services startup fails.</summary>
    public int? EventsBufferPerIdentity { get; init; }

    /// <summary>
    /// Lower bound, in bytes, for SignalRMaximumReceiveMessageSize: 1024 bytes is 1 KiB. A
    /// configured 512 is below it, while 1024 and anything larger are at or above it. A null
    /// property keeps the ASP.NET Core default and is not compared with this floor.
    /// </summary>
    public const int SignalRMaximumReceiveMessageSizeFloor = 1024;

    /// <summary>Caps one inbound SignalR message; <see langword="null"/> keeps the ASP.NET Core default.
    /// Non-null must be at least 1 KiB, configured as a positive byte string, else Http API services
    /// startup fails.</summary>
    public long? SignalRMaximumReceiveMessageSize { get; init; }

    /// <summary>Path service sub-options.</summary>
    public HttpApiServerPathOptions Path { get; init; } = new();
}

/// <summary>Path namespace of the Quartz Http API: service sub-options below it.</summary>
public record HttpApiServerPathOptions
{
    /// <summary>Path service — <c>Http API:Path:Endpoints</c>.</summary>
    public HttpApiServerPathPart Endpoints { get; init; } = new();

    /// <summary>Events service — <c>Http API:Path:Events</c>.</summary>
    public HttpApiServerPathPart Events { get; init; } = new();

    /// <summary>Self-documentation service — <c>Http API:Path:SelfDocumentation</c>.</summary>
    public HttpApiServerPathPart SelfDocumentation { get; init; } = new();
}

/// <summary>Server-side tweaks for the self-documentation documents and their Scalar Http API
/// reference: per-document enablement, the <c>CacheRenderMaxConcurrency</c> bound, and the
/// <c>ScalarClientTls</c> setting.</summary>
public record HttpApiServerEndpointsDocumentationOptions
{
    /// <summary>
    /// Held as text because CacheRenderMaxConcurrency is a string that must parse as a positive
    /// integer. The default stays in that same form, so it has to remain a positive integer string.
    /// </summary>
    public const string DefaultCacheRenderMaxConcurrency = "4";

    /// <summary>Enables the OpenAPI document endpoint.</summary>
    public bool OpenApiEnabled { get; init; } = true;

    /// <summary>Enables the per-document OpenAPI endpoint.</summary>
    public bool OpenApiPerDocumentEnabled { get; init; } = true;

    /// <summary>Enables the capabilities document endpoint.</summary>
    public bool CapabilitiesEnabled { get; init; } = true;

    /// <summary>
    /// Enables the Scalar Http API reference page. A separate Scalar switch exists under
    /// Path:SelfDocumentation. Both default to true, and this record does not link the two.
    /// </summary>
    public bool ScalarEnabled { get; init; } = true;

    /// <summary>Path floor for <c>/capabilities</c>; must stay clear of the wire
    /// <c>ContractDirectoryPath</c> <c>/api/quartz</c>. <see langword="null"/> keeps the built-ins.</summary>
    public string[]? CapabilitiesPath { get; init; }

    /// <summary>Path floor for <c>/openapi.v1.json</c>. <see langword="null"/> keeps the built-ins.
    /// Non-null must list an anchor.</summary>
    public string[]? OpenApiPath { get; init; }

    /// <summary>Path floor for <c>/openapi/{name}.v1.json</c>. <see langword="null"/> keeps the built-ins.
    /// Non-null fails validation unless the operator lists at least one anchor.</summary>
    public string[]? OpenApiPerDocumentPath { get; init; }

    /// <summary>Path floor for the Scalar Http API reference. <see langword="null"/> keeps the built-ins.
    /// Non-null must list an anchor.</summary>
    public string[]? ScalarPath { get; init; }

    /// <summary>Upper bound on Scalar cache renders running at once. <see langword="null"/> keeps
    /// <see cref="DefaultCacheRenderMaxConcurrency"/>; a non-null value that is not a valid positive
    /// integer fails host startup.</summary>
    public string? CacheRenderMaxConcurrency { get; init; }

    /// <summary>TLS setting for Scalar's "Try It". <see langword="null"/>/<see langword="true"/> keeps the
    /// secure configuration.</summary>
    public bool? ScalarClientTls { get; init; }

    /// <summary>Path service sub-options.</summary>
    public HttpApiServerEndpointsDocumentationPathOptions Path { get; init; } = new();
}

/// <summary>Path namespace of the self-documentation services: anchor floors and <see cref="SelfDocumentation"/>.</summary>
public record HttpApiServerEndpointsDocumentationPathOptions
{
    /// <summary>Path floor for <c>/capabilities</c> — <c>Path:Capabilities</c>; must stay clear of the
    /// wire <c>ContractDirectoryPath</c> <c>/api/quartz</c>. <see langword="null"/> keeps the built-ins.</summary>
    public string[]? Capabilities { get; init; }

    /// <summary>Path floor for <c>/self-documentation/openapi</c>. <see langword="null"/> keeps the built-ins.</summary>
    public string[]? OpenApi { get; init; }

    /// <summary>Path floor for <c>/self-documentation/openapi/{name}</c>. <see langword="null"/> keeps the built-ins.</summary>
    public string[]? OpenApiPerDocument { get; init; }

    /// <summary>Path floor for the Scalar Http API reference. <see langword="null"/> keeps the built-ins.</summary>
    public string[]? Scalar { get; init; }

    /// <summary>Per-document enablement of the self-documentation endpoints — Path:SelfDocumentation:&lt;Kind&gt;.</summary>
    public HttpApiServerSelfDocumentationEnableOptions SelfDocumentation { get; init; } = new();
}

/// <summary>Per-document <see langword="bool"/> enablement under
/// Http API:Path:SelfDocumentation:&lt;Kind&gt;.</summary>
public record HttpApiServerSelfDocumentationEnableOptions
{
    /// <summary>Enablement of the OpenApi server endpoint — Path:SelfDocumentation:OpenApi.</summary>
    public bool OpenApi { get; init; } = true;

    /// <summary>Enablement of the OpenApi-per-document server endpoint — Path:SelfDocumentation:OpenApiPerDocument.</summary>
    public bool OpenApiPerDocument { get; init; } = true;

    /// <summary>Enablement of the Capabilities server endpoint — Path:SelfDocumentation:Capabilities.</summary>
    public bool Capabilities { get; init; } = true;

    /// <summary>Enablement of the ScalarHttpApiReference server endpoint — Path:SelfDocumentation:Scalar.</summary>
    public bool Scalar { get; init; } = true;
}

/// <summary>Client-side settings for the Http API substrate, separate from server endpoint path floors.</summary>
public record HttpApiClientOptions
{
    /// <summary>Per-request timeout; <see langword="null"/> keeps the
    /// <see cref="System.Threading.Timeout.InfiniteTimeSpan"/> default.</summary>
    public TimeSpan? Timeout { get; init; }

    /// <summary>Local identity persisted across ordinary restarts; <see langword="null"/> keeps an
    /// in-memory random identity. A stable value cannot distinguish two live processes.</summary>
    public Guid? Id { get; init; }

    /// <summary>Stable display name attached to each registration; <see langword="null"/> uses the
    /// application name, then process and machine name.</summary>
    public string? Name { get; init; }

    /// <summary>
    /// Default and per-operation transport choice and its settings. <see langword="null"/> keeps
    /// remote-only selection.
    /// </summary>
    [SuppressMessage("Minor Code Smell", "S6967:Model types should validate all of their properties", Justification = "TransportStrategy is validated by ConstraintValidation.ValidateTransportDependency, and tested in tests/Quartz.Dashboard.Tests/RemoteSchedulerServiceTest.cs.")]
    public HttpApiClientTransportStrategy? TransportStrategy { get; init; }
}

/// <summary>
/// One possible transport for a strategy: the kind and its settings.
/// </summary>
public record HttpApiClientTransport
{
    /// <summary>When <see langword="null"/>, the transport is blocked from being selected.</summary>
    public HttpApiClientTransportKind? Kind { get; init; }

    /// <summary>SSE transport settings, see <see cref="HttpApiClientSseTransportOptions"/>.</summary>
    public HttpApiClientSseTransportOptions? SseTransportOptions { get; init; }

    /// <summary>
    /// SignalR transport settings, see <see cref="HttpApiClientSignalRTransportOptions"/>. Setting this
    /// property to a non-null value sets <see cref="Kind"/> to <see cref="HttpApiClientTransportKind.SignalR"/>.
    /// </summary>
    public HttpApiClientSignalRTransportOptions? SignalRTransportOptions
    {
        // Uses the compiler-provided backing field through the field keyword, because the init
        // accessor below needs custom logic.
        get => field;
        // An init accessor may assign other init-only members of this instance, which is what lets
        // it set Kind.
        init
        {
            // Object-initializer assignments run in written order, so whichever of Kind and
            // SignalRTransportOptions is written last decides Kind. Writing Kind = Sse and then
            // SignalRTransportOptions = x ends as SignalR. The reverse order ends as Sse. A
            // with-expression that sets non-null options also switches Kind to SignalR. Assigning
            // null leaves Kind unchanged, so nulling the options through with keeps Kind at
            // SignalR.
            if (value is not null)
                Kind = HttpApiClientTransportKind.SignalR;
            // Stored whether null or not. Kind has already been updated by this point, and the
            // order of the two assignments is not observable from outside.
            field = value;
        }
    }
}

/// <summary>
/// One per operation, each an absent-means-inherit override of <see cref="Default"/>.
/// </summary>
public record HttpApiClientTransportStrategy
{
    /// <summary>
    /// Transport for every operation without its own transport.
    /// </summary>
    [SuppressMessage("Minor Code Smell", "S6967:Model types should validate all of their properties", Justification = "Transport is validated by ConstraintValidation.ValidateTransportScheme.")]
    public HttpApiClientTransport Default { get; init; } = new HttpApiClientTransport
        { Kind = HttpApiClientTransportKind.Sse, SseTransportOptions = new() { StreamConnectionDiagnosticPeriod = TimeSpan.FromSeconds(30) } };

    /// <inheritdoc cref="IRemoteSchedulerService.DeleteJobsByKeysAsync"/>
    public HttpApiClientTransport? DeleteJobsByKeysAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.DeleteJobsByGroupsAsync"/>
    public HttpApiClientTransport? DeleteJobsByGroupsAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.PauseJobsByKeysAsync"/>
    public HttpApiClientTransport? PauseJobsByKeysAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.PauseJobsByGroupsAsync"/>
    public HttpApiClientTransport? PauseJobsByGroupsAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.ResumeJobsByKeysAsync"/>
    public HttpApiClientTransport? ResumeJobsByKeysAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.ResumeJobsByGroupsAsync"/>
    public HttpApiClientTransport? ResumeJobsByGroupsAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.PauseTriggersByKeysAsync"/>
    public HttpApiClientTransport? PauseTriggersByKeysAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.PauseTriggersByGroupsAsync"/>
    public HttpApiClientTransport? PauseTriggersByGroupsAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.ResumeTriggersByKeysAsync"/>
    public HttpApiClientTransport? ResumeTriggersByKeysAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.ResumeTriggersByGroupsAsync"/>
    public HttpApiClientTransport? ResumeTriggersByGroupsAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.ScheduleJobAsync(global::Quartz.IJobDetail,global::Quartz.ITrigger?,bool,bool,System.Threading.CancellationToken)"/>
    public HttpApiClientTransport? ScheduleJobAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.ScheduleJobAsync(global::Quartz.IJobDetail,global::Quartz.ITrigger,bool,bool,System.Threading.CancellationToken)"/>
    public HttpApiClientTransport? ScheduleJobAsyncTransportV06 { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.ScheduleBatchAsync"/>
    public HttpApiClientTransport? ScheduleBatchAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.AddJobAsync"/>
    public HttpApiClientTransport? AddJobAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.AddCalendarAsync"/>
    public HttpApiClientTransport? AddCalendarAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.UpdateTriggerAsync"/>
    public HttpApiClientTransport? UpdateTriggerAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.UnscheduleJobAsync"/>
    public HttpApiClientTransport? UnscheduleJobAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.UnscheduleJobsAsync"/>
    public HttpApiClientTransport? UnscheduleJobsAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.InterruptJobAsync(JobKey,CancellationToken)"/>
    public HttpApiClientTransport? InterruptJobAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.InterruptJobAsync(string,CancellationToken)"/>
    public HttpApiClientTransport? InterruptJobAsyncTransportV044 { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.InterruptJobsAsync(IReadOnlyCollection{JobKey},CancellationToken)"/>
    public HttpApiClientTransport? InterruptJobsAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.TriggerJobAsync(JobKey,JobDataMap?,CancellationToken)"/>
    public HttpApiClientTransport? TriggerJobAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.TriggerJobAsync(IReadOnlyCollection{ValueTuple{JobKey,JobDataMap}},bool,CancellationToken)"/>
    public HttpApiClientTransport? TriggerJobAsyncTransportV086 { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.StartAsync"/>
    public HttpApiClientTransport? StartAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.StandbyAsync"/>
    public HttpApiClientTransport? StandbyAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.ShutdownAsync"/>
    public HttpApiClientTransport? ShutdownAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.ClearAsync"/>
    public HttpApiClientTransport? ClearAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.GetContextAsync"/>
    public HttpApiClientTransport? GetContextAsyncTransportInv2 { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.GetMetaDataAsync"/>
    public HttpApiClientTransport? GetMetaDataAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.GetCalendarNamesAsync"/>
    public HttpApiClientTransport? GetCalendarNamesAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.CheckExistsAsync(JobKey,CancellationToken)"/>
    public HttpApiClientTransport? CheckExistsAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.CheckExistsAsync(TriggerKey,CancellationToken)"/>
    public HttpApiClientTransport? CheckExistsAsyncTransportInv9 { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.GetCalendarAsync"/>
    public HttpApiClientTransport? GetCalendarAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.DeleteCalendarAsync"/>
    public HttpApiClientTransport? DeleteCalendarAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.GetExecutingJobsAsync"/>
    public HttpApiClientTransport? GetExecutingJobsAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.RescheduleJobAsync"/>
    public HttpApiClientTransport? RescheduleJobAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.InterruptJobAsync(JobKey,string,CancellationToken)"/>
    public HttpApiClientTransport? InterruptJobAsyncTransportV093 { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.InterruptJobAsync(string,string,CancellationToken)"/>
    public HttpApiClientTransport? InterruptJobAsyncTransportV098 { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.CheckExistsAsync(ApiSchedulerCapabilitiesContractV11,CancellationToken)"/>
    public HttpApiClientTransport? CheckExistsAsyncTransportInv19 { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.UnscheduleJobAsync(ApiSchedulerCapabilitiesContractV11,CancellationToken)"/>
    public HttpApiClientTransport? UnscheduleJobAsyncTransportInv20 { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.DeleteCalendarAsync(ApiSchedulerCapabilitiesContractV11,CancellationToken)"/>
    public HttpApiClientTransport? DeleteCalendarAsyncTransportInv21 { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.GetCalendarAsync(ApiSchedulerCapabilitiesContractV11,CancellationToken)"/>
    public HttpApiClientTransport? GetCalendarAsyncTransportInv22 { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.RescheduleJobAsync(ApiSchedulerCapabilitiesContractV11,CancellationToken)"/>
    public HttpApiClientTransport? RescheduleJobAsyncTransportInv23 { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.InterruptJobAsync(ApiSchedulerCapabilitiesContractV11,CancellationToken)"/>
    public HttpApiClientTransport? InterruptJobAsyncTransportInv24 { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.GetJobDetailAsync"/>
    public HttpApiClientTransport? GetJobDetailAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.GetTriggerAsync"/>
    public HttpApiClientTransport? GetTriggerAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.GetAffectedGroupsAsync"/>
    public HttpApiClientTransport? GetAffectedGroupsAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.GetTriggerStateAsync"/>
    public HttpApiClientTransport? GetTriggerStateAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.GetTriggersOfJobAsync(JobKey,CancellationToken)"/>
    public HttpApiClientTransport? GetTriggersOfJobAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.GetTriggersOfJobAsync(string,string,CancellationToken)"/>
    public HttpApiClientTransport? GetTriggersOfJobAsyncTransportV044 { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.GetAllTriggersOfJobAsync"/>
    public HttpApiClientTransport? GetAllTriggersOfJobAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.GetAllJobsAsync"/>
    public HttpApiClientTransport? GetAllJobsAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.GetJobGroupNamesAsync"/>
    public HttpApiClientTransport? GetJobGroupNamesAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.GetTriggersAsync"/>
    public HttpApiClientTransport? GetTriggerAsyncTransportV08 { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.GetTriggerGroupNamesAsync"/>
    public HttpApiClientTransport? GetTriggerGroupNamesAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.GetCurrentlyExecutingJobsAsync"/>
    public HttpApiClientTransport? GetCurrentlyExecutingJobsAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.GetJobGroupNamesAsync(CancellationToken)"/>
    public HttpApiClientTransport? GetJobGroupNamesAsyncTransportAz { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.GetJobsAsync(PagedRequest,CancellationToken)"/>
    public HttpApiClientTransport? GetJobsAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.GetTriggerGroupNamesAsync(CancellationToken)"/>
    public HttpApiClientTransport? GetTriggerGroupNamesAsyncTransportBb { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.GetTriggersAsync(PagedRequest,CancellationToken)"/>
    public HttpApiClientTransport? GetTriggersAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.GetCalendarsAsync"/>
    public HttpApiClientTransport? GetCalendarsAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.GetShutdownMessageAsync"/>
    public HttpApiClientTransport? GetShutdownMessageAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.FindJobAsync"/>
    public HttpApiClientTransport? FindJobAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.FindJobsByTriggerGroup(global::Quartz.GroupMatcher{global::Quartz.TriggerKey}, global::System.Threading.CancellationToken)"/>
    public HttpApiClientTransport? FindJobsByTriggerGroupTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.GetCapabilitiesAsync"/>
    public HttpApiClientTransport? GetCapabilitiesAsyncTransport { get; init; }

    /// <inheritdoc cref="IRemoteSchedulerService.ProbeTransportAsync"/>
    public HttpApiClientTransport? ProbeTransportAsyncTransport { get; init; }
}
