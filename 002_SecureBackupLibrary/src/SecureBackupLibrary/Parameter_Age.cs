/*
 * Stores an age and a time reference in the single string Value as two sub-values, reference first
 * and age second, joined by a pipe. The typed properties read and write through GetSubValue and
 * SetSubValue, which split and rejoin Value on each access. LoadSettings and SaveSettings map the
 * two sub-values to the Age and Reference attributes of a child element named after Key.
 */
using System;
using System.Xml;
using System.Windows.Forms;

using Dalnevia;
using Dalnevia.Collections.Generic;

namespace SecureBackupLibrary
{
    public class Parameter_Age : Parameter
    {
        #region membri
        private const string VALUE_SEPARATOR = "|";
        private const int NUMBER_OF_SUB_VALUES = 2;
        private const int INDEX_Reference = 0;
        private const int INDEX_Age = 1;
        #endregion
        #region proprietà
        public Age Value_Age
        {
            get
            {
                // If Value does not hold exactly two pipe-separated parts, GetSubValue yields
                // null, and that null is what Age receives.
                return new Age(GetSubValue(INDEX_Age));
            }
            set
            {
                // Only the age slot changes and the reference part is kept. A value containing the
                // separator would make later splits yield more than two parts, and then both
                // sub-values would be discarded.
                Value = SetSubValue(INDEX_Age, value.ToString(false));
            }
        }

        public EAge_TimeReference Value_Reference
        {
            get
            {
                string s = GetSubValue(INDEX_Reference);
                int index = 0;
                // An empty or non-numeric reference leaves index at 0, so the getter returns the
                // enum value numbered 0.
                int.TryParse(s, out index);
                return (EAge_TimeReference)index;
            }
            set
            {
                Value = SetSubValue(INDEX_Reference, ((int)value).ToString());
            }
        }
        #endregion
        #region costruttori/distruttori
        public Parameter_Age(ObjectWithParameters parent, EParameterType type, string key, string description, string defaultValue, bool visible, string optionalAttributes) :
            base(parent, type, key, description, defaultValue, visible, optionalAttributes)
        {
        }
        #endregion
        #region funzioni private
        /// <summary>
        /// Any part count other than two, including the single empty part from an empty Value, is
        /// replaced by a fresh array of two nulls.
        /// </summary>
        private string[] GetValues()
        {
            string s = Value;
            string[] splitted = s.Split(VALUE_SEPARATOR.ToCharArray());
            if (splitted.Length != NUMBER_OF_SUB_VALUES)
            {
                splitted = new string[NUMBER_OF_SUB_VALUES];
            }
            return splitted;
        }
        /// <summary>
        /// Null parts concatenate as empty text, so two nulls produce "|".
        /// </summary>
        private string CompactSubValues(string[] parts)
        {
            string res = "";
            for (int i = 0; i < parts.Length; i++)
            {
                if (i != 0)
                {
                    res += VALUE_SEPARATOR;
                }
                res += parts[i];
            }
            return res;
        }
        /// <summary>
        /// Ritorna il sottovalore nella posizione specificata.
        /// </summary>
        /// <param name="index">Posizione (da 0)</param>
        /// <returns>Sottovalore</returns>
        private string GetSubValue(int index)
        {
            string[] values = GetValues();
            return values[index];
        }
        /// <summary>
        /// Imposta il sottovalore nella posizione specificata.
        /// </summary>
        /// <param name="index">Posizione (da 0)</param>
        /// <param name="newValue">Nuovo sottovalore</param>
        /// <returns>Nuovo valore completo</returns>
        private string SetSubValue(int index, string newValue)
        {
            // Example: for Value "", setting age to "x" gives "|x". Setting reference to "1"
            // afterwards splits "|x" into "" and "x" and gives "1|x".
            string[] values = GetValues();
            values[index] = newValue;
            return CompactSubValues(values);
        }
        #endregion
        #region funzioni pubbliche
        /// <summary>
        /// Load value from xml element in config file.
        /// </summary>
        /// <param name="xmlNode">Node with settings</param>
        /// <returns>false if it didn't find any setting. Default value of parameter will be used then.</returns>
        public override bool LoadSettings(ref XmlNode xmlNode)
        {
            bool bResult = true;
            // Value is reset first so that an empty result means neither attribute was found.
            // Setting age then reference builds the combined value step by step.
            Value = "";
            if (xmlNode.HasChildNodes)
            {
                for (int i = 0; i < xmlNode.ChildNodes.Count; i++)
                {
                    XmlNode n = xmlNode.ChildNodes[i];
                    // Only the first child whose name equals Key is read; later matches are
                    // ignored.
                    if (n.Name == Key)
                    {
                        if (n.Attributes["Age"] != null) Value = SetSubValue(INDEX_Age, n.Attributes["Age"].InnerText);
                        if (n.Attributes["Reference"] != null) Value = SetSubValue(INDEX_Reference, n.Attributes["Reference"].InnerText);
                        break;
                    }
                }
            }
            // If only one attribute is present, Value still holds the separator and is not empty,
            // so the method returns true.
            if (Value == "") bResult = false;
            return bResult;
        }

        /// <summary>
        /// Save value to xml element in config file.
        /// </summary>
        public override void SaveSettings(ref XmlElement xmlElement)
        {
            // The element is created unqualified and named after Key, and it carries the same Age
            // and Reference attribute names that LoadSettings reads back.
            XmlElement xString = xmlElement.OwnerDocument.CreateElement("", Key, "");
            xString.SetAttribute("Age", GetSubValue(INDEX_Age));
            xString.SetAttribute("Reference", GetSubValue(INDEX_Reference));
            xmlElement.AppendChild(xString);
        }
        #endregion
    }
}
