/*
 * Holds a software licence as a stored parameter and checks it against the machine it runs on.
 * CLicenza keeps the licence fields, converts them to and from XML through the XML helper, and
 * validates a licence in two steps. First the expiry date is checked, and a clock that reads
 * earlier than the last check fails. Then the licence code must match either a hardware serial
 * with a type suffix or the serial of a fixed or removable drive. CLicenza can also fetch a newer
 * encoded licence from the licence server. Parameter_License packs the licence text, a drive
 * reference and a last-update time into one pipe-separated Value, which LoadSettings and
 * SaveSettings move in and out of an XML element.
 */
using System;
using System.Xml;
using System.Text;
using Dalnevia.Security.SFK;
using Dalnevia.Hardware;
using Dalnevia.Utility;
using System.IO;
using System.Management;
using System.Net;
using System.Diagnostics.CodeAnalysis;

namespace SecureBackupLibrary
{
    public class Parameter_License : Parameter
    {
        #region CLicenza

        /// <summary>
        /// Licence record. Each string field starts as "" and each date as tick zero, so a
        /// default-constructed licence has an expiry of DateTime.MinValue and fails the expiry
        /// check.
        /// </summary>
        public class CLicenza
        {
            /// <summary>
            /// A code with no recognised suffix maps to unknown, and the code checks then treat it
            /// as a drive serial rather than a board, CPU or BIOS serial.
            /// </summary>
            public enum HWType
            {
                unknown,
                BIOS,
                CPU,
                MotherBoard
            }

            protected string m_RagioneSociale = "";
            protected string m_Indirizzo = "";
            protected string m_PartitaIVACodiceFiscale = "";
            protected string m_EMail = "";

            protected string m_CodiceHDD = "";
            protected string m_CodiceProgramma = "";
            protected string m_NomeProgramma = "";
            /// <summary>
            /// Tick zero is the same value as DateTime.MinValue, which is also what TryParse leaves
            /// on failure. An unset date and an unparsable date therefore can't be told apart.
            /// </summary>
            protected DateTime m_DataAttivazione = new DateTime(0);
            protected DateTime m_DataScadenza = new DateTime(0);
            protected string m_CodiceAttivazione = "";
            protected DateTime m_DataModifica = new DateTime(0);

            /// <summary>
            /// Time of the last expiry check. VerificaLicenza_DataScadenza() refuses any check made
            /// at an earlier time and moves this value forward.
            /// </summary>
            protected DateTime m_DataTest = new DateTime(0);

            protected DateTime m_DataRichiesta = new DateTime(0);
            protected string m_Operazione = "";

            public string RagioneSociale
            {
                get { return m_RagioneSociale; }
                set { m_RagioneSociale = value; }
            }

            public string Indirizzo
            {
                get { return m_Indirizzo; }
                set { m_Indirizzo = value; }
            }

            public string PartitaIVACodiceFiscale
            {
                get { return m_PartitaIVACodiceFiscale; }
                set { m_PartitaIVACodiceFiscale = value; }
            }

            public string EMail
            {
                get { return m_EMail; }
                set { m_EMail = value; }
            }

            public string CodiceHDD
            {
                get { return m_CodiceHDD; }
                set { m_CodiceHDD = value; }
            }

            public string CodiceProgramma
            {
                get { return m_CodiceProgramma; }
                set { m_CodiceProgramma = value; }
            }

            public string NomeProgramma
            {
                get { return m_NomeProgramma; }
                set { m_NomeProgramma = value; }
            }

            public DateTime DataAttivazione
            {
                get { return m_DataAttivazione; }
                set { m_DataAttivazione = value; }
            }

            public DateTime DataScadenza
            {
                get { return m_DataScadenza; }
                set { m_DataScadenza = value; }
            }

            public string CodiceAttivazione
            {
                get { return m_CodiceAttivazione; }
                set { m_CodiceAttivazione = value; }
            }

            public DateTime DataModifica
            {
                get { return m_DataModifica; }
                set { m_DataModifica = value; }
            }

