namespace Quartz.Analyzers;

/// <summary>
/// A call that gives Quartz a handler as a delegate, with the place it is to be intercepted at.
/// </summary>
/// <remarks>
/// <para>
/// The member that was called picks the configurator the interceptor takes and the call it forwards to.
/// The delegate type, parameters and completion describe how the handler is invoked.
/// </para>
/// </remarks>
internal sealed record DelegateJobCall(
    DelegateJobMember Member,
    string DelegateType,
    EquatableArray<HandlerParameter> Parameters,
    HandlerCompletion Completion,
    InterceptedCall Location);

/// <summary>
/// A parameter of the handler, by where its argument comes from and the type it is read as.
/// </summary>
internal sealed record HandlerParameter(ArgumentSource Source, string TypeName);
