using System;

namespace SBase
{
    public static partial class Utils
    {
        /// <summary>Logs an exception (as an exception entry).</summary>
        public static void WriteLog(Exception pException)
        {
            WriteLog(pException, LogType.EXCEPTION);
        }
    }
}
