/*
 * A settings control that shows, stores and renews a software licence held as a CLicenza object
 * together with a hardware reference string. SetValue unpacks a stored value into those two fields
 * and GetValue packs them back through Parameter_License, so the host can save them. The three
 * buttons replace the licence in three ways: a new request through a dialog, a renewal from the
 * licensing server, or an import from an encrypted file. Each successful path stores the new
 * licence, refreshes the label through ShowLicenzaCorrente and raises ControllerValueChanged so
 * the host knows the value changed.
 */
using System;
using System.Text;
using System.Net;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using Dalnevia.Utility;

namespace SecureBackupLibrary
{
    public partial class ParameterController_License : UserControl, IParameterController
    {
        public const EParameterType ParameterType = EParameterType.License;
        /// <summary>
        /// Starts as an empty licence, so GetValue and the label have an object to work with before
        /// SetValue is ever called; RequestLicense may replace it through its ref parameter.
        /// </summary>
        private Parameter_License.CLicenza LicenzaCorrente = new Parameter_License.CLicenza();
        /// <summary>
        /// Hardware reference stored next to the licence; it is passed by ref to the licence
        /// checks, so it can be rewritten by showing the licence as well as by the buttons.
        /// </summary>
        private string FastHDDReference = "";

        public ParameterController_License()
        {
            this.InitializeComponent();

        }

        #region IParameterController Members

        /// <summary>
        /// Returns an empty string for every state of the control; no field is checked here.
        /// </summary>
        public virtual string CheckValue()
        {
            string dataToCheck = "";
            return dataToCheck;
        }

        /// <summary>
        /// The Parameter_License object only packs the data: its parent is null, and it is filled
        /// with the licence XML and the hardware reference, and its combined Value string is
        /// returned.
        /// </summary>
        public virtual string GetValue()
        {
            Parameter_License parRoot = new Parameter_License(null, EParameterType.License);

            parRoot.Value_License = this.LicenzaCorrente.ToXML();
            parRoot.Value_FastHDDReference = FastHDDReference;

            return parRoot.Value;

        }

        /// <summary>
        /// Reverse of GetValue: the packed string is split through Parameter_License, a fresh
        /// licence is built from its XML part, and only after both fields are set is the label
        /// redrawn, because the display check reads both.
        /// </summary>
        public virtual void SetValue(string value)
        {
            Parameter_License parRoot = new Parameter_License(null, EParameterType.License);
            parRoot.Value = value;

            LicenzaCorrente = new Parameter_License.CLicenza(parRoot.Value_License);
            FastHDDReference = parRoot.Value_FastHDDReference;
            this.ShowLicenzaCorrente();
        }

        public virtual void SetDescription(string description)
        {
            this.groupBox.Text = description;
        }

        public virtual void SetOptionalAttributes(string attributes)
        {
        }

        public virtual EParameterType GetParameterType()
        {
            return EParameterType.License;
        }

        public event EventHandler ControllerValueChanged;

        /// <summary>
        /// The event is copied into no local before the call, so handlers are invoked directly on
        /// the current subscriber list; it is raised only after a successful licence change.
        /// </summary>
        protected virtual void OnControllerValueChanged(EventArgs e)
        {
            if (this.ControllerValueChanged != null)
                this.ControllerValueChanged(this, e);
        }

        #endregion

        #region Private Function

