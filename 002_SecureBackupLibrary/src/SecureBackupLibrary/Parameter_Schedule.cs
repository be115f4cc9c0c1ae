/*
 * Stores a schedule as one string of five space-separated fields: minutes, hours, day of month,
 * month and weekday, each either "*" or a comma list of numbers. GetValues splits the parameter's
 * Value into these fields, and GetSubValue and SetSubValue read or replace one field while keeping
 * the rest. The Value_* properties turn a field into an int array through internalGet and
 * internalSet, and Value_Descriptive builds a short readable summary. TestDate checks whether a
 * moment, optionally widened by a tolerance, matches all five fields.
 */
using System;
using System.Linq;
using Dalnevia;

/// <summary>
/// Rappresenta un generico parametro
/// </summary>
namespace SecureBackupLibrary
{
    public class Parameter_Schedule : SecureBackupLibrary.Parameter
    {
        const string VALUE_SEPARATOR = " ";
        const int NUMBER_OF_SUB_VALUES = 5;

        const int INDEX_Minutes = 0;    // Range: 0-59
        const int INDEX_Hours = 1;      // Range: 0-23
        const int INDEX_Days = 2;       // Range: 1-31
        const int INDEX_Months = 3;     // Range: 1-12
        const int INDEX_WeekDays = 4;   // Range: 1-7 (1 is Monday)

        /// <summary>
        /// A "*" anywhere in the field yields {-1}, meaning any value. Otherwise each
        /// comma-separated piece is parsed, and a piece that does not parse becomes 0: "5,10" gives
        /// {5,10}, and an empty field gives an empty array.
        /// </summary>
        protected int[] internalGet(int INDEX)
        {
            string s = GetSubValue(INDEX);

            if (s.Contains("*"))
                return new int[1] { -1 };

            string[] parts = s.Split(new char[] { ',',' '}, StringSplitOptions.RemoveEmptyEntries);
            int n = parts.Length;
            int[] partsInt = new int[n];
            for (int i = 0; i < n; i++)
            {
                int.TryParse(parts[i], out partsInt[i]);
            }

            return partsInt;
        }

        /// <summary>
        /// The reverse of internalGet: {0,30} is stored as "0,30", while an empty array or any -1
        /// stores "*". Only this field is rewritten, and the others are kept as GetValues returns
        /// them.
        /// </summary>
        protected void internalSet(int INDEX, int[] value)
        {
            int n = value.Length;

            string s = "";
            for (int i = 0; i < n; i++)
            {
                if (value[i] == -1)
                {
                    s = "*";
                    break;
                }
                else
                {
                    if (s != "") s += ",";
                    s += value[i];
                }
            }

            if (s == "")
                s = "*";

            this.Value = SetSubValue(INDEX,s);
        }

        #region Incapsulamento
        public int[] Value_Minutes
        {
            get
            {
                return internalGet(INDEX_Minutes);
            }

            set
            {
                internalSet(INDEX_Minutes, value);
            }
        }

        public int[] Value_Hours
        {
            get
            {
                return internalGet(INDEX_Hours);
            }

            set
            {
                internalSet(INDEX_Hours, value);
            }
        }

        public int[] Value_Days
        {
            get
            {
                return internalGet(INDEX_Days);
            }

            set
            {
                internalSet(INDEX_Days, value);
            }
        }

        public int[] Value_Months
        {
            get
            {
                return internalGet(INDEX_Months);
            }

            set
            {
                internalSet(INDEX_Months, value);
            }
        }

        public int[] Value_WeekDays
        {
            get
            {
                return internalGet(INDEX_WeekDays);
            }

            set
            {
                internalSet(INDEX_WeekDays, value);
            }
        }

        public string Value_Descriptive
        {
            get
            {
                string t = "";

                // Removing "*" makes a wildcard minute or hour field read as every minute or every
                // hour, while wildcard day, month and weekday fields are left out of the text.
                string s = GetSubValue(INDEX_Minutes).Trim().Replace("*","");
                if (s != "") t = t + "m:[" + s + "]  "; else t = t + "m:[ogni minuto]  ";

                s = GetSubValue(INDEX_Hours).Trim().Replace("*", "");
                if (s != "") t = t + "h:[" + s + "]  "; else t = t + "h:[ogni ora]  ";

                s = GetSubValue(INDEX_Days).Trim().Replace("*", "");
                if (s != "") t = t + "d:[" + s + "]  ";

                s = GetSubValue(INDEX_Months).Trim().Replace("*", "");
                // Two-digit months are replaced before single digits so that "10" does not become
                // the January name followed by 0; "1,12" becomes "1,Dic" and then "Gen,Dic".
                if (s != "") { s = s.Replace("10", "Ott"); s = s.Replace("11", "Nov"); s = s.Replace("12", "Dic"); s = s.Replace("1", "Gen"); s = s.Replace("2", "Feb"); s = s.Replace("3", "Mar"); s = s.Replace("4", "Apr"); s = s.Replace("5", "Mag"); s = s.Replace("6", "Giu"); s = s.Replace("7", "Lug"); s = s.Replace("8", "Ago"); s = s.Replace("9", "Set"); t = t + "M:[" + s + "]  "; }

                s = GetSubValue(INDEX_WeekDays).Trim().Replace("*", "");
                // Weekday numbers follow the 1 = Monday to 7 = Sunday scheme of INDEX_WeekDays.
                if (s != "") { s = s.Replace("1", "Lu"); s = s.Replace("2", "Ma"); s = s.Replace("3", "Me"); s = s.Replace("4", "Gi"); s = s.Replace("5", "Ve"); s = s.Replace("6", "Sa"); s = s.Replace("7", "Do"); t = t + "w:[" + s + "]  "; }

                return t.Trim();
            }

        }
        #endregion