            public DateTime DataTest
            {
                get { return m_DataTest; }
                set { m_DataTest = value; }
            }

            public DateTime DataRichiesta
            {
                get { return m_DataRichiesta; }
                set { m_DataRichiesta = value; }
            }

            public string Operazione
            {
                get { return m_Operazione; }
                set { m_Operazione = value; }
            }

            public CLicenza()
            {
            }

            /// <summary>
            /// Each field is filled from a top-level tag of the given XML. A null argument is
            /// treated as an empty document.
            /// </summary>
            public CLicenza(String xmlStr)
            {
                if (xmlStr == null) xmlStr = "";
                XML xml = new XML(xmlStr);

                m_RagioneSociale = xml.XML_Get("RagioneSociale");
                m_Indirizzo = xml.XML_Get("Indirizzo");
                m_PartitaIVACodiceFiscale = xml.XML_Get("PartitaIVACodiceFiscale");

                m_EMail = xml.XML_Get("EMail");

                // The tag is "CodiceHD", not the property name. ToXML writes the same tag, so the
                // two must be changed together.
                m_CodiceHDD = xml.XML_Get("CodiceHD");
                m_CodiceProgramma = xml.XML_Get("CodiceProgramma");
                m_NomeProgramma = xml.XML_Get("NomeProgramma");

                m_CodiceAttivazione = xml.XML_Get("CodiceAttivazione");

                // A date that fails to parse leaves the field at DateTime.MinValue. For
                // DataScadenza this means the licence reads as expired.
                DateTime.TryParse(xml.XML_GetDate("DataAttivazione"), out m_DataAttivazione);
                DateTime.TryParse(xml.XML_GetDate("DataScadenza"), out m_DataScadenza);
                DateTime.TryParse(xml.XML_GetDate("DataModifica"), out m_DataModifica);
                DateTime.TryParse(xml.XML_GetDate("DataTest"), out m_DataTest);
                DateTime.TryParse(xml.XML_GetDate("DataRichiesta"), out m_DataRichiesta);
                m_Operazione = xml.XML_Get("Operazione");
            }

            /// <summary>
            /// Writes every field as a tag. DataScadenza and Operazione are the exception: they go
            /// inside a Scadenze/Scadenza element instead of being top-level tags. Each date is
            /// nested through DateToXml.
            /// </summary>
            public string ToXML()
            {
                XML xml = new XML();

                xml.XML_Set("RagioneSociale", m_RagioneSociale);
                xml.XML_Set("Indirizzo", m_Indirizzo);
                xml.XML_Set("PartitaIVACodiceFiscale", m_PartitaIVACodiceFiscale);
                
                xml.XML_Set("EMail", m_EMail);

                xml.XML_Set("CodiceHD", m_CodiceHDD);
                xml.XML_Set("CodiceProgramma", m_CodiceProgramma);
                xml.XML_Set("NomeProgramma", m_NomeProgramma);

                xml.XML_Set("DataAttivazione", DateToXml(m_DataAttivazione));
                xml.XML_Set("CodiceAttivazione", m_CodiceAttivazione);
                xml.XML_Set("Scadenze", "<Scadenza>" +
                    "<DataScadenza>" + DateToXml(m_DataScadenza) + "</DataScadenza>" +
                    "<Operazione>" + m_Operazione + "</Operazione>" +
                    "</Scadenza>");

                xml.XML_Set("DataModifica", DateToXml(m_DataModifica));
                xml.XML_Set("DataTest", DateToXml(m_DataTest));

                xml.XML_Set("DataRichiesta", DateToXml(m_DataRichiesta));

                return xml.GetAll();
            }

            /// <summary>
            /// Splits a date into numeric parts with no zero padding. For example, 14:05:09 gives
            /// H=14, N=5 and S=9, where N is the minute. Milliseconds are dropped.
            /// </summary>
            private string DateToXml(DateTime date)
            {
                XML xml = new XML();
                xml.XML_Set("Y", date.Year.ToString());
                xml.XML_Set("M", date.Month.ToString());
                xml.XML_Set("D", date.Day.ToString());
                xml.XML_Set("H", date.Hour.ToString());
                xml.XML_Set("N", date.Minute.ToString());
                xml.XML_Set("S", date.Second.ToString());
                return xml.GetAll();
            }

