using SchedulerDemo.Jobs;

namespace SchedulerDemo
{
    /// <summary>
    ///     <para>Starts the demo; the scheduler's thread keeps the process running until it is stopped.</para>
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            new HelloSchedule().Run();
        }
    }
}