        //--------------------------------------
        // Costruttore
        //--------------------------------------
        public Parameter_Schedule(ObjectWithParameters parent, EParameterType type, string key, string description, string defaultValue, bool visible, string optionalAttributes)
            : base(parent, type, key, description, defaultValue, visible, optionalAttributes) 
        {
        }

        //----------------------------------------
        // Gestione stringa con parametri multipli
        //----------------------------------------
        private string[] GetValues()
        {
            string[] parts = Value.Split(new string[] { VALUE_SEPARATOR }, StringSplitOptions.None);
            // A value that is not five fields gives five empty ones, which match no date.
            if (parts.Length != NUMBER_OF_SUB_VALUES)
                parts = Enumerable.Repeat("", NUMBER_OF_SUB_VALUES).ToArray();
            return parts;
        }

        /// <summary>
        /// Rejoins the fields with single spaces, the inverse of the split in GetValues.
        /// </summary>
        private string CompactSubValues(string[] parts)
        {
            string newValue = "";

            for (int i = 0; i < parts.Length; i++)
            {
                if (i != 0)
                    newValue += VALUE_SEPARATOR;

                newValue += parts[i];
            }

            return newValue;
        }

        private string GetSubValue(int index)
        {
            string[] parts = GetValues();
            return parts[index];
        }

        /// <summary>
        /// Returns the whole new string without storing it; internalSet assigns it to Value. If
        /// Value was not five fields, the other four come back empty.
        /// </summary>
        private string SetSubValue(int index, string newValue)
        {
            string[] parts = GetValues();
            parts[index] = newValue;
            return CompactSubValues(parts);
        }

        //----------------------------------------

        private bool TestDate_Match(DateTime reference)
        {
            // All five fields must match, and the first field that fails ends the test.
            if (!TestDate_Match_Part(INDEX_Minutes, reference.Minute))
                return false;

            if (!TestDate_Match_Part(INDEX_Hours, reference.Hour))
                return false;

            if (!TestDate_Match_Part(INDEX_Days, reference.Day))
                return false;

            if (!TestDate_Match_Part(INDEX_Months, reference.Month))
                return false;

            // DayOfWeek numbers Sunday as 0, so each day is mapped to the Monday-first 1-7
            // numbering of the weekday field.
            switch (reference.DayOfWeek)
            {
                case DayOfWeek.Monday: if (!TestDate_Match_Part(INDEX_WeekDays,1)) return false; break;
                case DayOfWeek.Tuesday: if (!TestDate_Match_Part(INDEX_WeekDays, 2)) return false; break;
                case DayOfWeek.Wednesday: if (!TestDate_Match_Part(INDEX_WeekDays, 3)) return false; break;
                case DayOfWeek.Thursday: if (!TestDate_Match_Part(INDEX_WeekDays, 4)) return false; break;
                case DayOfWeek.Friday: if (!TestDate_Match_Part(INDEX_WeekDays, 5)) return false; break;
                case DayOfWeek.Saturday: if (!TestDate_Match_Part(INDEX_WeekDays, 6)) return false; break;
                case DayOfWeek.Sunday: if (!TestDate_Match_Part(INDEX_WeekDays, 7)) return false; break;
            }

            // Test superato, l'ora corrente rientra nei parametri impostati
            return true;
        }

        /// <summary>
        /// A field containing "*" matches any value; otherwise the date part must equal one of the
        /// listed numbers, so an empty field matches nothing.
        /// </summary>
        private bool TestDate_Match_Part(int INDEX, int datePart)
        {
            // Legge dati
            string s = GetSubValue(INDEX);

            // Test dell'asterisco
            if (s.Contains("*"))
                return true;

            // Test dei vari numeri
            int[] parts = internalGet(INDEX);
            for (int i = 0; i < parts.Length; i++)
            {
                if (datePart == parts[i])
                    return true;
            }

            return false;
        }

        public bool TestDate(DateTime reference)
        {
            return TestDate(reference, new TimeSpan(0));
        }

        public bool TestDate(DateTime reference, TimeSpan tolerance)
        {
            // Checks every minute from reference - tolerance to reference + tolerance inclusive: a
            // two-minute tolerance tests five moments, and zero tolerance tests only the
            // reference. Seconds are carried along, but no field looks at them.
            DateTime d1 = reference.Add(-tolerance);
            DateTime d2 = reference.Add(+tolerance);

            for(DateTime d = d1; d <= d2; d = d.AddMinutes(1) )
            {
                if (TestDate_Match(d))
                    return true;
            }

            // Nessun elemento matchato
            return false;
        }
    }
}