            /// <summary>
            /// Gives the suffix that marks a hardware code's source. unknown gives "" because drive
            /// serials carry no suffix. The default branch is reached only by a value cast from
            /// outside the enum.
            /// </summary>
            public static string HWType_Suffix(HWType hwType)
            {
                switch (hwType)
                {
                    case HWType.BIOS: return "_BS";
                    case HWType.CPU: return "_CP";
                    case HWType.MotherBoard: return "_MB";
                    case HWType.unknown: return "";
                    default: throw new Exception(hwType.ToString() + " unmanaged");
                }
            }

            /// <summary>
            /// Inverse of the overload above, matched on the last three characters. For example,
            /// "ABC123_CP" gives CPU, and a code with no known suffix gives unknown.
            /// </summary>
            public static HWType HWType_Suffix(string code)
            {
                if (code.EndsWith("_BS")) return HWType.BIOS;
                else if (code.EndsWith("_CP")) return HWType.CPU;
                else if (code.EndsWith("_MB")) return HWType.MotherBoard;
                else return HWType.unknown;
            }

            /// <summary>
            /// Name used in the ref parameter of the code checks to report which hardware matched.
            /// The string overload below reads it back.
            /// </summary>
            public static string ConvertHWType(HWType hwType)
            {
                switch (hwType)
                {
                    case HWType.BIOS: return "BIOS";
                    case HWType.CPU: return "CPU";
                    case HWType.MotherBoard: return "MotherBoard";
                    case HWType.unknown: return "";
                    default: throw new Exception(hwType.ToString() + " unmanaged");
                }
            }

            /// <summary>
            /// Any string other than the three names, including a drive name such as a root path,
            /// gives unknown.
            /// </summary>
            public static HWType ConvertHWType(string hwType)
            {
                switch(hwType)
                {
                    case "BIOS": return HWType.BIOS;
                    case "CPU": return HWType.CPU;
                    case "MotherBoard": return HWType.MotherBoard;
                }

                return HWType.unknown;
            }

            /// <summary>
            /// Reads the live serial for the given hardware and appends its suffix, so the result
            /// can be compared directly with a stored licence code. unknown has no case here and
            /// throws.
            /// </summary>
            public static string RilevaCodiceHW(HWType hwType)
            {
                string result = "";
                string strSuffix = HWType_Suffix(hwType);

                switch (hwType)
                {
                    case HWType.BIOS:
                        result = HWManager.GetSerialNumber_BIOS();
                        break;
                    case HWType.CPU:
                        result = HWManager.GetSerialNumber_CPU();
                        break;
                    case HWType.MotherBoard:
                        result = HWManager.GetSerialNumber_MotherBoard();
                        break;
                    default: 
                        throw new Exception(hwType.ToString() + " unmanaged");
                }

                // An unreadable serial stays "" without a suffix. Otherwise a lone suffix such as
                // "_MB" could be produced and matched.
                if (result != "") result += strSuffix;

                return result;
            }

            /// <summary>
            /// Returns the disk serial for the drive's root name. If that is empty, it falls back
            /// to the USB serial. Any exception becomes the fixed text "ERROR".
            /// </summary>
            public static string RilevaCodiceHDD(DriveInfo di)
            {
                try
                {
                    string result = "";
                    result = HWManager.GetSerialNumber_HardDisk(di.Name);

                    if (result == "") result = USBManager.GetSerialNumber(di.Name);
                    return result;
                }
                catch
                { return "ERROR"; }
            }

            public static bool VerificaLicenza_Codice(string codice)
            { string tmp = ""; return VerificaLicenza_Codice(codice, ref tmp); }

