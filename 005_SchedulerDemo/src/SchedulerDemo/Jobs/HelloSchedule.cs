using Quartz;
using Quartz.Impl;
using SchedulerDemo.Interfaces;
using Exaple_quartz;

namespace SchedulerDemo.Jobs
{
    /// <summary>
    ///     <para> Represents HelloSchedule schedule</para>
    /// </summary>
    public class HelloSchedule : ISchedule
    {
        /// <summary>
        ///     <para>Runs the message writing from <see cref="HelloJob" /> Job.</para>
        /// </summary>
        /// <remarks>This schedule will run the HelloJob for every two seconds.</remarks>
        public void Run()
        {
            // The first run comes two seconds from now, and later runs follow every two seconds
            // after that.
            var startTime = DateBuilder.FutureDate(2, IntervalUnit.Second);

            // Calling Run a second time reuses "job1" and "trigger1", and the scheduler rejects a
            // job key it already holds.
            var job = JobBuilder.Create<HelloJob>().WithIdentity("job1").Build();

            // Trigger the job to run every two seconds
            var trigger = TriggerBuilder
                            .Create()
                            .WithIdentity("trigger1")
                            .StartAt(startTime)
                            .WithSimpleSchedule(x => x.WithIntervalInSeconds(2).RepeatForever())
                            .Build();

            var schedulerFactory = new StdSchedulerFactory();

            // Scheduling can be done before Start, but nothing fires until Start is called.
            var scheduler = schedulerFactory.GetScheduler();

            // Tell quartz to schedule the job using the trigger
            scheduler.ScheduleJob(job, trigger);

            scheduler.Start();
        }
    }
}
