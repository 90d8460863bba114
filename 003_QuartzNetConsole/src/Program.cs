using System;
using Quartz.Impl;

namespace Quartz.Net.Console
{
    class Program
    {
        /// <summary>
        /// Kept in a static field so the scheduler stays reachable after Main returns.
        /// </summary>
        static IScheduler scheduler;


        static void Main(string[] args)
        {
            // StdSchedulerFactory reads its settings from the default Quartz configuration.
            ISchedulerFactory schedFact = new StdSchedulerFactory();

            // Setar o Scheduler
            scheduler = schedFact.GetScheduler();

            // Executar o que foi programado
            scheduler.Start();

        }
    }



}