            /// <summary>
            /// The hardware type is taken from the ref hint when it names one, otherwise from the
            /// code's suffix. A matching hardware code returns true, with the hint set to the type
            /// name. Otherwise drives are scanned. With an empty hint, the first fixed or removable
            /// drive whose serial equals the code wins, and its name is returned through the hint.
            /// With a drive-name hint, that drive is tried first, and then every drive is tried.
            /// </summary>
            public static bool VerificaLicenza_Codice(string codice, ref string driveOrHWType)
            {
                HWType hwType = HWType.unknown;

                // A hint such as "CPU" selects the type directly. A drive name converts to unknown
                // and falls through to the suffix test.
                if (driveOrHWType != "") hwType = ConvertHWType(driveOrHWType);
                if (hwType == HWType.unknown) hwType = HWType_Suffix(codice);
                if (hwType != HWType.unknown)
                {
                    string tmp = RilevaCodiceHW(hwType);
                    // A serial that can't be read ("") matches no licence code, not even an empty one.
                    if (tmp != "" && codice == tmp)
                    {
                        // Reports the matching source back to the caller, so a later call can pass
                        // it as the hint.
                        driveOrHWType = ConvertHWType(hwType);
                        return true;
                    }
                }

                // "ERROR" is what RilevaCodiceHDD gives for a disk whose serial can't be read: no licence code.
                if (codice == "ERROR") return false;
                DriveInfo[] di = DriveInfo.GetDrives();
                bool found = false;
                for (int i = 0; i < di.Length; i++)
                    switch (di[i].DriveType)
                    {
                        case DriveType.Fixed:
                        case DriveType.Removable:
                            // When a hint is given, only the drive whose Name equals it is
                            // compared in this pass. A hint that names hardware matches no drive
                            // and is left to the pass below.
                            if (driveOrHWType != "")
                            {
                                found = true;

                                if (di[i].Name == driveOrHWType)
                                {
                                    string tmp = RilevaCodiceHDD(di[i]);
                                    if (tmp == codice) return true;
                                }
                            }
                            else
                            {
                                // No hint given: the first drive whose serial equals the code is
                                // recorded in the hint and accepted.
                                string tmp = RilevaCodiceHDD(di[i]);
                                if (tmp == codice)
                                {
                                    driveOrHWType = di[i].Name;
                                    return true;
                                }
                            }
                            break;
                    }

                // The hinted drive didn't match, for example because the licence now sits on a
                // drive with a different letter. Every drive is checked, and the hint is rewritten
                // to the drive that matched.
                if (driveOrHWType != "")
                {
                    // cerca anche su altre unit
                    for (int i = 0; i < di.Length; i++)
                        switch (di[i].DriveType)
                        {
                            case DriveType.Fixed:
                            case DriveType.Removable:
                                {
                                    string tmp = RilevaCodiceHDD(di[i]);
                                    if (tmp == codice)
                                    {
                                        driveOrHWType = di[i].Name;
                                        return true;
                                    }
                                }
                                break;
                        }
                }
                return false;
            }

            public static bool VerificaLicenza_DataScadenza(DateTime dataScadenza)
            {
                // DateTime.Today is midnight, so the licence stays valid for the whole expiry day.
                // An expiry of today 00:00 passes, while yesterday's fails.
                if (dataScadenza >= DateTime.Today) return true;
                return false;
            }

            public static bool VerificaLicenza(DateTime dataScadenza, string codiceHDD)
            { string tmp = ""; return VerificaLicenza(dataScadenza, codiceHDD, ref tmp); }

            /// <summary>
            /// The expiry is checked first, and the code check runs only if the date passes. The
            /// ref drive is therefore untouched for an expired licence.
            /// </summary>
            public static bool VerificaLicenza(DateTime dataScadenza, string codiceHDD, ref string drive)
            {
                bool result = VerificaLicenza_DataScadenza(dataScadenza);
                if (result) result = VerificaLicenza_Codice(codiceHDD, ref drive);
                return result;
            }

            public bool VerificaLicenza_Codice()
            {
                return VerificaLicenza_Codice(m_CodiceHDD);
            }

            public bool VerificaLicenza_Codice(ref string driveOrHWType)
            {
                return VerificaLicenza_Codice(m_CodiceHDD, ref driveOrHWType);
            }

