using System.ServiceProcess;
using System.Timers;

namespace iKeeperService
{
    /// <summary>
    /// Calls Execute once a minute between OnStart and OnStop, since the quota is counted in
    /// minutes.
    /// </summary>
    public abstract class MyServiceBase : ServiceBase
    {
        private Timer timer = new Timer(60 * 1000);

        protected MyServiceBase()
        {
            timer.Elapsed += (sender, e) => Execute();
        }

        protected override void OnStart(string[] args)
        {
            timer.Start();
        }

        protected override void OnStop()
        {
            timer.Stop();
        }

        protected abstract void Execute();
    }
}
