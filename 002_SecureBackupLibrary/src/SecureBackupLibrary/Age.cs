/*
 * Holds a duration as separate month, day, hour and minute counts. It converts to and from short
 * text such as "1M 2d 3h 4m", either compact or padded for a masked input. It can also shift a
 * date by that duration forwards or backwards. GetDateReference supplies the base date a caller
 * can shift from. The components are stored independently and never normalized, so 90 minutes
 * stays 90 minutes.
 */
using System;
using Dalnevia;

namespace SecureBackupLibrary
{
    public class Age
    {
        #region Private members

        protected int m_Months = 0;
        protected int m_Days = 0;
        protected int m_Hours = 0;
        protected int m_Minutes = 0;

        #endregion

        #region Public properties

        /// <summary>
        /// The mask mirrors ToString(true): four two-character fields with suffixes M, d, h and m.
        /// </summary>
        public static string Mask
        {
            get
            {
                return "99M 99d 99h 99m";
            }
        }

        public int Months
        {
            get { return m_Months; }
            set { m_Months = value; }
        }

        public int Days
        {
            get { return m_Days; }
            set { m_Days = value; }
        }

        public int Hours
        {
            get { return m_Hours; }
            set { m_Hours = value; }
        }

        public int Minutes
        {
            get { return m_Minutes; }
            set { m_Minutes = value; }
        }

        #endregion

        #region Constructors

        public Age() { }
        public Age(string initialValue)
        {
            LoadFromString(initialValue);
        }

        #endregion

        #region Miscellaneous methods

        public override string ToString()
        {
            return ToString(false);
        }

        /// <summary>
        /// Masked output pads every component to two characters with spaces, including zeros, and
        /// ends with a trailing space after "m".
        /// </summary>
        public string ToString(bool forMaskedText)
        {
            string result;
            if (forMaskedText)
            {
                return m_Months.ToString().PadLeft(2, ' ') + "M " +
                   m_Days.ToString().PadLeft(2, ' ') + "d " +
                   m_Hours.ToString().PadLeft(2, ' ') + "h " +
                   m_Minutes.ToString().PadLeft(2, ' ') + "m ";
            }
            else
            {
                // Zero components are omitted. Months 0, days 3, hours 0 and minutes 15 give "3d
                // 15m", and an all-zero age gives "0".
                result = "";
                if (m_Months != 0) result = m_Months + "M ";
                if (m_Days != 0) result += m_Days + "d ";
                if (m_Hours != 0) result += m_Hours + "h ";
                if (m_Minutes != 0) result += m_Minutes + "m ";
                result = result.Trim();
                if (result == "") result = "0";

                return result;
            }
        }

        public void LoadFromString(string value)
        {
            // All fields are cleared first, so a component absent from the text ends up 0 rather
            // than keeping its previous value.
            m_Months = 0;
            m_Days = 0;
            m_Hours = 0;
            m_Minutes = 0;
            // Spaces and underscores both separate tokens and empty tokens are dropped; a null
            // value throws here.
            foreach (string s in value.Split(new char[]{' ', '_'}, StringSplitOptions.RemoveEmptyEntries))
            {
                // A lone suffix with no digits, such as "M", is ignored.
                if (s.Length <= 1) continue;

                // Uppercase M means months and lowercase m means minutes, while d and h match in
                // either case. A token whose number fails to parse sets that component to 0, and a
                // repeated suffix keeps the last one.
                if (s.EndsWith("M")) int.TryParse(s.Substring(0, s.Length - 1), out m_Months);
                else if (s.ToLower().EndsWith("d")) int.TryParse(s.Substring(0, s.Length - 1), out m_Days);
                else if (s.ToLower().EndsWith("h")) int.TryParse(s.Substring(0, s.Length - 1), out m_Hours);
                else if (s.EndsWith("m")) int.TryParse(s.Substring(0, s.Length - 1), out m_Minutes);
            }
        }

        /// <summary>
        /// DontUse and Now both return the current time, Midnight returns today at 00:00, and the
        /// week starts on Monday. Any other value throws.
        /// </summary>
        public static DateTime GetDateReference(EAge_TimeReference timeReference)
        {
            switch (timeReference)
            {
                case EAge_TimeReference.DontUse:
                case EAge_TimeReference.Now: return DateTime.Now;
                case EAge_TimeReference.Midnight: return DateTime.Today;
                case EAge_TimeReference.FirstOfWeek: return DateTimeSupport.GetFirstDayOfWeek( DayOfWeek.Monday );
                case EAge_TimeReference.FirstOfMonth: return DateTimeSupport.GetFirstDayOfMonth();
                case EAge_TimeReference.FirstOfYear: return DateTimeSupport.GetFirstDayOfYear();
                default: throw new Exception(timeReference + " unmanaged");
            }
        }

        /// <summary>
        /// Add the age to the reference
        /// </summary>
        public DateTime AddTimeSpan(DateTime reference, bool subtract)
        {
            // Components apply in order: months, days, hours, minutes. AddMonths clamps to the
            // month's last day, so 31 January plus "1M 1d" gives 28 February, then 1 March in a
            // non-leap year; subtracting afterwards need not return to the start.
            DateTime result = reference;
            int factor = subtract ? -1: 1;

            if (m_Months != 0) result = result.AddMonths(factor*m_Months);
            if (m_Days != 0) result = result.AddDays(factor*m_Days);
            if (m_Hours != 0) result = result.AddHours(factor*m_Hours);
            if (m_Minutes != 0) result = result.AddMinutes(factor*m_Minutes);
            return result;
        }

        #endregion
    }
}
