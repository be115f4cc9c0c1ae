/*
 * A schedule editor with five groups (minutes, hours, days of month, months, weekdays), each
 * offering an "all" radio button or a multi-select list. GetValue turns the radio and list state
 * into integer arrays on a throwaway Parameter_Schedule and returns that object's Value string.
 * SetValue goes the other way: it assigns the string to Value and copies the parsed arrays back
 * into the controls. Any radio or list change raises ControllerValueChanged.
 */
using System;
using System.Windows.Forms;

using Dalnevia.Collections.Generic;

namespace SecureBackupLibrary
{
    public partial class ParameterController_Schedule : UserControl, IParameterController
    {
        public const EParameterType ParameterType = EParameterType.Schedule;

        //
        // Main
        //
        public ParameterController_Schedule()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Performs no check and returns an empty string for every state of the controls.
        /// </summary>
        public string CheckValue()
        {
            return "";
        }
        public string GetValue()
        {
            Parameter_Schedule schedule = new Parameter_Schedule(null, EParameterType.Schedule, "", "", "", false, "");

            // A one-element array holding -1 stands for "all". SetValue tests for exactly this
            // shape.
            if (optMinutes_All.Checked)
                schedule.Value_Minutes = new int[] { -1 };
            else
            {
                // List indices are stored as-is because minute item 0 is "0", so selecting "15"
                // stores 15. With "selected" chosen but nothing picked, the array is empty rather
                // than the -1 sentinel.
                DynamicArray<int> selection = new DynamicArray<int>();
                for (int i = 0; i < lstMinutes.SelectedIndices.Count; i++)
                    selection.Add(lstMinutes.SelectedIndices[i]);
                schedule.Value_Minutes = selection.ToArray();
            }

            if (optHours_All.Checked)
                schedule.Value_Hours = new int[] { -1 };
            else
            {
                DynamicArray<int> selection = new DynamicArray<int>();
                for (int i = 0; i < lstHours.SelectedIndices.Count; i++)
                    selection.Add(lstHours.SelectedIndices[i]);
                schedule.Value_Hours = selection.ToArray();
            }

            if (optDays_All.Checked)
                schedule.Value_Days = new int[] { -1 };
            else
            {
                // The days list starts at "1", so each index is shifted up by one. Picking "1"
                // (index 0) stores 1 and "31" (index 30) stores 31.
                DynamicArray<int> selection = new DynamicArray<int>();
                for (int i = 0; i < lstDays.SelectedIndices.Count; i++)
                    selection.Add(lstDays.SelectedIndices[i] + 1);
                schedule.Value_Days = selection.ToArray();
            }

            if (optMonths_All.Checked)
                schedule.Value_Months = new int[] { -1 };
            else
            {
                // Months use the same +1 shift: "Gen" at index 0 stores 1 and "Dic" at index 11
                // stores 12.
                DynamicArray<int> selection = new DynamicArray<int>();
                for (int i = 0; i < lstMonths.SelectedIndices.Count; i++)
                    selection.Add(lstMonths.SelectedIndices[i] + 1);
                schedule.Value_Months = selection.ToArray();
            }

            if (optWeekdays_All.Checked)
                schedule.Value_WeekDays = new int[] { -1 };
            else
            {
                // Weekdays run Monday first, so "Lunedì" stores 1 and "Domenica" stores 7.
                DynamicArray<int> selection = new DynamicArray<int>();
                for (int i = 0; i < lstWeekdays.SelectedIndices.Count; i++)
                    selection.Add(lstWeekdays.SelectedIndices[i] + 1);
                schedule.Value_WeekDays = selection.ToArray();
            }

            return schedule.Value;
        }
        public void SetValue(string value)
        {
            // The string is parsed by assigning it to Value, and the per-field arrays are then
            // read back.
            Parameter_Schedule schedule = new Parameter_Schedule(null, EParameterType.Schedule, "", "", "", false, "");
            schedule.Value = value;

            // Set minutes
            int[] VMinutes = schedule.Value_Minutes;
            // Only the exact array [-1] selects "all". Any other array, including an empty one,
            // takes the selection path.
            if (VMinutes.Length == 1 && VMinutes[0] == -1)
                optMinutes_All.Checked = true;
            else
            {
                // Checking this radio fires opt_CheckedChanged, which enables the list before
                // items are selected.
                optMinutes_Selected.Checked = true;
                // Clears any selection left by an earlier SetValue, so only the incoming values
                // end up selected.
                lstMinutes.SelectedIndex = -1;
                // If an entry is out of range for the list, SetSelected throws and the empty catch
                // ends the loop. Entries after it stay unselected. Each successful SetSelected
                // raises SelectedIndexChanged, and so ControllerValueChanged.
                try
                {
                    for (int i = 0; i < VMinutes.Length; i++)
                        lstMinutes.SetSelected(VMinutes[i], true);
                }
                catch
                {
                }
            }

            // Set hours
            int[] VHours = schedule.Value_Hours;
            if (VHours.Length == 1 && VHours[0] == -1)
                optHours_All.Checked = true;
            else
            {
                optHours_Selected.Checked = true;
                lstHours.SelectedIndex = -1;
                try
                {
                    for (int i = 0; i < VHours.Length; i++)
                        lstHours.SetSelected(VHours[i], true);
                }
                catch
                {
                }                
            }

            // Set days
            int[] VDays = schedule.Value_Days;
            if (VDays.Length == 1 && VDays[0] == -1)
                optDays_All.Checked = true;
            else
            {
                optDays_Selected.Checked = true;
                lstDays.SelectedIndex = -1;
                try
                {
                    // Stored days are 1-based, so subtracting one maps day 1 back to list index 0,
                    // mirroring GetValue.
                    for (int i = 0; i < VDays.Length; i++)
                        lstDays.SetSelected(VDays[i] - 1, true);
                }
                catch
                {
                }
            }

            // Set months
            int[] VMonths = schedule.Value_Months;
            if (VMonths.Length == 1 && VMonths[0] == -1)
                optMonths_All.Checked = true;
            else
            {
                optMonths_Selected.Checked = true;
                lstMonths.SelectedIndex = -1;
                try
                {
                    for (int i = 0; i < VMonths.Length; i++)
                        lstMonths.SetSelected(VMonths[i] - 1, true);
                }
                catch
                {
                }
            }

            // Set weekdays
            int[] VWeekdays = schedule.Value_WeekDays;
            if (VWeekdays.Length == 1 && VWeekdays[0] == -1)
                optWeekdays_All.Checked = true;
            else
            {
                optWeekdays_Selected.Checked = true;
                lstWeekdays.SelectedIndex = -1;
                try
                {
                    for (int i = 0; i < VWeekdays.Length; i++)
                        lstWeekdays.SetSelected(VWeekdays[i] - 1, true);
                }
                catch
                {
                }
            }
        }
        public void SetDescription(string description)
        {
            lblTitle.Text = description;
        }
        /// <summary>
        /// Takes no attributes; the argument is ignored.
        /// </summary>
        public void SetOptionalAttributes(string attributes)
        {
        }
        public EParameterType GetParameterType()
        {
            return ParameterType;
        }

