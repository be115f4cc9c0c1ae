/*
 * Defines settings an object exposes as named string values: a Parameter carries its type, key,
 * description, visibility and optional attributes, stores its value as an XML attribute named by
 * its key, and can be edited through a Windows Forms control implementing IParameterController.
 * Control classes are found by reflection in loaded assemblies whose DalneviaAttribute description
 * is "action_with_parameters", and the class matching a parameter type is instantiated for it;
 * changes in the control come back as ControllerValueChanged events. Parameter_SMTP packs six mail
 * settings into one '|'-joined value written to a child element, Parameter_Password keeps one
 * password in an attribute, and both store passwords through SFKManager with four random digits in
 * front.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Dalnevia.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using Dalnevia;
using Dalnevia.Security.SFK;

namespace SecureBackupLibrary
{
    public class Parameter : ICloneable
    {
        public EParameterType Type = EParameterType.Unknown;
        public string Key = "";
        private string m_Value = "";
        public string Value
        {
            get
            {
                // For Path parameters the getter normalizes and writes back the stored value: a
                // missing trailing separator is appended, so "C:\data" reads as "C:\data\" with
                // '\' as separator, and a run of trailing separators is cut to one. An empty value
                // stays empty, and the setter stores text as given.
                if (Type == EParameterType.Path)
                {
                    if (m_Value != "")
                    {
                        if (!m_Value.EndsWith("" + System.IO.Path.DirectorySeparatorChar))
                        {
                            m_Value += System.IO.Path.DirectorySeparatorChar;
                        }
                        else
                        {
                            while (m_Value.EndsWith("" + System.IO.Path.DirectorySeparatorChar + System.IO.Path.DirectorySeparatorChar))
                            {
                                if (m_Value.Length > 1)
                                    m_Value = m_Value.Substring(0, m_Value.Length - 1);
                                else
                                    break;
                            }
                        }
                    }
                }
                return m_Value;
            }
            set
            {
                m_Value = value;
            }
        }
        public string Description = "";
        public bool Visible = true;
        public string OptionaAttributes;
        public bool ValueChanged = false;
        public IParameterController Controller = null;
        public ObjectWithParameters Parent = null;

        public object Clone()
        {
            // MemberwiseClone copies every field; Controller and Parent are then cleared so the
            // copy is bound to neither the original's control nor its owner. Value goes through
            // the getter, so a Path value is copied normalized.
            Parameter _parameter = (Parameter)MemberwiseClone();
            _parameter.Type = Type;
            _parameter.Key = Key;
            _parameter.Value = Value;
            _parameter.Description = Description;
            _parameter.OptionaAttributes = OptionaAttributes;
            _parameter.Visible = Visible;
            _parameter.ValueChanged = ValueChanged;
            _parameter.Controller = null;
            _parameter.Parent = null;
            return _parameter;
        }

        public Parameter(ObjectWithParameters parent, EParameterType type, string key, string description, string defaultValue, bool visible, string optionalAttributes)
        {
            Parent = parent;
            Type = type;
            Key = key;
            Description = description;
            // Goes through the Value setter, which stores defaultValue as given; Path
            // normalization happens on the first read.
            Value = defaultValue;
            Visible = visible;
            OptionaAttributes = optionalAttributes;
        }
        /// <summary>
        /// When collected, detaches this parameter's handler from Controller's
        /// ControllerValueChanged if Controller is set; a new delegate for the same method and
        /// target compares equal, so the removal matches.
        /// </summary>
        ~Parameter()
        {
            if (Controller != null)
                Controller.ControllerValueChanged -= new EventHandler(myControllerValueChanged);
        }
        /// <summary>
        /// Reads the attribute named Key; when it is missing, Value keeps its current content and
        /// false is returned.
        /// </summary>
        public virtual bool LoadSettings(ref XmlNode xmlNode)
        {
            bool isOk = true;
            if (xmlNode.Attributes[Key] != null)
                Value = xmlNode.Attributes[Key].InnerText;
            else
                isOk = false;

            return isOk;
        }
        public virtual void SaveSettings(ref XmlElement xmlElement)
        {
            xmlElement.SetAttribute(Key, Value);
        }
        public override string ToString()
        {
            return Key + ": " + Value;
        }
        public void SetValuesToController(IParameterController controller)
        {
            // Forwarding is off while Value is pushed into the control, so a change event the
            // control raises during SetValue is not passed on as ControllerValueChanged; Value is
            // then read back so it matches what the control holds, without touching ValueChanged.
            controllerEventsEnabled = false;
            controller.SetValue(Value);
            controllerEventsEnabled = true;
            Value = controller.GetValue();
        }
        public void GetValuesFromController(IParameterController controller)
        {
            string newValue = controller.GetValue();
            // ValueChanged only accumulates: once any read differs from Value it stays true, since
            // nothing here resets it.
            ValueChanged |= (newValue != Value);
            Value = newValue;
        }
        public string CheckValuesFromController(IParameterController controller)
        {
            return controller.CheckValue();
        }
        private bool controllerEventsEnabled = true;
        /// <summary>
        /// Handler attached to the control's ControllerValueChanged; it re-raises the change as
        /// this parameter's ControllerValueChanged unless SetValuesToController is pushing a value.
        /// </summary>
        protected void myControllerValueChanged(object sender, System.EventArgs e)
        {
            if (controllerEventsEnabled)
                OnControllerValueChanged(new ParameterEventArgs(this));
        }

        private ParameterEventHandler controllerValueChangedHandler;
        public event ParameterEventHandler ControllerValueChanged
        {
            add {
                ParameterEventHandler tmp = controllerValueChangedHandler;
                ParameterEventHandler tmp2;
                // Lock-free add: combine the snapshot with the new handler and store the result
                // only if the field still holds that snapshot; if another thread changed it,
                // CompareExchange returns the newer delegate and the loop retries with it. remove
                // works the same way with Delegate.Remove.
                do {
                    tmp2 = tmp;
                    
                    ParameterEventHandler tmp3 = (ParameterEventHandler)Delegate.Combine(tmp2, value);
                    tmp = System.Threading.Interlocked.CompareExchange<ParameterEventHandler>(ref controllerValueChangedHandler, tmp3, tmp2);
                }
                while (tmp != tmp2);
            }
            remove {
                ParameterEventHandler tmp = controllerValueChangedHandler;
                ParameterEventHandler tmp2;
                do {
                    tmp2 = tmp;
                    
                    ParameterEventHandler tmp3 = (ParameterEventHandler)Delegate.Remove(tmp2, value);
                    tmp = System.Threading.Interlocked.CompareExchange<ParameterEventHandler>(ref controllerValueChangedHandler, tmp3, tmp2);
                }
                while (tmp != tmp2);
            }
        }
        public void OnControllerValueChanged(ParameterEventArgs e)
        {
            if (controllerValueChangedHandler != null)
                controllerValueChangedHandler(this, e);
        }

        /// <summary>
        /// Filled once by CreateFullWindowsFormConrollerTypesList with one instance of each control
        /// class; the instances serve only to ask GetParameterType and to supply the class to
        /// instantiate.
        /// </summary>
        public static DynamicArray<IParameterController> FullWindowsFormConrollerTypesList = null;
        public virtual IParameterController CreateSpecificWindowsFormController()
        {
            return CreateSpecificWindowsFormController(Type);
        }
        public virtual IParameterController CreateWindowsFormsController()
        {
            IParameterController controller = this.CreateSpecificWindowsFormController();
            try
            {
                // With no control class registered for Type, or when the lookup failed, a plain
                // ParameterController_Text is used.
                if (controller == null)
                    controller = new ParameterController_Text();

                if (controller != null)
                {
                    controller.SetDescription(Description);
                    if (OptionaAttributes != "")
                        controller.SetOptionalAttributes(OptionaAttributes);
                    // Only visible parameters listen to their control, so changes in a hidden
                    // parameter's control raise no ControllerValueChanged.
                    if (Visible)
                        controller.ControllerValueChanged += new EventHandler(myControllerValueChanged);
                }
            }
            catch
            {
            }
            // Any exception while setting up the control is swallowed, and the control is returned
            // in whatever state it reached.
            return controller;
        }
        protected static void CreateFullWindowsFormConrollerTypesList()
        {
            // The scan runs only on the first call; assemblies loaded after that are never
            // scanned, because the list is then non-null.
            if (FullWindowsFormConrollerTypesList == null)
            {
                Type typeOfUserControl = typeof(UserControl);
                Type typeOfParameterController = typeof(IParameterController);
                FullWindowsFormConrollerTypesList = new DynamicArray<IParameterController>();
                foreach (Assembly _assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    object[] attributes = _assembly.GetCustomAttributes(typeof(DalneviaAttribute), true);
                    for (int i = 0; i < attributes.Length; i++)
                    {
                        DalneviaAttribute dalneviaAttribute = attributes[i] as DalneviaAttribute;
                        if (dalneviaAttribute != null)
                        {
                            if (dalneviaAttribute.Description == "action_with_parameters")
                            {
                                Type[] types = _assembly.GetTypes();
                                int typeCount = types.Length;
                                for (int j = 0; j < typeCount; j++)
                                {
                                    if (types[j].IsClass)
                                    {
                                        // A type qualifies when it is a class deriving from
                                        // UserControl and implementing IParameterController; it
                                        // needs a parameterless constructor, since
                                        // Activator.CreateInstance builds one instance of it here.
                                        if (types[j].IsSubclassOf(typeOfUserControl))
                                        {
                                            if (typeOfParameterController.IsAssignableFrom(types[j]))
                                            {
                                                IParameterController _controller = (IParameterController)Activator.CreateInstance(types[j]);
                                                FullWindowsFormConrollerTypesList.Add(_controller);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
		}
        public static IParameterController CreateSpecificWindowsFormController(EParameterType type)
        {
            CreateFullWindowsFormConrollerTypesList();
            IParameterController controller = null;
            try
            {
                // Returns a fresh instance of the first registered class whose prototype reports
                // the requested type, in assembly and type order; null when none matches or
                // creation throws.
                for(int count = FullWindowsFormConrollerTypesList.Count, i = 0;i<count;i++)
                {
                    if (type == FullWindowsFormConrollerTypesList[i].GetParameterType())
                    {
                        controller = (IParameterController)Activator.CreateInstance(FullWindowsFormConrollerTypesList[i].GetType());
                        break;
                    }
                }
            }
            catch
            {
            }
            return controller;
        }
        
        public static string OPTIONAL_PARAM__WIDTH = "width";
        public static string OPTIONAL_PARAM__HEIGHT = "height";
        public static string OPTIONAL_PARAM__MULTILINE = "multiline";
        public static string OPTIONAL_PARAM__ENUM = "enum";
        public static string OPTIONAL_PARAM__UNIT = "unit";
        public static string OPTIONAL_PARAM__MIN = "min";
        public static string OPTIONAL_PARAM__MAX = "max";

        public static string OPTIONAL_PARAM__BREAKFLOW = "breakflow";

        /// <summary>
        /// In a value made of '|'-joined sub-values, a '|' inside a sub-value is kept as %7C (and
        /// '%' as %25), so it is not taken for the separator.
        /// </summary>
        protected static string EscapeSubValue(string part)
        {
            return part == null ? null : part.Replace("%", "%25").Replace("|", "%7C");
        }
        /// <summary>
        /// Undoes EscapeSubValue in the opposite order, so the text "%7C" (escaped as "%257C")
        /// comes back as "%7C" and not as "|".
        /// </summary>
        protected static string UnescapeSubValue(string part)
        {
            return part == null ? null : part.Replace("%7C", "|").Replace("%25", "%");
        }
    }
    /// <summary>
    /// Value holds Server|Login|User|Password|Connection|Port, each part escaped by EscapeSubValue;
    /// the properties below read and rewrite single parts.
    /// </summary>
    public class Parameter_SMTP : Parameter
    {
        private const string VALUE_SEPARATOR = "|";
        private const int NUMBER_OF_SUB_VALUES = 6;
        private const int INDEX_Server = 0;
        private const int INDEX_Login = 1;
        private const int INDEX_User = 2;
        private const int INDEX_Password = 3;
        private const int INDEX_Connection = 4;
        private const int INDEX_Port = 5;
        public string Value_Server
        {
            get
            {
                return GetSubValue(INDEX_Server);
            }
            set
            {
                Value = SetSubValue(INDEX_Server, value);
            }
        }
        public bool Value_Login
        {
            get
            {
                int val = 0;
                // Any nonzero number means true; an empty or unparsable part means false.
                int.TryParse(GetSubValue(INDEX_Login), out val);
                return (val != 0);
            }
            set
            {
                if (value)
                    Value = SetSubValue(INDEX_Login, "1");
                else
                    Value = SetSubValue(INDEX_Login, "0");
            }
        }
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
        public ESMPT_ConnectionType Value_ConnectionType
        {
            get
            {
                int val = 0;
                // An empty or unparsable part gives the enum member whose value is 0.
                int.TryParse(GetSubValue(INDEX_Connection), out val);
                return (ESMPT_ConnectionType)val;
            }
            set
            {
                Value = SetSubValue(INDEX_Connection, "" + (int)value);
            }
        }
        public int Value_Port
        {
            get
            {
                int val = 0;
                int.TryParse(GetSubValue(INDEX_Port), out val);
                // 0, empty or unparsable text all read as 25.
                if (val == 0)
                    val = 25;
                return val;
            }
            set
            {
                Value = SetSubValue(INDEX_Port, "" + value);
            }
        }
        public Parameter_SMTP(ObjectWithParameters parent, EParameterType type, string key, string description, string defaultValue, bool visible, string optionalAttributes) :
            base(parent, type, key, description, defaultValue, visible, optionalAttributes)
        {
        }
        private string[] GetValues()
        {
            string[] parts = Value.Split(VALUE_SEPARATOR.ToCharArray());
            // Anything but exactly six parts, an empty Value included, is replaced by six null
            // parts, so one setter call on "" yields for example "mail|||||" and any other parts
            // present are dropped.
            if (parts.Length != NUMBER_OF_SUB_VALUES)
                parts = new string[NUMBER_OF_SUB_VALUES];
            for (int count = 0; count < parts.Length; count++) parts[count] = UnescapeSubValue(parts[count]);
            return parts;
        }
        /// <summary>
        /// Escapes each part and joins them with '|'; null parts add nothing, since appending null
        /// to a string adds no text.
        /// </summary>
        private string CompactSubValues(string[] parts)
        {
            string compactedValue = "";
            for (int count = 0; count < parts.Length; count++)
            {
                if (count != 0)
                    compactedValue += VALUE_SEPARATOR;
                compactedValue += EscapeSubValue(parts[count]);
            }
            return compactedValue;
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
        public override bool LoadSettings(ref XmlNode xmlNode)
        {
            bool isOk = true;
            // Settings come only from a child element named Key, so Value is emptied first and
            // nothing is read from xmlNode's own attributes.
            Value = ""; //remove SMTP from main node
            if (xmlNode.HasChildNodes)
            {
                for (int count = 0; count < xmlNode.ChildNodes.Count; count++)
                {
                    XmlNode child = xmlNode.ChildNodes[count];
                    // Only the first child named Key is used, as the break below ends the search;
                    // each attribute present overwrites its part and the others stay empty.
                    if (child.Name == Key)
                    {
                        if (child.Attributes["Server"] != null)
                            Value_Server = child.Attributes["Server"].InnerText;

                        if (child.Attributes["Login"] != null)
                            Value_Login = (child.Attributes["Login"].InnerText != "0");

                        if (child.Attributes["User"] != null)
                            Value_User = child.Attributes["User"].InnerText;

                        if (child.Attributes["Password"] != null)
                        {
                            string codedPassword = child.Attributes["Password"].InnerText;
                            // SaveSettings puts four random digits before the password, so after a
                            // passing CheckCode the first four decoded characters are dropped; a
                            // failing check leaves the password empty.
                            if (SFKManager.CheckCode(codedPassword))
                                Value_Password = SFKManager.Decode(codedPassword).Substring(4);
                            else
                                Value_Password = "";
                        }
                        if (child.Attributes["Port"] != null)
                        {
                            int port = 0;
                            int.TryParse(child.Attributes["Port"].InnerText, out port);
                            // Ports of 0 or less, or unparsable text, are skipped, leaving the
                            // part empty so Value_Port reads 25.
                            if (port > 0)
                                Value_Port = port;
                        }
                        if (child.Attributes["Connection"] != null)
                        {
                            int connection = 0;
                            int.TryParse(child.Attributes["Connection"].InnerText, out connection);
                            // Only SSL is kept as read; any other number, an unknown one included,
                            // is stored as Normal.
                            switch ((ESMPT_ConnectionType)connection)
                            {
                                case ESMPT_ConnectionType.SSL:
                                    Value_ConnectionType = ESMPT_ConnectionType.SSL;
                                    break;
                                case ESMPT_ConnectionType.Normal:
                                default:
                                    Value_ConnectionType = ESMPT_ConnectionType.Normal;
                                    break;
                            }
                        }
                        break;
                    }
                }
            }
            // Value stays empty only when no child named Key was found or it had none of these
            // attributes, since setting any part writes all six.
            if (Value == "")
                isOk = false;
            return isOk;
        }
        public override void SaveSettings(ref XmlElement xmlElement)
        {
            // Writes a new child element named Key with no namespace instead of an attribute,
            // which is what LoadSettings looks for.
            XmlElement child = xmlElement.OwnerDocument.CreateElement("", Key, "");

            child.SetAttribute("Server", Value_Server);
            child.SetAttribute("Login", (Value_Login ? "1" : "0"));
            child.SetAttribute("User", Value_User);
            // Four random digits from 0 to 8 go in front of the password before encoding, so
            // saving the same password twice need not give the same text; LoadSettings drops them
            // after decoding.
            child.SetAttribute("Password", SFKManager.Encode("" + RandomStatic.Next(0, 9) + RandomStatic.Next(0, 9) + RandomStatic.Next(0, 9) + RandomStatic.Next(0, 9) + Value_Password, SFKManager.CodingType.ConvoXORT30));
            child.SetAttribute("Port", "" + Value_Port);
            child.SetAttribute("Connection", "" + (int)Value_ConnectionType);

            xmlElement.AppendChild(child);//Server|Login|User|Password|Connection|Port
        }
    }
    public class Parameter_Password : Parameter
    {
        public Parameter_Password(ObjectWithParameters parent, EParameterType type, string key, string description, string defaultValue, bool visible, string optionalAttributes) :
            base(parent, type, key, description, defaultValue, visible, optionalAttributes)
        {
        }
        public override bool LoadSettings(ref XmlNode xmlNode)
        {
            bool isOk = true;
            
            if (xmlNode.Attributes[Key] != null)
            {
                string codedPassword = xmlNode.Attributes[Key].InnerText;
                // As in Parameter_SMTP, the four digits put in front by SaveSettings are dropped
                // after decoding; a failed check empties Value and returns false, while a missing
                // attribute returns false and keeps Value.
                if (SFKManager.CheckCode(codedPassword))
                    Value = SFKManager.Decode(codedPassword).Substring(4);
                else
                {
                    Value = "";
                    isOk = false;
                }
            }
            else
                isOk = false;
            
            return isOk;
        }
        public override void SaveSettings(ref XmlElement xmlElement)
        {
            // Same scheme as Parameter_SMTP.SaveSettings: four random digits before Value, then
            // SFKManager encoding, stored in the attribute named Key.
            xmlElement.SetAttribute(Key, SFKManager.Encode("" + RandomStatic.Next(0, 9) + RandomStatic.Next(0, 9) + RandomStatic.Next(0, 9) + RandomStatic.Next(0, 9) + Value, SFKManager.CodingType.ConvoXORT30));
        }
    }
}