            /// <summary>
            /// Refuses when the current time is before the last recorded check, so a clock set back
            /// past that point fails. Each call that gets past this test stores the current time in
            /// DataTest. The new time is kept only if the licence is saved afterwards.
            /// </summary>
            public bool VerificaLicenza_DataScadenza()
            {
                if (DateTime.Now < m_DataTest) return false;
                m_DataTest = DateTime.Now;
                return VerificaLicenza_DataScadenza(m_DataScadenza);
            }

            public bool VerificaLicenza()
            { string tmp = ""; return VerificaLicenza(ref tmp); }

            /// <summary>
            /// The instance form of the two-step check: the date check, which updates DataTest,
            /// runs first, then the stored CodiceHDD is matched.
            /// </summary>
            public bool VerificaLicenza(ref string driveOrHWType)
            {
                bool result = VerificaLicenza_DataScadenza();
                if (result) result = VerificaLicenza_Codice(ref driveOrHWType);
                return result;
            }

            /// <summary>
            /// Asks the licence server for licences listed under this drive and program code. The
            /// first entry whose CodiceHD and CodiceProgramma both match decides the result. Its
            /// LicenzaENC must pass CheckCode and its DataModifica must parse and be newer than
            /// this licence's. Only then is nuovaLicenza built from the decoded text and true
            /// returned. Every other outcome returns false with nuovaLicenza left null.
            /// </summary>
            public bool CercaAggiornamentoWeb(out CLicenza nuovaLicenza)
            {
                nuovaLicenza = null;

                #region Richiesta licenza disponibili su web site

                string url = SERVER_LICENZE;
                // PW is derived from the current year and month, so the server can check it
                // against its own clock.
                string queryString =
                    "OP=GETXMLLIC" +
                    "&PW=" + CercaAggiornamentoWeb_CreaPassword(0) +
                    "&HD=" + CodiceHDD +
                    "&ID=" + CodiceProgramma;
                string strXML = CercaAggiornamentoWeb_GetHttpRequest(url, queryString);

                // An empty reply covers both a failed request and an empty body.
                if (strXML == "")
                {
                    return false;
                }

                #endregion

                XML xml = new XML(strXML);

                xml.XMLIter_Open("Licenza");
                xml.XMLIter_MoveFirst();

                // Walks each Licenza element. Entries whose codes don't match are skipped with
                // MoveNext.
                while (xml.XMLIter_EOF() != -1)
                {
                    XML xmlLic = new XML(xml.XMLIter_GetItem());
                    if (CodiceHDD == xmlLic.XML_Get("CodiceHD") &&
                        CodiceProgramma == xmlLic.XML_Get("CodiceProgramma"))
                    {
                        #region licenza trovata

                        string strLicenzaCryp = xmlLic.XML_Get("LicenzaENC");

                        string strLicenzaDec = "";
                        if (SFKManager.CheckCode(strLicenzaCryp))
                            strLicenzaDec = SFKManager.Decode(strLicenzaCryp);
                        else return false;

                        DateTime dataModifica;
                        // The date from the server list overrides any DataModifica inside the
                        // decoded licence. That is why the constructor's value is replaced below.
                        if (!DateTime.TryParse(xmlLic.XML_GetDate("DataModifica"), out dataModifica)) return false;

                        // Only a strictly later date counts as an update. Same-day and older
                        // entries both return false without looking at later entries.
                        if (dataModifica > DataModifica)
                        {
                            #region licenza aggiornamento

                            nuovaLicenza = new CLicenza(strLicenzaDec);
                            nuovaLicenza.DataModifica = dataModifica;

                            return true;

                            #endregion
                        }
                        else if (dataModifica.Date == DataModifica.Date)
                        {
                            return false;
                        }
                        else
                        {
                            return false;
                        }

                        #endregion
                    }

                    xml.XMLIter_MoveNext();
                }
                return false;
            }

