/*
 * Adds a DateTime view over a text parameter: reading parses Value and yields DateTime.MinValue
 * when parsing fails, and writing stores the sortable s format.
 */
using System;

namespace SecureBackupLibrary
{
  public class Parameter_DateTime : Parameter
  {
    public DateTime Value_DateTime
    {
      get
      {
        DateTime ret = DateTime.MinValue;

        DateTime.TryParse(this.Value, out ret);

        return ret;
      }
      set
      {
        this.Value = value.ToString("s");
      }
    }

    public Parameter_DateTime(ObjectWithParameters parent, EParameterType type, string key, string description, string defaultValue, bool visible, string optionalAttributes)
      : base(parent, type, key, description, defaultValue, visible, optionalAttributes)
    {
    }
  }
}