        /// <summary>
        /// Rebuilds the label from scratch each time: owner details first, then expiry and hardware
        /// checks, and a failure in either marks the licence as not valid.
        /// </summary>
        private void ShowLicenzaCorrente()
        {
            bool bNonValida = false;

            lblLicense.Text = "";

            //Intestatario
            lblLicense.Text += "Intestatario" + Environment.NewLine;
            lblLicense.Text += " " + this.LicenzaCorrente.RagioneSociale + Environment.NewLine;
            lblLicense.Text += " " + this.LicenzaCorrente.Indirizzo + Environment.NewLine;
            lblLicense.Text += " " + this.LicenzaCorrente.PartitaIVACodiceFiscale + Environment.NewLine;
            lblLicense.Text += " " + this.LicenzaCorrente.EMail + Environment.NewLine;

            //Licenza
            lblLicense.Text += Environment.NewLine;
            lblLicense.Text += "Licenza" + Environment.NewLine;

            // When the expiry check passes, the remaining days are shown with a leading minus,
            // e.g. an expiry 10 days after today shows "(-10 giorni)".
            if (this.LicenzaCorrente.VerificaLicenza_DataScadenza())
            {
                lblLicense.Text += " Scadenza: " + this.LicenzaCorrente.DataScadenza.ToShortDateString() + " (-" + (this.LicenzaCorrente.DataScadenza - DateTime.Today).TotalDays + " giorni)" + Environment.NewLine;
            }
            else
            {
                lblLicense.Text += " Scaduta il: " + this.LicenzaCorrente.DataScadenza.ToShortDateString() + Environment.NewLine;
                bNonValida = true;
            }

            // FastHDDReference is passed by ref, so this check can change the stored reference as
            // a side effect of merely displaying the licence.
            if (this.LicenzaCorrente.VerificaLicenza_Codice(ref FastHDDReference))
            {
                lblLicense.Text += " Codice HW: verificato" + Environment.NewLine;
            }
            else
            {
                lblLicense.Text += " Codice HW: non compatibile" + Environment.NewLine;
                bNonValida = true;
            }

            if (bNonValida)
            {
                // Replace acts on every occurrence of the word in the label text, and that
                // includes the section heading written above.
                lblLicense.Text = lblLicense.Text.Replace("Licenza", "Licenza NON VALIDA");
            }
        }

