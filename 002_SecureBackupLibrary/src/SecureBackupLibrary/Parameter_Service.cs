/*
 * Holds a user name and a password for a service in a single Value string of two '|'-separated
 * fields. GetValues splits and unescapes the fields, and SetSubValue replaces one field and
 * rejoins both through CompactSubValues, which is how the Value_User and Value_Password setters
 * update Value. LoadSettings and SaveSettings move the pair to and from attributes of an XML
 * element named after the parameter's Key, passing the password through SFKManager.
 */
using System;
using System.Xml;
using Dalnevia;
using Dalnevia.Security.SFK;

/// <summary>
/// Rappresenta un generico parametro
/// </summary>
namespace SecureBackupLibrary
{
    public class Parameter_Service : SecureBackupLibrary.Parameter
    {
        const string VALUE_SEPARATOR = "|";
        const int NUMBER_OF_SUB_VALUES = 2;

        const int INDEX_User = 0;
        const int INDEX_Password = 1;

        //--------------------------------------
        // Incapsulamento
        //--------------------------------------
        public string Value_User
        {
            get
            {
                return GetSubValue(INDEX_User);
            }

            set
            {
                Value = SetSubValue(INDEX_User, value);
            }
        }

        public string Value_Password
        {
            get
            {
                return GetSubValue(INDEX_Password);
            }

            set
            {
                Value = SetSubValue(INDEX_Password, value);
            }
        }
        //--------------------------------------
        // Costruttore
        //--------------------------------------
        public Parameter_Service(ObjectWithParameters parent, EParameterType type, string key, string description, string defaultValue, bool visible, string optionalAttributes)
            : base(parent,type, key, description, defaultValue, visible, optionalAttributes) 
        {
        }

        //----------------------------------------
        // Gestione stringa con parametri multipli
        //----------------------------------------
        private string[] GetValues()
        {
            string[] parts = Value.Split(new string[] { VALUE_SEPARATOR }, StringSplitOptions.None);
            // A Value that does not split into exactly two fields, such as the empty string, is
            // replaced by a fresh two-element array before unescaping.
            if (parts.Length != NUMBER_OF_SUB_VALUES)
                parts = new string[NUMBER_OF_SUB_VALUES];
            for (int i = 0; i < parts.Length; i++) parts[i] = UnescapeSubValue(parts[i]);
            return parts;
        }

        private string CompactSubValues(string[] parts)
        {
            string newValue = "";

            for (int i = 0; i < parts.Length; i++)
            {
                if (i != 0)
                    newValue += VALUE_SEPARATOR;

                // Each field goes through EscapeSubValue here, and GetValues applies
                // UnescapeSubValue when reading it back.
                newValue += EscapeSubValue(parts[i]);
            }

            return newValue;
        }

        private string GetSubValue(int index)
        {
            string[] parts = GetValues();
            return parts[index];
        }

        /// <summary>
        /// Returns the rebuilt string without storing it; the property setters assign it to Value.
        /// </summary>
        private string SetSubValue(int index, string newValue)
        {
            string[] parts = GetValues();
            parts[index] = newValue;
            return CompactSubValues(parts);
        }

        //----------------------------------------
        #region "Standard Methods"        
        /// <summary>
        /// Carica le impostazioni del parametro dal file di configurazione
        /// </summary>
        /// <param name="xmlNode">Nodo xml dei dati del parametro</param>
        /// <returns>Specifica se i dati sono stati caricati correttamente</returns>
        public override bool LoadSettings(ref XmlNode xmlNode)
        {
            bool loadedOk = true;
            // Value is cleared first, so that the method returns false when no child element named
            // after Key is found.
            this.Value = "";

            if (xmlNode.HasChildNodes)
            {
                for (int i = 0; i < xmlNode.ChildNodes.Count; i++)
                {
                    XmlNode child = xmlNode.ChildNodes[i];
                    if (child.Name == this.Key)
                    {
                        if (child.Attributes["User"] != null)
                            Value_User = child.Attributes["User"].InnerText;
                        if (child.Attributes["Password"] != null)
                        {
                            string val = child.Attributes["Password"].InnerText;

                            // A password that fails SFKManager.CheckCode is loaded as empty. After
                            // decoding, Substring(4) drops the first four characters, matching the
                            // four RandomStatic.Next values that SaveSettings puts before the
                            // password.
                            if (SFKManager.CheckCode(val))
                                Value_Password = SFKManager.Decode(val).Substring(4);
                            else
                                Value_Password = "";
                        }
                        // Only the first child with a matching name is read.
                        break;
                    }
                }
            }

            if (this.Value == "")
                loadedOk = false;
            return loadedOk;
        }

        /// <summary>
        /// Salva le impostazioni del parametro nel file di configurazione
        /// </summary>
        /// <param name="xmlElement">Nodo xml del parametro</param>
        public override void SaveSettings(ref XmlElement xmlElement)
        {
            XmlElement newNode = xmlElement.OwnerDocument.CreateElement("", this.Key, "");

            newNode.SetAttribute("User", this.Value_User);
            // Four RandomStatic.Next(0,9) values are concatenated in front of the password before
            // it is encoded with the ConvoXORT30 type; LoadSettings removes them again after
            // decoding.
            newNode.SetAttribute("Password", SFKManager.Encode(RandomStatic.Next(0,9) + ""+RandomStatic.Next(0,9) + ""+ RandomStatic.Next(0,9) + ""+ RandomStatic.Next(0,9) + "" + Value_Password, SFKManager.CodingType.ConvoXORT30));

            xmlElement.AppendChild(newNode);
        }
        #endregion
    }
}