            /// <summary>
            /// Sends a GET to url?queryString and returns the body decoded as UTF-8. A request that
            /// throws gives "".
            /// </summary>
            private string CercaAggiornamentoWeb_GetHttpRequest(string url, string queryString)
            {
                Encoding encoding = Encoding.GetEncoding("utf-8");
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url + "?" + queryString);
                request.Method = "GET";
                request.UserAgent = "Dalnevia SecureBackup Robot";
                HttpWebResponse response;

                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch
                {
                    return "";
                }

                System.IO.Stream resStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(resStream, encoding);

                string strResult = "";
                string strTmp = "";

                // Lines are joined with no separator, so line breaks in the reply are lost. That
                // is fine for the XML it carries.
                while ((strTmp = reader.ReadLine()) != null)
                {
                    strResult += strTmp;
                }

                return strResult;
            }

            /// <summary>
            /// Multiplies (intDataEvento + year*100 + month) by pi and returns the last six digits
            /// of the printed number. Both comma and period are removed, so the decimal separator
            /// of the current culture doesn't matter. For example, a product printed as 123456.789
            /// becomes "123456789", and the result is "456789".
            /// </summary>
            private string CercaAggiornamentoWeb_CreaPassword(int intDataEvento)
            {
                int intDatamiComputer = DateTime.Now.Year * 100 + DateTime.Now.Month;
                double dblCalcolo = (intDataEvento + intDatamiComputer) * Math.PI;
                string strCalcolo = dblCalcolo.ToString();
                strCalcolo = strCalcolo.Replace(",", "");
                strCalcolo = strCalcolo.Replace(".", "");
                strCalcolo = strCalcolo.Substring(strCalcolo.Length - 6);
                return strCalcolo;
            }
        }
        #endregion

        /// <summary>
        /// Value compared with CodiceProgramma of licences, kept here as a fixed constant.
        /// </summary>
        public const int CODICE_PROGRAMMA = 20;
        public const string NOME_PROGRAMMA = "SecureBackup";
        /// <summary>
        /// Endpoint queried by CercaAggiornamentoWeb.
        /// </summary>
        public const string SERVER_LICENZE = "http://www.licenze-server.example/services/licenze.aspx";

        /// <summary>
        /// Sub-value 0 of Value. The getter and setter both go through the split and rejoin
        /// helpers, so the other two parts are kept.
        /// </summary>
        public string Value_License
        {
            get { return this.GetSubValue(INDEX_License); }
            set { this.Value = this.SetSubValue(INDEX_License, value); }
        }

        public string Value_FastHDDReference
        {
            get { return this.GetSubValue(INDEX_FastHDDReference); }
            set { this.Value = this.SetSubValue(INDEX_FastHDDReference, value); }
        }
        /// <summary>
        /// Stored as text in the sortable "s" format. A missing or unparsable entry reads as
        /// DateTime.MinValue.
        /// </summary>
        public DateTime Value_LastUpdate
        {
            get 
            {
                DateTime result = DateTime.MinValue;
                string strDate = this.GetSubValue(INDEX_LastUpdate);
                DateTime.TryParse(strDate, out result);
                return result; 
            }
            set { this.Value = this.SetSubValue(INDEX_LastUpdate, value.ToString("s")); }
        }

        /// <summary>
        /// Separates the three sub-values in Value, for example "licence|ref|2000-01-01T00:00:00".
        /// None of the sub-values may contain this character. If one did, the split would give a
        /// different count and all three would be discarded.
        /// </summary>
        private const string VALUE_SEPARATOR = "|";

        private const int NUMBER_OF_SUB_VALUES = 3;

        private const int INDEX_License = 0;
        private const int INDEX_FastHDDReference = 1;
        private const int INDEX_LastUpdate = 2;

        public Parameter_License(ObjectWithParameters parent, EParameterType type, string key,
            string description, string defaultValue, bool visible, string optionalAttributes)
            : base(parent, type, key, description, defaultValue, visible, optionalAttributes)
        {
        }
        public Parameter_License(ObjectWithParameters parent, EParameterType type)
            : this(parent, type, "", "", "", false, "")
        {
        }