        /// <summary>
        /// Returns a status message; messages starting with "OK:" mean success, and only then has
        /// licenzaPresente been replaced or confirmed. It runs in three steps: an activation code
        /// check, a lookup of existing licences for the disk and program codes, and, if none
        /// matches, registration of a new trial licence.
        /// </summary>
        private string RequestLicense(string requestUrl, Parameter_License.CLicenza licenzaDaRichiedere, ref Parameter_License.CLicenza licenzaPresente)
        {
            XML tLicenza;
            string queryPost;
            string responseFromServer;


            ////////////////////////////////////////////////////////////////////////////////////////////
            //Se licenza di prova Registra la risposta dell'utente
            //Non chiede alcuna password, dovrebbe essere una prima registrazione
            ////////////////////////////////////////////////////////////////////////////////////////////
            if (licenzaDaRichiedere.CodiceAttivazione != "")
            {
                // Only when an activation code is given: the server is asked for records with that
                // code, and any response that contains the code means it was already used, which
                // stops the request.
                queryPost = "OP=GETXML" + "&PW=" + RequestLicense_CreaPassword(0) + "&ATT=" + licenzaDaRichiedere.CodiceAttivazione;

                responseFromServer = RequestLicense_GetHttpRequest(requestUrl, queryPost);
                if (responseFromServer == "")
                {
                    return "Procedura interrotta per errori";
                }
                else
                {
                    if (responseFromServer.Contains(licenzaDaRichiedere.CodiceAttivazione))
                    {
                        return "Impossibile riutilizzare più di una volta il codice di attivazione";
                    }
                }
            }

            ////////////////////////////////////////////////////////////////////////////////////////////
            //Query per la richiesta delle licenze Di un hard disk e del programma
            ////////////////////////////////////////////////////////////////////////////////////////////
            queryPost = "OP=GETXMLLIC" + "&PW=" + RequestLicense_CreaPassword(0) + "&HD=" + licenzaDaRichiedere.CodiceHDD + "&ID=" + licenzaDaRichiedere.CodiceProgramma;

            // Asks for every licence registered for this disk code and program code; an empty
            // response comes from any HTTP failure in RequestLicense_GetHttpRequest.
            responseFromServer = RequestLicense_GetHttpRequest(requestUrl, queryPost);
            if (responseFromServer == "")
            {
                return "Procedura interrotta per errori";
            }
            tLicenza = new XML(responseFromServer);

            //Verifica se la licenza ritornata corrisponde a quella richiesta
            tLicenza.XMLIter_Open("Licenza");
            tLicenza.XMLIter_MoveFirst();
            // The loop runs until XMLIter_EOF returns -1, checking each returned licence element
            // in turn.
            while (tLicenza.XMLIter_EOF() != -1)
            {

                XML licenzaInRisposta = new XML(tLicenza.XMLIter_GetItem());

                if (licenzaDaRichiedere.CodiceHDD == licenzaInRisposta.XML_Get("CodiceHD") &&
                    licenzaDaRichiedere.CodiceProgramma == licenzaInRisposta.XML_Get("CodiceProgramma"))
                {
                    // A matching server record with no activation code while one was supplied
                    // returns an empty string; callers treat that as non-OK and show it in the
                    // warning box.
                    if (licenzaInRisposta.XML_Get("CodiceAttivazione") == "" &&
                        licenzaDaRichiedere.CodiceAttivazione != "")
                    {
                        return "";
                    }
                    else
                    {
                        string licenzaENC = licenzaInRisposta.XML_Get("LicenzaENC");
                        // The encoded licence must pass SFKManager.CheckCode before it is decoded;
                        // otherwise the whole request ends with an error message.
                        if (Dalnevia.Security.SFK.SFKManager.CheckCode(licenzaENC))
                            licenzaENC = Dalnevia.Security.SFK.SFKManager.Decode(licenzaENC);
                        else
                            return "La licenza sul server è corrotta";


                        if (licenzaPresente != null)
                        {
                            DateTime dataMod;
                            if (!DateTime.TryParse(licenzaInRisposta.XML_GetDate("DataModifica"), out dataMod))
                                return "La Data di modifica è corrotta";
                            
                            // The server's modification date decides: newer replaces the local
                            // licence, same calendar day reports it as current, an older day is
                            // refused. Example: local date at 09:00 and server date at 15:00 on
                            // the same day takes the first branch and replaces it.
                            if (dataMod > licenzaPresente.DataModifica)
                            {
                                licenzaPresente = new Parameter_License.CLicenza(licenzaENC);
                                licenzaPresente.DataModifica = dataMod;
                                return "OK: Licenza aggiornata (" + dataMod.ToShortDateString() + ")";
                            }
                            else if (dataMod.Date == licenzaPresente.DataModifica.Date)
                            {
                                return "OK: La licenza è già aggiornata (" + dataMod.ToShortDateString() + ")";
                            }
                            else
                            {
                                return "Per il programma scelto era già stata registrata una licenza.";
                            }
                        }
                        else
                        {
                            // With no local licence to compare against, the server copy is taken
                            // without any date check.
                            licenzaPresente = new Parameter_License.CLicenza(licenzaENC);
                            return "OK: Licenza aggiornata.";
                        }
                    }
                }

                tLicenza.XMLIter_MoveNext();
            }

            ////////////////////////////////////////////////////////////////////////////////////////////
            //Se Non trova alcuna licenza per le richieste fatte, pertanto, deve rilasciare una prova 
            //del software e salvare il cliente/utente
            ////////////////////////////////////////////////////////////////////////////////////////////
            string date = DateTime.Today.Year.ToString();
            // Builds today as yyyymmdd: the month and day are padded by prefixing "00" and keeping
            // the last two characters, e.g. month 7 becomes "007" and then "07".
            string day = "00" + DateTime.Today.Month;
            day = day.Substring(day.Length - 2, 2);
            date = date + day;
            day = "00" + DateTime.Today.Day;
            day = day.Substring(day.Length - 2, 2);
            date = date + day;

            // Registers the requested licence as new: the request carries the disk and program
            // codes, activation code, the yyyymmdd date and the licence XML encoded with
            // SFKManager; the date also feeds the password.
            queryPost = "OP=UPD" + "&PW=" + RequestLicense_CreaPassword(int.Parse(date)) + "&HD=" + licenzaDaRichiedere.CodiceHDD + "&ID=" + licenzaDaRichiedere.CodiceProgramma +
                "&ATT=" + licenzaDaRichiedere.CodiceAttivazione + "&DAT=" + date + "&LIC=" + Dalnevia.Security.SFK.SFKManager.Encode(licenzaDaRichiedere.ToXML(), Dalnevia.Security.SFK.SFKManager.CodingType.ConvoXORT30);


            responseFromServer = RequestLicense_GetHttpRequest(requestUrl, queryPost);
            if (responseFromServer == "")
            {
                return "Errore durante la registrazione sul server.";
            }
            // On success the local licence becomes the same object that was requested; no server
            // copy is read back.
            licenzaPresente = licenzaDaRichiedere;
            return "OK: Nuova licenza di prova rilasciata";
        }

