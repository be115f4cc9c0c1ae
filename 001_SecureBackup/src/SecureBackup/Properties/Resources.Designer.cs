namespace SecureBackup.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SecureBackup.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap ICO_Settings {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("ICO_Settings", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap ICO_Save {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("ICO_Save", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap ICO_Exit {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("ICO_Exit", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap ICO_About {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("ICO_About", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap ICO_Task_Add {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("ICO_Task_Add", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap ICO_Task_Copy {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("ICO_Task_Copy", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap ICO_Task_Remove {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("ICO_Task_Remove", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap ICO_Task_Execute {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("ICO_Task_Execute", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap ICO_Task_Abort {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("ICO_Task_Abort", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap ICO_Action_Add {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("ICO_Action_Add", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap ICO_Action_Copy {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("ICO_Action_Copy", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap ICO_Action_Up {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("ICO_Action_Up", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap ICO_Action_Down {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("ICO_Action_Down", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap ICO_Action_Remove {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("ICO_Action_Remove", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap ICO_Service_Stop {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("ICO_Service_Stop", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap ICO_Service_Start {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("ICO_Service_Start", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap plus_task {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("plus_task", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap minus_task {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("minus_task", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap action {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("action", resourceCulture)));
            }
        }

        internal static System.Drawing.Icon IconaPrincipale {
            get {
                return ((System.Drawing.Icon)(ResourceManager.GetObject("IconaPrincipale", resourceCulture)));
            }
        }
    }
}
