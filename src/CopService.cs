using System;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Timers;
using System.Security.AccessControl;
using System.Security.Principal;
using NLog;
using System.Diagnostics;

namespace iKeeperService
{
    public partial class CopService : MyServiceBase
    {
        private DBManager db = new DBManager();
        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();

        ConfigInfo config;
        
        private const string TIME_SVR_LIST = "time.bora.net,time.nuri.net,time.kriss.re.kr,time.windows.com";
        private static NtpInfo NTP;
        private static DateTime now = DateTime.Now;

        private int limit_type = 1;
        private int use_status = 1;
        private int quota = 0;
        private int use_quota = 0;
        private bool paused = false;

        public CopService()
        {
            this.ServiceName = "CopService";
        }

        protected override void OnStart(string[] args)
        {
            base.OnStart(args);

            // Failures here are only logged, so the service still starts. Execute reloads the
            // config and quota on every tick.
            try {
                
                NTP = Util.getTimeNTP(TIME_SVR_LIST, -9);
                logger.Info("[svr]Get NTP Time Result=[" + NTP.isSuccess + "]");

                if (NTP.isSuccess)
                {
                    // If NTP fails, now keeps the local time taken when the class was first
                    // loaded.
                    now = NTP.date;
                    logger.Debug("[svr]NTPServer=[" + NTP.server + "], Date=[" + now.ToLocalTime() + "]");
                }

                config = db.selectConfig();

                limit_type = config.limit_type;
                quota = db.selectQuota();

                if (db.isQuota(now.ToShortDateString())) {
                    use_quota = db.selectUseQuota(now.ToShortDateString());
                }

                logger.Info("[svr]OnStart! Used/Limit Quota=[" + use_quota + "/" + quota + "]");

            }
            catch (Exception ex)
            {
                logger.Error("[svr]CopService Start Error!", ex);
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
        }        

        protected override void Execute()
        {
            try
            {
                // A paused tick returns before any counting, so paused time is never charged.
                paused = db.isPaused();
                if (paused) {
                    logger.Debug("Continue! Paused=[" + paused + "]");
                    return;
                }

                NTP = Util.getTimeNTP(TIME_SVR_LIST, -9);
                if(NTP.isSuccess) now = NTP.date;
                else now = DateTime.Now;

                config = db.selectConfig();
                limit_type = config.limit_type;

                if (limit_type == 1) {
                    // Each tick adds one to the stored count for today. The count is read back
                    // after the write, so the limit check uses the stored value. A quota of 0
                    // shuts down on the first tick.
                    use_quota = db.selectUseQuota(now.ToShortDateString());
                    quota = db.selectQuota();

                    // Rows are keyed by the culture's short date string, so a new date starts a
                    // new row with count 1.
                    if (db.isQuota(now.ToShortDateString())) {
                        db.updateUseQuota(now.ToShortDateString(), now.ToLocalTime().ToString(), use_quota + 1);
                    }
                    else {
                        db.insertUseQuota(now.ToShortDateString(), now.ToLocalTime().ToString(), 1);
                    }

                    use_quota = db.selectUseQuota(now.ToShortDateString());
                    logger.Debug("[svr]TimeMode=["+ (NTP.isSuccess?"NTP":"LOCAL") + "], Date=[" + now.ToShortDateString() + "], Used/Limit Quota=[" + use_quota + "/" + quota + "]" + "Min");

                } else {

                    // The day name is cut to three upper-case letters, so Monday gives "MON". The
                    // same form must be stored in the day rules.
                    String day = now.ToLocalTime().DayOfWeek.ToString().Substring(0, 3).ToUpper();
                
                    use_status = db.cntDayConfig(day, now.ToLocalTime().Hour);
                
                    // A count of 0 means the current day and hour match no allowed rule. The
                    // counter is raised to 9999 only once, so later ticks keep counting up from
                    // there; an allowed hour resets it, so the delay starts again.
                    if (use_status == 0 && use_quota < 9999) {
                        use_quota = 9999;
                    }
                    else if (use_status != 0) {
                        use_quota = 0;
                    }

                    logger.Debug("[svr]TimeMode=[" + (NTP.isSuccess ? "NTP" : "LOCAL") + "], Day of Week=[" + day + "], Hour=[" + now.ToLocalTime().Hour + "], Count=[" + use_status + "], UseQuota=[" + use_quota + "]");
                }

                // In hours mode the counter starts at 9999 on the first disallowed tick and rises
                // by one each further disallowed tick, so the machine goes down on tick
                // shutdown_delay + 1. For example, with a delay of 5 the check sees 9999, 10000,
                // up to 10004, and shuts down on the sixth tick. A delay of 0 shuts down on the
                // first tick. A delay lowered mid-count shuts down at the next tick.
                if ((limit_type == 1 && use_quota >= quota) ||
                (limit_type == 2 && use_quota >= 9999 + config.shutdown_delay))
                {
                    logger.Info("[svr]System Shutdown!");
                    Util.shutdownWin32Invoke(config.shutdown_mode);
                }
                else {
                    if (limit_type == 2 && use_status == 0) use_quota++;
                }
            }
            catch (Exception ex) {
                logger.Error("[svr]Execute Error!", ex);
            }        
        }
    }
}
