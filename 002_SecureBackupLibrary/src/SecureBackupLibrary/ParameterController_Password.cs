using System;
using System.Windows.Forms;

namespace SecureBackupLibrary
{
    /// <summary>
    /// Controlla l'inserimento di un parametro di tipo password che viene immesso dall'utente
    /// </summary>
    public partial class ParameterController_Password : ParameterController_Text
    {
        public const EParameterType ParameterType = EParameterType.Password;


        public ParameterController_Password()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The password is trimmed, unlike the text value, so leading and trailing spaces are never
        /// stored.
        /// </summary>
        public override string GetValue()
        {
            return txtText.Text.Trim();
        }

        public override EParameterType GetParameterType()
        {
            return EParameterType.Password;
        }
    }
}
