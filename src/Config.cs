using System;

using System.IO;
using System.Reflection;


namespace iKeeperService
{
    class Constant
    {
        /// <summary>
        /// Static fields are computed once, on first use of Constant, so later changes are not
        /// picked up.
        /// </summary>
        public static String COM_DATA_PATH = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

        public static String APP_DATA_PATH = COM_DATA_PATH + @"\Microsoft\Service";
        /// <summary>
        /// The database file lives under the common application data folder.
        /// </summary>
        public static String APP_DB_FILE = APP_DATA_PATH + @"\IKPSVC.DLL";
        public static String APP_DIR = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);       
    }

    public struct ConfigInfo
    {
        /// <summary>
        /// 1 selects the daily minute quota and 2 selects allowed hours. shutdown_delay is counted
        /// in extra ticks in hours mode, and shutdown_mode goes straight to Win32Shutdown.
        /// </summary>
        public int limit_type;
        public string email;
        public string shutdown_mode;
        public int shutdown_delay;
    }

    /// <summary>
    /// date is only meaningful when isSuccess is true; otherwise it holds default(DateTime).
    /// </summary>
    public struct NtpInfo
    {
        public bool isSuccess;
        public string server;
        public DateTime date;
    }
       
    public enum _Mode : int
    {
	    /// <summary>
	    /// 합동 Active 모드
	    /// </summary>
	    SymmetricActive = 0,
	    /// <summary>
	    /// 합동 Paccive 모드
	    /// </summary>
	    SymmetricPassive = 1,
	    /// <summary>
	    /// 클라이엉트 모드
	    /// </summary>
	    Client = 2,
	    /// <summary>
	    /// 서버 모드
	    /// </summary>
	    Server = 3,
	    /// <summary>
	    /// 브로드캐스팅 모드
	    /// </summary>
	    Broadcast = 4,
	    /// <summary>
	    /// 알수 없음 모드
	    /// </summary>
	    Unknown = 5
        }
        
        public enum _Stratum : int
        {
	    /// <summary>
	    /// 설정되지 않음
	    /// </summary>
	    Unspecified = 0,
	    /// <summary>
	    /// 정확한 외부 기준 (Atomic(원자시계), GPS)
	    /// </summary>
	    PrimaryReference = 1,
	    /// <summary>
	    /// 프라이마리 서버와 동기화
	    /// </summary>
	    SecondaryReference = 2,
	    Reserved = 3
        }
        
        /// <summary>
        /// Values 0 to 3 fit a two-bit field.
        /// </summary>
        public enum _LeapIndicator : int
        {
	    /// <summary>
	    /// 경고 없음
	    /// </summary>
	    NoWarning = 0,
	    /// <summary>
	    /// 마지막 분에 61초를 추가
	    /// </summary>
	    LastMinute61 = 1,
	    /// <summary>
	    /// 마지막 분에 59초를 추가
	    /// </summary>
	    LastMinute59 = 2,
	    /// <summary>
	    /// 동기화가 되지 않는 상태
	    /// </summary>
	    Alarm = 3
        }
}
