namespace SchedulerDemo.Interfaces
{
    /// <summary>
    ///     <para>Interface to describe schedule structure</para>
    /// </summary>
    public interface ISchedule
    {
        /// <summary>
        ///     <para>Represents the method to run schedule</para>
        /// </summary>
        void Run();
    }
}
