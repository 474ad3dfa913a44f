/*
 * Hands a single tablestarter instance to the service controller through ServiceBase.Run; an
 * exception escaping it is written as a warning to the event log, and Main then returns.
 */
using System;
using System.ServiceProcess;

namespace tablestarter
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            try
            {
                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[]
                {
                new tablestarter()
                };
                ServiceBase.Run(ServicesToRun);
            }
            catch (Exception e)
            {
                Logs.Add(e,false);
            }
        
        }
    }
}
