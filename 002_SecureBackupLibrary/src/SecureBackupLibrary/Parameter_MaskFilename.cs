/*
 * Stores a filename-mask parameter in XML as a child element named after the parameter key, with
 * the mask in its Mask attribute. SaveSettings writes that element and LoadSettings reads it back.
 */
using System.Xml;


namespace SecureBackupLibrary
{
    /// <summary>
    /// Gestisce l'impostazione di un parametro in formato "Maschera di Filename"
    /// </summary>
    public class Parameter_MaskFilename : Parameter
    {

        public Parameter_MaskFilename(ObjectWithParameters parent, EParameterType type, string key, string description, string defaultValue, bool visible, string optionalAttributes)
            : base(parent, type, key, description, defaultValue, visible, optionalAttributes)
        {
        }

        /// <summary>
        /// Value is cleared first, so a missing element or attribute leaves it empty. Only the
        /// first child named Key is read, and the method returns false whenever the resulting mask
        /// is empty.
        /// </summary>
        public override bool LoadSettings(ref XmlNode xmlNode)
        {
            bool result = true;
            Value = "";

            if (xmlNode.HasChildNodes)
            {
                for (int i = 0; i < xmlNode.ChildNodes.Count; i++)
                {
                    XmlNode node = xmlNode.ChildNodes[i];
                    if (node.Name == Key)
                    {
                        if (node.Attributes["Mask"] != null)
                            Value = node.Attributes["Mask"].InnerText;
                        break;
                    }
                }
            }
            if (Value == "")
                result = false;
            return result;
        }
        public override void SaveSettings(ref XmlElement xmlElement)
        {
            // The element is created with no namespace, and LoadSettings matches it by Name alone.
            XmlElement xmlOut = xmlElement.OwnerDocument.CreateElement("", Key, "");
            xmlOut.SetAttribute("Mask", Value);
            xmlElement.AppendChild(xmlOut);
        }
    }
}