        /// <summary>
        /// Adds the event value to the current year and month as a yyyymm integer, multiplies by
        /// pi, strips both comma and dot so the decimal separator of any culture disappears, and
        /// keeps the last six characters of the digits.
        /// </summary>
        private string RequestLicense_CreaPassword(int intDataEvento)
        {
            int Alpha = DateTime.Now.Year * 100 + DateTime.Now.Month;
            double ooo = ((double)intDataEvento + (double)Alpha) * Math.PI;
            string outS = ooo.ToString();
            outS = outS.Replace(",", "");
            outS = outS.Replace(".", "");
            outS = outS.Substring(outS.Length - 6);
            return outS;
        }
        /// <summary>
        /// Sends the query as a GET by appending it to the URL after "?"; every exception from
        /// GetResponse becomes an empty string, which the callers read as failure.
        /// </summary>
        private string RequestLicense_GetHttpRequest(string url, string queryString)
        {

            Encoding enc = Encoding.GetEncoding("utf-8");


            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url + "?" + queryString);
            req.Method = "GET";
            req.UserAgent = "Dalnevia SecureBackup Robot";



            HttpWebResponse resp;
            try
            {
                resp = (HttpWebResponse)req.GetResponse();
            }
            catch
            {
                return "";
            }

            System.IO.Stream streamResp = resp.GetResponseStream();
            System.IO.StreamReader streamReader = new System.IO.StreamReader(streamResp, enc);

            string Htmlstr = "";
            string strResult = "";
            // Lines are joined with no separator, so line breaks in the response body are dropped
            // before the XML is parsed.
            while ((Htmlstr = streamReader.ReadLine()) != null)
            {
                strResult = strResult + Htmlstr;
            }

            return strResult;

        }

        #endregion

        #region UI

