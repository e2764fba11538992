using System;
using System.Globalization;

namespace General
{
    /// <summary>
    /// Converts dates between the Persian (solar hijri) and the Gregorian calendar.
    /// </summary>
    public class CDateTimeUtility
    {
        #region public methods
        /// <summary>
        /// Returns the Gregorian date of a Persian year, month and day. An invalid Persian date
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public static DateTime ConvertPersianToGregorianDateTime(int nYear, int nMonth, int nDay)
        {
            PersianCalendar pcCalendar = new PersianCalendar();
            return pcCalendar.ToDateTime(nYear, nMonth, nDay, 0, 0, 0, 0);
        }

        /// <summary>
        /// Turns a Gregorian date written as "YYYY/MM/DD" into the Persian date written the same
        /// way.
        /// </summary>
        public static string ConvertGregorianToPersianDateTimeString(string sGregorianDate)
        {
            string[] sDateArray = sGregorianDate.Split('/');
            DateTime dtGregorian = new DateTime(int.Parse(sDateArray[0]), int.Parse(sDateArray[1]), int.Parse(sDateArray[2]));
            PersianCalendar pcCalendar = new PersianCalendar();
            return pcCalendar.GetYear(dtGregorian).ToString("0000") + "/" +
                pcCalendar.GetMonth(dtGregorian).ToString("00") + "/" +
                pcCalendar.GetDayOfMonth(dtGregorian).ToString("00");
        }
        #endregion
    }
}
