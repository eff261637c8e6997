using System;
using UnityEngine;
namespace Avatar
{
    /// <summary>
    /// Logging and timing helper. Gated logging reads GameMgr, so GameMgr must exist before Log is
    /// called.
    /// </summary>
    public class DebugMgr : Singleton<DebugMgr>
    {
        private const string INFO = "AVATAR";
        private const string ERROR = "SCRIPT ERROR";
        private long _startTime = 0;
        private long _costTime = 0;
        private DateTime _dateTime;

        public long CostTime { get { return _costTime; } }

        /// <summary>
        /// Log tags passed as the info argument of Log and LogError.
        /// </summary>
        public static class DebugType
        {
            public const string AVATAR = INFO;
        }


        public void Init()
        {
            // Local-time epoch. All timings here are milliseconds since this point, so they shift
            // with the time zone but differences between them stay valid.
            _dateTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            // Init must run before RecordCostTime or LogTime; otherwise _dateTime is DateTime.MinValue
            // and the values are huge.
            _startTime = (long)(DateTime.Now - _dateTime).TotalMilliseconds;
        }

        public void Log(string message, string info = INFO)
        {
            if (Singleton<GameMgr>.Instance.IsShowLog)
            {
                Debug.Log("[" + info + "]:" + message);
            }
        }

        public void LogError(string message, string info = ERROR)
        {
            if (Singleton<GameMgr>.Instance.IsShowLog)
            {
                Debug.LogError("[" + info + "]:" + message);
            }
        }

		/// <summary>
		/// Not gated by IsShowLog, so it logs even when logging is switched off.
		/// </summary>
		public void LogReportError(string message, string info = ERROR)
		{
			Debug.LogError("[" + info + "]:" + message);
		}

        public void LogTime(string message, string info = "TIME")
        {
            // Always logs, whatever IsShowLog is, and prints absolute milliseconds since the
            // epoch.
            Debug.Log(string.Format("[{0}]: {1} => {2}", info, message, (long)(DateTime.Now - _dateTime).TotalMilliseconds));
        }


        /// <summary>
        /// Stores the elapsed time since Init in CostTime; it does not start a timer.
        /// </summary>
        public void RecordCostTime()
        {
            _costTime = (long)(DateTime.Now - _dateTime).TotalMilliseconds - _startTime;
        }

        public void Dispose()
        {

        }
    }
}
