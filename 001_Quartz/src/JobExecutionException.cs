namespace Quartz;

/// <summary>
/// What a job's run ended with when the job threw.
/// </summary>
public class JobExecutionException : SchedulerException
{
    public JobExecutionException(Exception cause) : base(cause.Message, cause)
    {
    }
}
