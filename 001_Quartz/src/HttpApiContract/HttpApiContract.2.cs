/*
 * Two internal positional records hold a job data map and an optional timestamp.
 */
using System;
using Quartz;

namespace Quartz.HttpApiContract
{
    internal record TriggerJobRequest(JobDataMap JobData);

    /// <summary>
    /// The timestamp is nullable, so the response can carry no fire time.
    /// </summary>
    internal record RescheduleJobResponse(DateTimeOffset? FirstFireTimeUtc);
}
