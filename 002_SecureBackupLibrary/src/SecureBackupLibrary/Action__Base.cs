/*
 * Base for the actions a backup task runs. Each action keeps its settings as parameters, reads and
 * writes them to XML, and runs as a BackgroundWorker DoWork handler. The first construction of any
 * action scans the loaded assemblies and builds one shared, sorted list of sample instances, one
 * per action type. CreateSpecificAction uses that list to turn the Type attribute written by
 * SaveSettings back into a new action of the matching class. While it runs, an action sends its
 * logs to its parent Task and calls TestAborting to stop early.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using Dalnevia.Collections.Generic;
using System.Reflection;

namespace SecureBackupLibrary
{
    public abstract class Action__Base : ObjectWithParameters, ICloneable
    {
        /// <summary>
        /// Shared by all actions and built once: one sample instance per action type, each with a
        /// null Parent. It is used only to look up types and descriptions.
        /// </summary>
        public static DynamicArray<Action__Base> FullActionTypesList = null;
        public Task Parent = null;

        protected Action__Base(Task parent)
        {
            Parent = parent;
            // This runs for every action, including the samples built while the list is filled.
            // The list is assigned before any sample is created, so those nested calls return at
            // once.
            CreateFullActionTypesList();
        }
        
        /// <summary>
        /// Every parameter is asked to load, even after one fails, because &amp;= never skips the
        /// call. The result is true only if all succeed, and also when there are no parameters.
        /// </summary>
        public bool LoadSettings(ref System.Xml.XmlNode xmlNode)
        {
            bool result = true;
            for (int i = 0; i < Parameters.Count; i++ )
            {
                result &= Parameters[i].LoadSettings(ref xmlNode);
            }
            return result;
        }
        public void SaveSettings(ref System.Xml.XmlElement xmlElement)
        {
            // CreateSpecificAction reads this attribute to pick the class when the settings are
            // loaded again.
            xmlElement.SetAttribute("Type", GetActionType());
            for (int i = 0; i < Parameters.Count; i++)
            {
                Parameters[i].SaveSettings(ref xmlElement);
            }
        }

        public void AddLog(Log log)
        {
            Parent.LogList.Add(log);
            // Summary-level logs also go into the LastResult parameter, so the latest summary is
            // saved with the action's settings.
            if (log.Detail == ELogLevel_Detail.Summary)
                this[PARAM_LAST_RESULT].Value = log.ToString();
        }
        public abstract string GetActionDescription();
        public abstract string GetActionType();
        public abstract void Execute(object sender, System.ComponentModel.DoWorkEventArgs e);

        
        public bool TestAborting(System.ComponentModel.BackgroundWorker bw)
        {
            // The speed-limit pause runs before the checks, so each poll can also throttle the
            // work. Either an abort on the task or a cancellation on the worker stops it.
            Parent.SleepWithSpeedLimit();
            if (Parent.Aborted) return true;
            else
                return bw.CancellationPending;
        }



        public static void CreateFullActionTypesList()
        {
            if (FullActionTypesList == null)
            {   //inizializzo la lista full delle azioni che posso svolgere e ottengo i parametri
                Type actionType = typeof(Action__Base);
                FullActionTypesList = new DynamicArray<Action__Base>();
                Assembly[] assemblies = System.AppDomain.CurrentDomain.GetAssemblies();
                foreach (Assembly a in assemblies)
                {
                    // Only assemblies carrying this attribute with the Description
                    // "action_with_parameters" are searched for action classes.
                    object[] attrs = a.GetCustomAttributes(typeof(DalneviaAttribute), true);
                    for (int j = 0; j < attrs.Length; j++)
                    {
                        DalneviaAttribute sAttrs = attrs[j] as DalneviaAttribute;
                        if (sAttrs != null)
                            if (sAttrs.Description == "action_with_parameters")
                            {
                                Type[] types = a.GetTypes();
                                int cntTypes = types.Length;
                                for (int cT = 0; cT < cntTypes; cT++)
                                {
                                    if (types[cT].IsClass)
                                        if (types[cT].IsSubclassOf(actionType))
                                        {
                                            object[] parent = new object[1];
                                            // The sample gets a one-element argument array holding
                                            // null, so every action class needs a constructor with
                                            // one parameter that accepts a null Task.
                                            Action__Base t = (Action__Base)Activator.CreateInstance(types[cT], parent);
                                            FullActionTypesList.Add(t);
                                            
                                        }
                                }
                            }
                    }
                }
                // The list is kept in description order, so anything that walks it, such as a list
                // shown to the user, sees that order.
                FullActionTypesList.Sort(new ActionSorter());
            }
        }
        private class ActionSorter : IComparer<Action__Base>
        {
            public int Compare(Action__Base x, Action__Base y)
            {
                // string.CompareTo compares by the current culture.
                return x.GetActionDescription().CompareTo(y.GetActionDescription());
            }
        }


        /// <summary>
        /// Returns null when the node has no Type attribute or when no known action reports that
        /// type. If more than one matches, the first in description order wins. The new instance is
        /// a fresh object of the sample's class with the given parent.
        /// </summary>
        public static Action__Base CreateSpecificAction(ref XmlNode xmlNodeWithActionType, Task parent)
        {
            if (xmlNodeWithActionType.Attributes["Type"] != null)
            {
                CreateFullActionTypesList();

                Action__Base actionOut = null;
                //get the action type
                string actionTypeString = xmlNodeWithActionType.Attributes["Type"].InnerText;

                for (int j = FullActionTypesList.Count,i=0; i < j; i++)
                {
                    if (actionTypeString == FullActionTypesList[i].GetActionType())
                    {
                        object[] PAR=new object[1];
                        PAR[0] = parent;
                        actionOut = (Action__Base)Activator.CreateInstance(FullActionTypesList[i].GetType(),PAR);
                        break;
                    }
                }
                return actionOut;
            }
            return null;
        }

        public object Clone()
        {
            Type t = this.GetType();
            Action__Base copy = (Action__Base)Activator.CreateInstance(t,this.Parent);
            // The copy is detached from any task.
            copy.Parent = null;
            // The constructor's own parameters are dropped, and each cloned parameter is pointed
            // back at the copy. The Class parameter then comes from the clone list.
            copy.Parameters.Clear();
            for (int i = 0; i < this.Parameters.Count; i++)
            {
                copy.Parameters.Add((Parameter)this.Parameters[i].Clone());
                copy.Parameters[i].Parent = copy;
            }
            copy.Classes.Clear();
            for (int i = 0; i < this.Classes.Count; i++)
                copy.Classes.Add((String)this.Classes[i].Clone());
            // This must come after the parameters are copied, because the setter writes to the
            // copy's Class parameter.
            copy.CurrentClass = this.CurrentClass;
            
            return copy;
        }
    }
}
