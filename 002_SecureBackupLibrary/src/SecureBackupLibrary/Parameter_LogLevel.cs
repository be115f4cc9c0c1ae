/*
 * Stores a log level and a detail setting together in the parameter's single Value string, as two
 * integers joined by a dot; Critical with Summary is "2.1". Each getter splits Value and parses
 * its own part. Each setter splits Value, replaces one part and joins the parts back into Value.
 */
using System;
using System.Management;
using System.Net.Mail;
using System.Windows.Forms;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib;

namespace SecureBackupLibrary
{
    /// <summary>
    /// Log level parameter, stored as "level.detail".
    /// </summary>
    public class Parameter_LogLevel : Parameter
    {
        private const string VALUE_SEPARATOR = ".";
        private const int NUMBER_OF_SUB_VALUES = 2;
        private const int INDEX_Level = 0;
        private const int INDEX_Detail = 1;


        public Parameter_LogLevel(ObjectWithParameters parent, EParameterType type, string key, string description, string defaultValue, bool visible, string optionalAttributes)
            : base(parent, type, key, description, defaultValue, visible, optionalAttributes)
        {
        }


        public ELogLevel_Level Value_Level
        {
            get
            {
                int result;

                result = 0;

                // A missing or non-numeric part yields 0, which is Normal. A number outside the
                // enum, such as 7, is cast through unchanged.
                int.TryParse(GetSubValue(INDEX_Level), out result);

                return (ELogLevel_Level)result;
            }
            set
            {
                Value = SetSubValue(INDEX_Level, ((int)value).ToString());
            }
        }
        public ELogLevel_Detail Value_Detail
        {
            get
            {
                int result;

                result = 0;

                int.TryParse(GetSubValue(INDEX_Detail), out result);

                return (ELogLevel_Detail)result;
            }
            set
            {
                Value = SetSubValue(INDEX_Detail, ((int)value).ToString());
            }
        }




        private string[] GetValues()
        {
            string[] result;

            // Any value that does not split into exactly two parts, such as "" or "1.0.1", is
            // replaced by two nulls, so both getters then read 0.
            result = Value.Split(VALUE_SEPARATOR.ToCharArray());
            if (result.Length != NUMBER_OF_SUB_VALUES) result = new string[NUMBER_OF_SUB_VALUES];

            return result;
        }
        private string CompactSubValues(string[] parts)
        {
            string result;

            result = "";

            for (int i = 0; i < parts.Length; i++)
            {
                if (i != 0) result += VALUE_SEPARATOR;
                // Null parts join as empty text, so setting the level to 2 on an empty Value gives
                // "2.".
                result += parts[i];
            }

            return result;
        }

        private string GetSubValue(int index)
        {
            string result;
            string[] values;

            values = GetValues();

            result = values[index];

            return result;
        }
        private string SetSubValue(int index, string newValue)
        {
            string result;
            string[] values;

            values = GetValues();

            values[index] = newValue;

            result = CompactSubValues(values);

            return result;
        }

    }
}
