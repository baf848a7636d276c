/*
 * Entry point that hands a single BookingService to ServiceBase.Run, which runs it under the
 * service control manager.
 */
using System.ServiceProcess;

namespace LanbeLia
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new BookingService() 
			};
            ServiceBase.Run(ServicesToRun);
        }
    }
}