        /// <summary>
        /// The dialog starts from the current licence; the returned one gets the current time as
        /// activation, modification and request date and an expiry two months from today before
        /// being sent.
        /// </summary>
        private void btnNewLicense_Click(object sender, EventArgs e)
        {
            License_Request frm = new License_Request();
            frm.SetLicenza(LicenzaCorrente);
            if (frm.ShowDialog() == DialogResult.OK)
            {
                Parameter_License.CLicenza licenzaDaRichiedere = frm.GetLicenza();
                if (licenzaDaRichiedere != null)
                {
                    licenzaDaRichiedere.DataAttivazione = DateTime.Now;
                    licenzaDaRichiedere.DataModifica = DateTime.Now;
                    licenzaDaRichiedere.DataRichiesta = DateTime.Now;
                    licenzaDaRichiedere.DataScadenza = DateTime.Today.AddMonths(2);
                    licenzaDaRichiedere.Operazione = "FineDemo";

                    // The current licence is passed by ref, so a successful request replaces it in
                    // the field directly.
                    string outStatus = RequestLicense("http://www.licensing.example/services/licenze.aspx", licenzaDaRichiedere, ref this.LicenzaCorrente);

                    Parameter_License.CLicenza.HWType tHDD = Parameter_License.CLicenza.HWType.unknown;
                    if (outStatus.StartsWith("OK:"))
                    {
                        tHDD = Parameter_License.CLicenza.HWType.unknown;
                        // The hardware type is taken from the suffix of the new disk code; the
                        // stored reference changes only when that type is recognised, otherwise
                        // the previous one is kept.
                        tHDD = Parameter_License.CLicenza.HWType_Suffix(LicenzaCorrente.CodiceHDD);
                        if (tHDD != Parameter_License.CLicenza.HWType.unknown)
                            FastHDDReference = Parameter_License.CLicenza.ConvertHWType(tHDD);

                        this.ShowLicenzaCorrente();
                        this.OnControllerValueChanged(new EventArgs());
                        // Substring(3) removes the "OK:" prefix before the message is shown.
                        MessageBox.Show(outStatus.Substring(3).Trim(), "Licenza", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                        MessageBox.Show(outStatus, "Licenza", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// The same licence object is both the request and the current licence, so the server copy
        /// replaces it only when its modification date is newer.
        /// </summary>
        private void btnUpdateLicense_Click(object sender, EventArgs e)
        {
            //'Costruisce la nuova richiesta e verifica in rete
            string outStatus = RequestLicense("http://www.licensing.example/services/licenze.aspx", this.LicenzaCorrente, ref this.LicenzaCorrente);

            Parameter_License.CLicenza.HWType tHDD = Parameter_License.CLicenza.HWType.unknown;
            if (outStatus.StartsWith("OK:"))
            {
                tHDD = Parameter_License.CLicenza.HWType.unknown;
                tHDD = Parameter_License.CLicenza.HWType_Suffix(LicenzaCorrente.CodiceHDD);
                if (tHDD != Parameter_License.CLicenza.HWType.unknown)
                    FastHDDReference = Parameter_License.CLicenza.ConvertHWType(tHDD);

                this.ShowLicenzaCorrente();
                this.OnControllerValueChanged(new EventArgs());
                MessageBox.Show(outStatus.Substring(3).Trim(), "Licenza", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
                MessageBox.Show(outStatus, "Licenza", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Imports a licence from an encrypted file: the file text must pass SFKManager.CheckCode,
        /// is decoded, and the licence replaces the current one only if VerificaLicenza accepts it.
        /// </summary>
        private void btnUpdateFile_Click(object sender, EventArgs e)
        {
            OpenFileDialog cod = new OpenFileDialog();

            cod.DefaultExt = "sfk";
            cod.FileName = "Licenza.sfk";
            cod.Filter = "File cifrati Dalnevia (*.sfk)|*.sfk";
            cod.CheckFileExists = true;
            cod.Title = "Importazione licenza";
            cod.Multiselect = false;

            if (DialogResult.OK == cod.ShowDialog())
            {
                string outS = System.IO.File.ReadAllText(cod.FileName);
                if (!Dalnevia.Security.SFK.SFKManager.CheckCode(outS))
                {
                    MessageBox.Show("Il file è corrotto", "Licenza", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    string licStr = Dalnevia.Security.SFK.SFKManager.Decode(outS);
                    Parameter_License.CLicenza lic = new Parameter_License.CLicenza(licStr);
                    string HWID = "";
                    // VerificaLicenza fills HWID through its ref parameter, and that value becomes
                    // the stored hardware reference only when the check succeeds.
                    if (lic.VerificaLicenza(ref HWID))
                    {
                        FastHDDReference = HWID;
                        this.LicenzaCorrente = lic;

                        this.ShowLicenzaCorrente();
                        this.OnControllerValueChanged(new EventArgs());
                        MessageBox.Show("Licenza importata correttamente", "Licenza", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        MessageBox.Show("La licenza non è valida e non è stata importata.", "Licenza", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }
        #endregion
    }
}
