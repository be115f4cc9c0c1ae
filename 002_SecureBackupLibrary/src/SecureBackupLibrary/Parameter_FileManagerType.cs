/*
 * Wraps a parameter whose value is a FileManagerType enum, stored in the base string Value as the
 * enum's integer text.
 */
namespace SecureBackupLibrary
{
    /// <summary>
    /// Parametro di tipo FileManagerType
    /// </summary>
    public class Parameter_FileManagerType : Parameter
    {
        #region === PROPERTIES ===

        public FileManagerType Value_FileManagerType 
        { 
            get
            {
                // Text that is empty or not numeric reads back as (FileManagerType)0, never as an
                // exception.
                int res = 0;
                int.TryParse(Value, out res);
                return (FileManagerType)res;
            }
            set
            {
                Value = ((int)value).ToString();
            }
        }

        #endregion

        #region === CONSTRUCTORS ===

        /// <summary>
        /// The default enum value is converted to its integer text before it reaches the base
        /// constructor.
        /// </summary>
        public Parameter_FileManagerType(ObjectWithParameters parent, EParameterType type, string key, string description, FileManagerType defaultValue, bool visible, string optionalAttributes) :
            base(parent, type, key, description, ((int)defaultValue).ToString(), visible, optionalAttributes) { }

        #endregion
    }
}