        /// <summary>
        /// Splits Value into exactly three parts. Any other count, including the single part of an
        /// empty Value, gives three nulls. Setting one part therefore starts from a blank set.
        /// </summary>
        private string[] GetValues()
        {
            string[] result = this.Value.Split(VALUE_SEPARATOR.ToCharArray());
            if (result.Length != NUMBER_OF_SUB_VALUES)
                result = new string[NUMBER_OF_SUB_VALUES];

            return result;
        }
        /// <summary>
        /// Joins the parts with the separator. Null parts become empty text, so setting only the
        /// licence on an empty Value gives "licence||".
        /// </summary>
        private string CompactSubValues(string[] parts)
        {
            string result = "";
            for (int i = 0; i < parts.Length; i++)
            {
                if (i != 0) result += VALUE_SEPARATOR;
                result += parts[i];
            }
            return result;
        }

        private string GetSubValue(int index)
        {
            string[] values = this.GetValues();

            return values[index];
        }
        /// <summary>
        /// Returns the new packed text instead of assigning it. Callers store it in Value
        /// themselves.
        /// </summary>
        private string SetSubValue(int index, string newValue)
        {
            string[] values = this.GetValues();
            values[index] = newValue;
            return this.CompactSubValues(values);
        }

        /// <summary>
        /// Reads the first child element named Key. The licence comes from the Encoded attribute,
        /// and the drive reference and last-update time come from their own attributes. Returns
        /// false when Value stays empty, which happens when no element matched or the matching
        /// element had none of the three attributes.
        /// </summary>
        public override bool LoadSettings(ref XmlNode xmlNode)
        {
            bool result = true;

            // Value is cleared first, so an absent element leaves no stale data behind.
            this.Value = "";
            if (xmlNode.HasChildNodes)
            {
                for (int i = 0; i < xmlNode.ChildNodes.Count; i++)
                {
                    XmlNode node = xmlNode.ChildNodes[i];
                    if (node.Name == Key)
                    {
                        if (node.Attributes["Encoded"] != null)
                        {
				            string strEncoded = node.Attributes["Encoded"].InnerText;

                            // After decoding, the first four characters are dropped. SaveSettings
                            // puts four random digits in front of the licence before encoding.
                            if (SFKManager.CheckCode(strEncoded))
                                this.Value_License = SFKManager.Decode(strEncoded).Substring(4);
                            else
                                this.Value_License = "";
                        }

                        if (node.Attributes["FastHDDReference"] != null)
                            this.Value_FastHDDReference = node.Attributes["FastHDDReference"].InnerText;
                        // The text is stored as read, without passing through the date setter. It
                        // is only parsed when Value_LastUpdate is read.
                        if (node.Attributes["LastUpdate"] != null)
                            this.Value = this.SetSubValue(INDEX_LastUpdate, node.Attributes["LastUpdate"].InnerText);

                        break;
                    }
                }
            }

            if (this.Value == "")
                result = false;

            return result;
        }

        /// <summary>
        /// Writes one element named Key with the drive reference, the raw last-update text and the
        /// encoded licence as attributes.
        /// </summary>
        public override void SaveSettings(ref XmlElement xmlElement)
        {
            XmlElement elem = xmlElement.OwnerDocument.CreateElement("", this.Key, "");

            elem.SetAttribute("FastHDDReference", this.Value_FastHDDReference);
            elem.SetAttribute("LastUpdate", this.GetSubValue(INDEX_LastUpdate));
            // Random.Next(0, 9) returns one digit from 0 to 8, so exactly four characters precede
            // the licence. LoadSettings strips them. The random prefix also means the Encoded text
            // changes on each save.
            elem.SetAttribute("Encoded", SFKManager.Encode(string.Concat(
                Dalnevia.RandomStatic.Next(0, 9),
                Dalnevia.RandomStatic.Next(0, 9),
                Dalnevia.RandomStatic.Next(0, 9),
                Dalnevia.RandomStatic.Next(0, 9),
                Value_License), SFKManager.CodingType.ConvoXORT30));

            xmlElement.AppendChild(elem);
        }
    }
}
