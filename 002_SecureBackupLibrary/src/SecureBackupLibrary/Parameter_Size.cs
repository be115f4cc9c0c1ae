/*
 * Stores a size parameter in its Value string as a number and a unit joined by a space, such as
 * "10 MB", and exposes it as a number, a unit or a total byte count. Reads split the string into
 * exactly two parts, and writes replace one part and join them again, so each setter works on the
 * current Value. Units are 1024-based multiples, and setting a byte total picks the largest unit
 * that keeps the number at least one, rounding up.
 */
using System;
using System.Windows.Forms;

namespace SecureBackupLibrary
{
    /// <summary>
    /// Descrive un parametro dell'azione
    /// </summary>
    public class Parameter_Size : Parameter
    {
        private const string VALUE_SEPARATOR = " "; // carattere di unione tra numero e unitŕ di misura
        private const int NUMBER_OF_SUB_VALUES = 2; // numero e unitŕ di misura
        private const int INDEX_Number = 0;
        private const int INDEX_Unit = 1;

        private const long KB_BYTES = 1024L;
        private const long MB_BYTES = KB_BYTES * KB_BYTES;
        private const long GB_BYTES = MB_BYTES * KB_BYTES;


        /// <summary>
        /// Settings as total bytes
        /// </summary>
        public long Value_TotalBytes
        {
            // Example: "3 GB" gives 3 * 1073741824 = 3221225472 bytes.
            get
            {
                return GetTotalBytes(Value_Number, Value_Unit);
            }
            set
            {
                int number;
                ESize_Unit unit;

                // Rounds up to a whole unit, so the value may grow: 1536 bytes is stored as "2
                // KB", which reads back as 2048.
                GetSimplestValue(value, out number, out unit);

                // The number is written before the unit; on a malformed Value the first write
                // gives e.g. "2 " and the second fills in the unit.
                Value = SetSubValue(INDEX_Number, "" + number);
                Value = SetSubValue(INDEX_Unit, ConvertUnit(unit));

                return;
            }
        }

        /// <summary>
        /// Int number
        /// </summary>
        public int Value_Number
        {
            get 
            {
                int n = 0;
                // A missing or non-numeric part reads as 0.
                int.TryParse(GetSubValue(INDEX_Number), out n);
                return n;
            }
            set 
            {
                Value = SetSubValue(INDEX_Number, "" + value);
            }
        }

        /// <summary>
        /// Unit of measure
        /// </summary>
        public ESize_Unit Value_Unit
        {
            get 
            {
                string unit = GetSubValue(INDEX_Unit);

                // An unknown or missing unit reads as bytes.
                return ConvertUnit(unit);

            }
            set
            {
                Value = SetSubValue(INDEX_Unit, ConvertUnit(value)??"");
            }
        }

        /// <summary>
        /// Constructor of Parameter_Size object
        /// </summary>
        public Parameter_Size(ObjectWithParameters parent, EParameterType type, string key, string description, string defaultValue, bool visible, string optionalAttributes)
            : base(parent, type, key, description, defaultValue, visible, optionalAttributes)
        {

        }

        // Prende i valori compositi
        private string[] GetValues()
        {
            // Anything other than exactly two space-separated parts, such as "10MB" or "1 0 MB",
            // becomes two null parts, so the getters fall back to 0 and bytes.
            string[] items = this.Value.Split(new string[] { VALUE_SEPARATOR }, StringSplitOptions.None);
            if (items.Length != NUMBER_OF_SUB_VALUES)
                items = new string[NUMBER_OF_SUB_VALUES];

            return items;
        }

        // unisce i valori in un'unica stringa
        private string CompactSubValues(string[] parts)
        {
            string value = "";
            for (int i = 0; i < parts.Length; i++)
            {
                if (i != 0)
                    value += VALUE_SEPARATOR;
                // Appending a null part adds nothing, so null parts become empty text.
                value += parts[i];
            }
            return value;
        }

        private string GetSubValue(int index)
        {
            string[] items = GetValues();
            return items[index];
        }

        /// <summary>
        /// Returns the rebuilt string without storing it; the callers assign it to Value.
        /// </summary>
        private string SetSubValue(int index, string newValue)
        {
            string[] items = GetValues();
            items[index] = newValue;
            return CompactSubValues(items);
        }

        private static string ConvertUnit(ESize_Unit unit)
        {
            switch (unit)
            {
                case ESize_Unit.KByte: return "KB";
                case ESize_Unit.MByte: return "MB";
                case ESize_Unit.GByte: return "GB";
                case ESize_Unit.Byte:
                default:
                    return "B";
            }
        }

        private static ESize_Unit ConvertUnit(string unit)
        {
            // Case-insensitive: "kb" and "KB" both give KByte.
            switch ((unit ?? "").ToUpper())
            {
                case "B": return ESize_Unit.Byte;
                case "KB": return ESize_Unit.KByte;
                case "MB": return ESize_Unit.MByte;
                case "GB": return ESize_Unit.GByte;
                default: 
                    return ESize_Unit.Byte;
            }
        }


        private static long GetTotalBytes(int value, ESize_Unit unit)
        {
            switch (unit)
            {
                // The int is promoted to long before multiplying, so any int count in GB fits.
                case ESize_Unit.KByte: return value * KB_BYTES;
                case ESize_Unit.MByte: return value * MB_BYTES;
                case ESize_Unit.GByte: return value * GB_BYTES;
                case ESize_Unit.Byte:
                default:
                    return value;
            }
        }

        private static void GetSimplestValue(long totalBytes, out int value, out ESize_Unit unit)
        {
            // Example: 5000 bytes is under 1 MB, so 5000 / 1024 ≈ 4.88 rounds up to 5 KB; an exact
            // multiple such as 1048576 gives 1 MB.
            if (totalBytes < KB_BYTES)
            {
                value = (int)totalBytes;
                unit = ESize_Unit.Byte;
            }
            else
            if (totalBytes < MB_BYTES)
            {
                value = (int)Math.Ceiling((double)totalBytes / KB_BYTES);
                unit = ESize_Unit.KByte;
            }
            else
            if (totalBytes < GB_BYTES)
            {
                value = (int)Math.Ceiling((double)totalBytes / MB_BYTES);
                unit = ESize_Unit.MByte;
            }
            else
            {
                value = (int)Math.Ceiling((double)totalBytes / GB_BYTES);
                unit = ESize_Unit.GByte;
            }
        }

     

    }
}