        //
        // Events
        //
        private EventHandler m_ControllerValueChanged;
        /// <summary>
        /// The add and remove accessors update the delegate field without a lock. Each one reads
        /// the current delegate, builds the combined or reduced delegate, and stores it only if the
        /// field still holds the value that was read. Otherwise it retries with the newer value, so
        /// concurrent subscribers never overwrite each other.
        /// </summary>
        public event EventHandler ControllerValueChanged
        {
            add
            {
                EventHandler handler;
                EventHandler eventHandler = m_ControllerValueChanged;
                do
                {
                    handler = eventHandler;
                    EventHandler handler2 = (EventHandler)Delegate.Combine(handler, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref m_ControllerValueChanged, handler2, handler);
                }
                while (eventHandler != handler);
            }
            remove
            {
                EventHandler handler;
                EventHandler eventHandler = m_ControllerValueChanged;
                do
                {
                    handler = eventHandler;
                    EventHandler handler2 = (EventHandler)Delegate.Remove(handler, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref m_ControllerValueChanged, handler2, handler);
                }
                while (eventHandler != handler);
            }
        }
        /// <summary>
        /// Raised only when at least one handler is attached.
        /// </summary>
        protected void OnControllerValueChanged(EventArgs e)
        {
            if (m_ControllerValueChanged != null)
                m_ControllerValueChanged(this, e);
        }
        private void ctr_Changed(object sender, EventArgs e)
        {
            OnControllerValueChanged(new EventArgs());
        }
        /// <summary>
        /// All ten radio buttons share this handler, which recomputes every list's Enabled state
        /// from the current radios. Switching options unchecks one radio and checks another, so
        /// this runs, and the change event fires, twice per switch.
        /// </summary>
        private void opt_CheckedChanged(object sender, EventArgs e)
        {
            lstMinutes.Enabled = optMinutes_Selected.Checked;
            lstHours.Enabled = optHours_Selected.Checked;
            lstDays.Enabled = optDays_Selected.Checked;
            lstMonths.Enabled = optMonths_Selected.Checked;
            lstWeekdays.Enabled = optWeekdays_Selected.Checked;

            ctr_Changed(sender, e);
        }
    }
}
