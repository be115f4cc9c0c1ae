/*
 * Holds a keyed list of parameters and ties each one to a WinForms controller for editing. Every
 * object starts with the LastResult and Class parameters. Parameters tagged "class:" in their
 * options are grouped into view classes, which the user switches between with links. The usual
 * order is CreateWindowsFormsControllers, then PlaceWindowsFormControllers, then
 * SetValuesToControllers, and later CheckValuesFromControllers and GetValuesFromControllers. Value
 * changes from the LastResult parameter are passed on through this object's own
 * ControllerValueChanged event.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Dalnevia.Collections.Generic;

namespace SecureBackupLibrary
{
    public class ObjectWithParameters
    {
        public DynamicArray<Parameter> Parameters = new DynamicArray<Parameter>();
        public const string PARAM_CLASS_SIMPLE = "Semplice", PARAM_CLASS_ADVANCED = "Avanzata";
        public const string PARAM_LAST_RESULT = "LastResult";
        public const string PARAM_CURRENT_CLASS = "Class";
        /// <summary>
        /// The view class names collected from the parameters' options. They are rebuilt when
        /// controllers are created.
        /// </summary>
        public DynamicArray<string> Classes = new DynamicArray<string>();
        /// <summary>
        /// The selected view class is stored as the Class parameter's value, so it is saved and
        /// loaded like any other parameter. This relies on that parameter being in the list.
        /// </summary>
        public virtual string CurrentClass
        {
            get
            {
                return this[PARAM_CURRENT_CLASS].Value;
            }
            set
            {
                this[PARAM_CURRENT_CLASS].Value = value;
            }
        }

        public ObjectWithParameters()
        {
            Parameters.Add(new Parameter(this,EParameterType.Text, PARAM_LAST_RESULT, "Ultimo risultato", "",false, ""));
            Parameters.Add(new Parameter(this, EParameterType.Age, PARAM_CURRENT_CLASS, "", "",false, ""));
            this[PARAM_LAST_RESULT].ControllerValueChanged += new ParameterEventHandler(parameter_ControllerValueChanged);
        }

        ~ObjectWithParameters() // distructor
        {
            for (int i = 0; i < Parameters.Count; i++)
            {
                Parameter param=Parameters[i];
                if (param.Visible)
                    if (param.Controller != null)
                        param.ControllerValueChanged -= new ParameterEventHandler(parameter_ControllerValueChanged);
            }
        }

        /// <summary>
        /// A linear search by key. It returns the first match, or null when no parameter has that
        /// key.
        /// </summary>
        public Parameter this[string parameterKey]
        {
            get
            {
                if (Parameters != null)
                {
                    for (int i = 0; i < Parameters.Count; i++)
                    {
                        if (Parameters[i].Key == parameterKey)
                        {
                            return Parameters[i];
                        }
                    }
                }
                return null;
            }
        }

        public event ParameterEventHandler ControllerValueChanged;
        protected void OnControllerValueChanged(ParameterEventArgs e)
        {
            if (ControllerValueChanged != null) ControllerValueChanged(this, e);
        }
        /// <summary>
        /// Passes a parameter's change on, with the parameter's own event arguments, to whoever
        /// listens on this object.
        /// </summary>
        private void parameter_ControllerValueChanged(object sender, ParameterEventArgs e)
        {
            OnControllerValueChanged(e);
        }
        /// <summary>
        /// Only visible parameters that do not yet have a controller get one. Classes is cleared
        /// only when at least one new controller is made, so a second call with every controller
        /// already present keeps the previous list. Example: the options
        /// "class:Semplice|class:Avanzata" add both names. A name already in the list is skipped.
        /// </summary>
        public virtual void CreateWindowsFormsControllers()
        {
            bool classesCleared = false;

            for (int i = 0; i < Parameters.Count; i++)
            {
                Parameter parameter = Parameters[i];
                if (parameter.Visible)
                {
                    if (parameter.Controller == null)
                    {
                        parameter.Controller = parameter.CreateWindowsFormsController();
                        parameter.ControllerValueChanged += new ParameterEventHandler(parameter_ControllerValueChanged);

                        if (!classesCleared)
                        {
                            Classes.Clear();
                            classesCleared = true;
                        }
                        
                        //gestione visualizzazione avanzate
                        if (parameter.OptionaAttributes.Contains("class:") )
                        {
                            string[] opt = parameter.OptionaAttributes.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                            for (int j = 0; j < opt.Length; j++)
                            {
                                if (opt[j].StartsWith("class:"))
                                {
                                    // Skips the six characters of "class:" and keeps the name that
                                    // follows.
                                    string cl = opt[j].Substring(6);
                                    if (!Classes.Contains(cl)) Classes.Add(cl);
                                }
                            }
                        }                        
                    }
                }
            }
        }
        /// <summary>
        /// The shorter overloads use the parameter container for the class links as well, and clear
        /// the containers by default.
        /// </summary>
        public virtual void PlaceWindowsFormControllers(Control parentContainer)
        {
            PlaceWindowsFormControllers(parentContainer, true);
        }
        public virtual void PlaceWindowsFormControllers(Control parentContainer, Control classesContainer)
        {
            PlaceWindowsFormControllers(parentContainer, classesContainer, true);
        }
        public virtual void PlaceWindowsFormControllers(Control parentContainer, bool clearContainer)
        {
            PlaceWindowsFormControllers(parentContainer, parentContainer, clearContainer);
        }
        /// <summary>
        /// The class link bar must be a FlowLayoutPanel. Any failure in the first block, such as a
        /// failed cast, is written to SecureBackupLibrary.log in the working directory, and the
        /// placing of parameter controllers goes on anyway.
        /// </summary>
        public virtual void PlaceWindowsFormControllers(Control parentContainer, Control classesContainer, bool clearContainers)
        {
            try
            {
                if (clearContainers)
                {
                    parentContainer.Controls.Clear();
                    classesContainer.Controls.Clear();
                }

                if (Classes.Count > 0)
                {
                    FlowLayoutPanel panel = (FlowLayoutPanel)classesContainer;

                    System.Collections.ArrayList A = new System.Collections.ArrayList();

                    Label lbl = new Label();
                    lbl.Text = "Visualizzazione: ";
                    lbl.AutoSize = true;
                    // For a right-to-left flow, each item is put at the front of the list. The
                    // label and links then read in the same order as in a left-to-right flow.
                    if (panel.FlowDirection == FlowDirection.RightToLeft) A.Insert(0, lbl);
                    else A.Add(lbl);

                    for (int i = 0; i < Classes.Count; i++)
                    {
                        // With no class chosen yet, the first class becomes the current one.
                        if (i == 0 && CurrentClass == "") CurrentClass = Classes[i];

                        LinkLabel lnk = new LinkLabel();
                        lnk.Text = Classes[i];
                        lnk.AutoSize = true;

                        // The click handler takes the parameter container from the Tag, to re-run
                        // the separator check after the view changes.
                        lnk.Tag = parentContainer;//serve per validare il controllo color flow

                        lnk.Click += new EventHandler(classLink_Click);
                        if (lnk.Text == CurrentClass) lnk.Font = new System.Drawing.Font(lnk.Font, System.Drawing.FontStyle.Bold);

                        if (panel.FlowDirection == FlowDirection.RightToLeft) A.Insert(0, lnk);
                        else A.Add(lnk);

                        classesContainer.Controls.Add(lnk);
                    }

                    for (int i = 0; i < A.Count; i++)
                    {
                        panel.Controls.Add((Control)A[i]);
                        // A flow break follows the last element (the links plus one label).
                        if (i==A.Count -1 ) 
                            panel.SetFlowBreak((Control)A[i], true); 
                    }

                    classesContainer.Visible = true;

                }
                else
                {
                    classesContainer.Visible = false;
                    parentContainer.Visible = true;
                }
            }
            catch (Exception Error)
            {
                try
                {
                    System.IO.File.AppendAllText("SecureBackupLibrary.log", DateTime.Now + " Errore:" + Error.Message);// scrivo log di errore
                }
                catch { }                
            }


            // Controllers are added in parameter order. A class-tagged controller is hidden when
            // its whole option string does not contain the current class name, which is a plain
            // substring test.
            try
            {
                for (int i = 0; i < Parameters.Count; i++)
                {
                    Parameter p = Parameters[i];
                    if (p.Controller != null)
                        parentContainer.Controls.Add((UserControl)p.Controller);
                    string opt = p.OptionaAttributes;

                    if (opt.Contains(Parameter.OPTIONAL_PARAM__BREAKFLOW))
                    {
                        ((FlowLayoutPanel)parentContainer).SetFlowBreak((UserControl)p.Controller, true);
                    }
                        
                    if (opt.Contains("class:"))
                    {
                        if (!opt.Contains(CurrentClass) && p.Controller != null) (p.Controller as UserControl).Visible = false;

                    }
                }
            }
            catch (Exception Error)
            {
                System.IO.File.AppendAllText("SecureBackupLibrary.log", DateTime.Now + " Errore:" + Error.Message);// scrivo log di errore
            }

            // This runs last, once all visibility has been set, so separators match what is shown.
            Class_CheckBreakFlow(parentContainer);
        }

        /// <summary>
        /// Fills the controllers from the stored values. It needs CreateWindowsFormsControllers to
        /// have run first.
        /// </summary>
        public virtual void SetValuesToControllers()
        {
            for (int i = 0; i < Parameters.Count; i++)
            {
                Parameter parameter = Parameters[i];
                if (parameter.Visible)
                    if (parameter.Controller != null)
                        parameter.SetValuesToController(parameter.Controller);
            }
        }

        public virtual void GetValuesFromControllers()
        {
            for (int i = 0; i < Parameters.Count; i++)
            {
                Parameter parameter = Parameters[i];
                if (parameter.Visible)
                    if (parameter.Controller != null)
                        parameter.GetValuesFromController(parameter.Controller);
            }
        }

        /// <summary>
        /// Returns the first non-empty message from a visible controller, in parameter order. An
        /// empty string means every check passed.
        /// </summary>
        public virtual string CheckValuesFromControllers()
        {
            for (int i = 0; i < Parameters.Count; i++)
            {
                Parameter parameter = Parameters[i];
                if (parameter.Visible)
                    if (parameter.Controller != null)
                    {
                        string res = parameter.CheckValuesFromController(parameter.Controller);
                        if (res != "") return res;
                    }
            }
            return "";
        }
        
        /// <summary>
        /// Walks the controls in order. Those whose Tag equals the break-flow marker act as
        /// separators. A separator is shown only if some visible control came after the previous
        /// separator. Example: shown, separator, hidden, separator leaves the first separator shown
        /// and the second hidden. Separators themselves never count as visible content.
        /// </summary>
        private void Class_CheckBreakFlow(Control parentContainer)
        {
            bool visible = false;
            for (int i = 0; i < parentContainer.Controls.Count; i++)
            {
                Control Ctl = parentContainer.Controls[i];
                if (Ctl.Tag != null)
                {
                    if (Ctl.Tag.ToString() == Parameter.OPTIONAL_PARAM__BREAKFLOW)
                    {
                        //FlowBreak
                        Ctl.Visible = visible;
                        visible = false;
                        continue;
                    }
                }
                if (Ctl.Visible) visible = true;
            }
        }


        /// <summary>
        /// Makes the clicked link bold and the other links regular. It then shows only the
        /// class-tagged controllers whose options contain the link text, saves that text as
        /// CurrentClass, and fixes the separators.
        /// </summary>
        private void classLink_Click(object sender, EventArgs e)
        {
            LinkLabel L = (LinkLabel)sender;



            FlowLayoutPanel panel = null;
            if (L.Parent != null)
            {
                panel = (FlowLayoutPanel)L.Parent;
                for (int i = 0; i < panel.Controls.Count; i++)
                    if (panel.Controls[i] is LinkLabel)
                    {
                        if (panel.Controls[i] != L)
                        {
                            LinkLabel Lc = (LinkLabel)panel.Controls[i];
                            Lc.Font = new System.Drawing.Font(Lc.Font, System.Drawing.FontStyle.Regular);
                        }
                    }
            }
            L.Font = new System.Drawing.Font(L.Font, System.Drawing.FontStyle.Bold);


            for (int i = 0; i < Parameters.Count; i++)
            {
                Parameter p = Parameters[i];
                string opt = p.OptionaAttributes;

                if (opt.Contains("class:") && p.Controller != null)
                {
                    (p.Controller as UserControl).Visible = (opt.Contains(L.Text));
                }
            }

            CurrentClass = L.Text;

            if (L.Tag != null) Class_CheckBreakFlow((Control)L.Tag);
        }

        /// <summary>
        /// Reading this is true if any parameter has changed. Setting it writes the same flag to
        /// every parameter, for example false to mark all values as unchanged.
        /// </summary>
        public virtual bool ValuesChanged
        {
            get
            {
                for (int i = 0; i < Parameters.Count; i++)
                {
                    Parameter parameter = Parameters[i];
                    if (parameter.ValueChanged) return true;
                }
                return false;
            }
            set
            {
                for (int i = 0; i < Parameters.Count; i++)
                {
                    Parameter parameter = Parameters[i];
                    parameter.ValueChanged = value;
                }
            }
        }
    }
}
