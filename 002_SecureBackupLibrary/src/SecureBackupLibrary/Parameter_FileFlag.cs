using System.Xml;
using Dalnevia;

/// <summary>
/// Rappresenta un generico parametro
/// </summary>
namespace SecureBackupLibrary
{
    public class Parameter_FileFlag : SecureBackupLibrary.Parameter
    {
        #region Incapsulamento
        /// <summary>
        /// Value holds the flag as its integer text. Text that does not parse, including "", reads
        /// as DontUse, while a number not defined in EFileFlag is cast without a check.
        /// </summary>
        public EFileFlag Value_ArchiveFlag
        {
            get
            {
                int i = 0;
                if (!int.TryParse(Value, out i))
                    return EFileFlag.DontUse;
                else
                    return (EFileFlag)i;
            }

            set
            {
                Value = ((int)value) + "";
            }
        }
        #endregion

        //--------------------------------------
        // Costruttore
        //--------------------------------------
        public Parameter_FileFlag(ObjectWithParameters parent, EParameterType type, string key, string description, string defaultValue, bool visible, string optionalAttributes)
            : base(parent, type, key, description, defaultValue, visible, optionalAttributes) 
        {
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
            // Cleared first so a failed load leaves no earlier value behind. Only the first child
            // whose name equals Key, compared case-sensitively, is read. With no such child or no
            // Value attribute, the result is false.
            this.Value = "";

            if (xmlNode.HasChildNodes)
            {
                for (int i = 0; i < xmlNode.ChildNodes.Count; i++)
                {
                    XmlNode child = xmlNode.ChildNodes[i];
                    if (child.Name == this.Key)
                    {
                        if (child.Attributes["Value"] != null)
                            this.Value = child.Attributes["Value"].InnerText;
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
            // Writes one child named Key with a Value attribute, the layout LoadSettings reads
            // back. Key must be a valid XML name or CreateElement throws.
            XmlElement newNode = xmlElement.OwnerDocument.CreateElement("", this.Key, "");
            newNode.SetAttribute("Value", this.Value);
            xmlElement.AppendChild(newNode);
        }
        #endregion
    }
}
