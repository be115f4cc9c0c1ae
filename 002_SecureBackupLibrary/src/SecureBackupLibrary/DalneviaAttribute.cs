using System;

// Action types and parameter controllers are found only in assemblies that carry this mark.
[assembly: SecureBackupLibrary.Dalnevia("action_with_parameters")]

namespace SecureBackupLibrary
{
    /// <summary>
    /// Marks an assembly whose types are scanned, by Description, for actions and controllers.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DalneviaAttribute : Attribute
    {
        public string Description;

        public DalneviaAttribute(string description)
        {
            Description = description;
        }
    }
}
