using System;
using Quartz;
using System.IO;

namespace Exaple_quartz
{
    /// <summary>
    ///     <para>Represents HelloJob job.</para>
    /// </summary>
    public class HelloJob : IJob
    {
        /// <summary>
        ///     <para>Executes writing a message to log file.</para>
        /// </summary>
        /// <param name="context">Provides the runtime context in which a job executes.</param>
        public void Execute(IJobExecutionContext context)
        {
            // Every run opens and closes the file on its own, so no handle is held between the
            // two-second runs.
            string path = @"C:\Log.txt";
            // Passing true appends to the file and creates it when absent; with false each run
            // would wipe the earlier lines.
            using (StreamWriter writer = new StreamWriter(path, true))
            {
                writer.WriteLine("Message from HelloJob " + DateTime.Now.ToString());
            }
        }
    }
}
