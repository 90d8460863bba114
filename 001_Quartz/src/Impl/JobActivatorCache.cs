using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;

using Microsoft.Extensions.DependencyInjection;

namespace Quartz.Impl;

/// <summary>
/// Caches the construction work of a job per job type, so a container-backed factory does not
/// rediscover the job's constructor on every fire.
/// </summary>
/// <remarks>
/// First use per type builds an <see cref="ObjectFactory"/> for the job type; every later
/// construction reuses it, resolving the constructor's parameters from the given service provider.
/// </remarks>
internal sealed class JobActivatorCache
{
    private readonly ConcurrentDictionary<Type, ObjectFactory> activatorCache = new();

    public IJob CreateInstance(
        IServiceProvider serviceProvider,
        [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicConstructors)] Type jobType)
    {
        ArgumentNullException.ThrowIfNull(serviceProvider);
        ArgumentNullException.ThrowIfNull(jobType);

        JobType.EnsureIsJob(jobType);

        if (activatorCache.TryGetValue(jobType, out var activator))
        {
            // The null argument array means every constructor parameter is resolved from the
            // service provider, matching the empty argument-type list the factory was built with.
            return (IJob) activator(serviceProvider, null);
        }

        // Racing callers may each build a factory, but GetOrAdd stores only one and returns that
        // one to all of them.
        activator = activatorCache.GetOrAdd(jobType, ActivatorUtilities.CreateFactory(jobType, Type.EmptyTypes));

        return (IJob) activator(serviceProvider, null);
    }
}
