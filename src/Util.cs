using Microsoft.Win32;
using NLog;
using System;
using System.Diagnostics;
using System.Management;
using System.Text.RegularExpressions;


using System.IO;
using System.Net.Sockets;

namespace iKeeperService
{
    class Util
    {
        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();

        public static string getTimeNIST(string server, int port)
        {
            try {
                using (TcpClient tcpc = new TcpClient(server, port))
                {
                    if (tcpc.Connected)
                    {
                        logger.Debug("[svr]TimeServer Connected!");
                        using (StreamReader sr = new StreamReader(tcpc.GetStream()))
                        {
                            String time = sr.ReadToEnd().Trim();
                            logger.Debug(time);
                        }
                    }
                    else {
                        logger.Debug("[svr]TimeServer Can`t Connected!");
                    }
                }
            }
            catch (Exception ex) {
                logger.Error(ex.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Servers are tried in list order and the loop stops at the first one that answers. A
        /// server that throws is skipped without logging. If every server fails, isSuccess stays
        /// false and date keeps its default. The gap is added in hours, so -9 turns 12:00 into
        /// 03:00.
        /// </summary>
        public static NtpInfo getTimeNTP(string svrList, int gap)
        {
            NtpInfo ntpInfo = new NtpInfo();
            ntpInfo.isSuccess = false;

            char[] delimiterChars = { ',' };
            string[] timeSvrList = svrList.Split(delimiterChars);

            for (int i = 0; i < timeSvrList.Length; i++)
            {
                try
                {
                    SNTPClient sntp = new SNTPClient(timeSvrList[i]);
                    sntp.Connect(false);
                    DateTime curTime = sntp.ReceiveTimestamp;

                    if (curTime.ToString().Length > 0)
                    {
                        ntpInfo.isSuccess = true;
                        curTime = curTime.AddHours(gap);
                        ntpInfo.server = timeSvrList[i];
                        ntpInfo.date = curTime;
                        break;
                    }

                }catch {}
            }
            return ntpInfo;
        }

        public static void EnableTaskManager(bool enable)
        {
            RegistryKey localUser = Registry.CurrentUser;
            // CreateSubKey opens the key or creates it. CurrentUser is the hive of the account the
            // process runs under. Passing true writes 0 and passing false writes 1.
            using (RegistryKey key = localUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Policies\\System"))
                key.SetValue("DisableTaskMgr", enable? 0 : 1, RegistryValueKind.DWord);
        }

        public static bool checkEmail(string email)
        {
            string pattern = @"\b[A-Z0-9._%+-]+@[A-Z0-9.-]+\.[A-Z]{2,6}\b";
            Regex regex = new Regex(pattern, RegexOptions.IgnoreCase);
            bool isOk = true;
            
            if (String.IsNullOrEmpty(email))
            {
                isOk = false;                
            }
            else
            {
                isOk = regex.IsMatch(email);                
            }

            return isOk;
        }

        /// <summary>
        /// "1" shuts down, "2" restarts, and any other value logs off. -f closes open programs by
        /// force and -t 0 removes the delay. A null flags value throws.
        /// </summary>
        public static void shutdown(String flags) {
            string arg = "";
            if (flags.Equals("1"))
            {
                arg = "-s -f -t 0";
            }
            else if (flags.Equals("2"))
            {
                arg = "-r -f -t 0";
            }
            else {
                arg = "-l -f";
            }

            Process.Start("shutdown", arg);         
        }

        public static void shutdownWin32Invoke(String flags)
        {
            ManagementBaseObject outParams = null;
            
            ManagementClass managementClass = new ManagementClass("Win32_OperatingSystem");

            managementClass.Get();

            // A shutdown through WMI needs privileges enabled on the connection, otherwise the
            // call is refused.
            managementClass.Scope.Options.EnablePrivileges = true;
            ManagementBaseObject inParams = managementClass.GetMethodParameters("Win32Shutdown");

            // The flags string is passed through unchanged as the Flags value, so
            // config.shutdown_mode must hold a value Win32Shutdown accepts.
            inParams["Flags"] = flags;
            inParams["Reserved"] = "0";

            // The method runs on every instance returned, and outParams keeps only the last
            // result.
            foreach (ManagementObject manageObject in managementClass.GetInstances())
            {
                outParams = manageObject.InvokeMethod("Win32Shutdown", inParams, null);                
            }
        }

        public static string getOSInfo()
        {
            //Get Operating system information.
            OperatingSystem os = Environment.OSVersion;
            //Get version information about the os.
            Version vs = os.Version;

            //Variable to hold our return value
            string operatingSystem = "";

            if (os.Platform == PlatformID.Win32Windows)   
            {
                //This is a pre-NT version of Windows
                switch (vs.Minor)   
                {
                    case 0:
                        operatingSystem = "95";
                        break;
                    case 10:
                        if (vs.Build == 2222)
                            operatingSystem = "98SE";
                        else
                            operatingSystem = "98";
                        break;
                    case 90:
                        operatingSystem = "Me";
                        break;
                    default:
                        break;
                }
            }
            else if (os.Platform == PlatformID.Win32NT)    
            {
                switch (vs.Major)    
                {
                    case 3:
                        operatingSystem = "NT 3.51";
                        break;
                    case 4:
                        operatingSystem = "NT 4.0";
                        break;
                    case 5:
                        if (vs.Minor == 0)
                            operatingSystem = "2000";
                        else
                            operatingSystem = "XP";
                        break;
                    // Any 6.x other than 6.0 is reported as "7". A major version with no case
                    // leaves the string empty, so the method returns "".
                    case 6:
                        if (vs.Minor == 0)
                            operatingSystem = "Vista";
                        else
                            operatingSystem = "7";
                        break;
                    default:
                        break;
                }
            }
            //Make sure we actually got something in our OS check
            //We don't want to just return " Service Pack 2" or " 32-bit"
            //That information is useless without the OS version.
            if (operatingSystem != "")
            {
                //Got something.  Let's prepend "Windows" and get more info.
                operatingSystem = "Windows " + operatingSystem;
                //See if there's a service pack installed.
                if (os.ServicePack != "")
                {
                    //Append it to the OS name.  i.e. "Windows XP Service Pack 3"
                    operatingSystem += " " + os.ServicePack;
                }
                //Append the OS architecture.  i.e. "Windows XP Service Pack 3 32-bit"
                operatingSystem += " " + getOSArchitecture().ToString() + "-bit";
            }
            //Return the information we've gathered.
            return operatingSystem;
        }

	 /////// Get Process Architecture //////////////
        public static object getOSArchitecture()
        {
            string returnValue = System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
            // Only the first three characters are compared with "x86", ignoring case. A missing
            // variable gives 32 and any other value, such as "AMD64", gives 64. The variable
            // reflects the process, so a 32-bit process on 64-bit Windows reports 32.
            return (!string.IsNullOrEmpty(returnValue) && string.Compare(returnValue, 0, "x86", 0, 3, true) != 0) ? 64 : 32;
        }
    }
}
