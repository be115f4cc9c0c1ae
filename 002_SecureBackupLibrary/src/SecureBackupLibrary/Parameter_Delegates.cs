/*
 * Delegate and event-argument type that carry a single Parameter to handlers of parameter
 * controller-change events.
 */
using System;

namespace SecureBackupLibrary
{
    public delegate void ParameterEventHandler(object sender, ParameterEventArgs e);

    public class ParameterEventArgs : EventArgs
    {
        public Parameter Parameter = null;
        public ParameterEventArgs(Parameter parameter)
        {
            this.Parameter = parameter;
        }
    }
}
