using System.ServiceProcess;

namespace iKeeperService
{
    static class Program
    {
        static void Main()
        {
            // Blocks until the service control manager stops the service.
            ServiceBase.Run(new CopService());
        }
    }
}
