/*
 * Converts DateTime values to local short display strings, a SQL-style midnight date string and
 * whole seconds since the Unix epoch, and checks elapsed minutes against such a value.
 */
using System;
 
namespace AmbientiConfinati.Funcs
{
 
    public class Time_utils
    {
        public static string FormatTimeToLocal(DateTime time)
        {
            // "t" and "d" use the current culture's short time and short date patterns.
            return time.ToLocalTime().ToString("t");
        }

        public static string FormatDateToLocal(DateTime date)
        {
            return date.ToLocalTime().Date.ToString("d");
        }

        public static string GetSqlDate(DateTime date)
        {
            // Month and day are zero-padded (month 3 becomes "03"), and the date's own components
            // are used with no local conversion.
            var year = date.Year + "";
            var month = date.Month >= 10 ? date.Month + "" : "0" + date.Month;
            var day = date.Day >= 10 ? date.Day + "" : "0" + date.Day;
            return year + "-" + month + "-" + day + " 00:00:00";
        }
        
        public static int Timestamp(DateTime start)
        {
            DateTime timeStampOrigin = new DateTime(1970, 1, 1, 0, 0, 0);
            // Subtraction ignores DateTime kind, so the count is relative to whatever clock start
            // came from; the cast drops fractions of a second.
            return (int) (start - timeStampOrigin).TotalSeconds;
        }
        
        public static DateTime Utime(int timestamp)
        {
            DateTime timeStampOrigin = new DateTime(1970, 1, 1, 0, 0, 0);
            DateTime date = timeStampOrigin.AddSeconds(timestamp);
            return date;
        }
        
        public static bool IsPastMinutes(int timestamp, int minutes)
        {
            // True only when strictly more than minutes*60 seconds have passed since timestamp,
            // measured with DateTime.Now.
            if (Timestamp(DateTime.Now) > (minutes*60) + timestamp)
            {
                return true;
            }

            return false;
        }
    }
}
