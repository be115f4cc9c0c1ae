/*
 * Extends the framework mail message with helpers for building HTML mail. SetPlainText turns an
 * HTML Body into a plain-text view plus an HTML view. FillWithAWebPage downloads a page, then
 * ExtractImageNames and ExtractLinkedResources fetch each image it references through
 * GetImageStream and rewrite the page to point at inline attachments. Clone copies the addresses,
 * body, headers and flags into a new instance. SetMessageID and DispositionNotificationTo write
 * their values straight into Headers, so they must be set again after anything that rebuilds the
 * headers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Mail;
using System.IO;
using System.Net;

namespace Dalnevia.Net.Mail
{
    /// <summary>
    /// Classe di messaggio di posta elettronica esteso
    /// </summary>
    public class MailMessageEx : System.Net.Mail.MailMessage, ICloneable
    {
        #region ICloneable Members

        /// <summary>
        /// Restituisce una copia dell'oggetto
        /// </summary>
        /// <returns>Copia dell'oggetto</returns>
        public object Clone()
        {
            MailMessageEx oMessageEx = new MailMessageEx();

            int i = 0;
            for (i = 0; i < this.AlternateViews.Count; i++)
            {
                if (i >= 0)
                {
                    oMessageEx.AlternateViews.Add(AlternateViews[i]);
                    throw new Exception("Clone not yet implemented for AlternateViews");
                }
            }

            for (i = 0; i < this.Attachments.Count; i++)
            {
                oMessageEx.Attachments.Add(Attachments[i]);
                if (i >= 0)
                    throw new Exception("Clone not yet implemented for Attachments");
            }

            // Each recipient becomes a new MailAddress built from the address and display name, so
            // changing the copy's lists leaves this message's lists as they were; From, ReplyTo
            // and Sender below pass the same object references instead.
            for (i = 0; i < this.Bcc.Count; i++)
            {
                MailAddress addr = new MailAddress(Bcc[i].Address, Bcc[i].DisplayName);
                oMessageEx.Bcc.Add(addr);
            }

            oMessageEx.Body = this.Body;

            oMessageEx.BodyEncoding = this.BodyEncoding;

            for (i = 0; i < this.CC.Count; i++)
            {
                MailAddress addr = new MailAddress(CC[i].Address, CC[i].DisplayName);
                oMessageEx.CC.Add(addr);
            }

            oMessageEx.DeliveryNotificationOptions = this.DeliveryNotificationOptions;

            oMessageEx.From = this.From;

            // Headers are copied key by key through Add, so headers set by SetMessageID or
            // DispositionNotificationTo carry over to the copy.
            for (i = 0; i < this.Headers.AllKeys.Length; i++)
                oMessageEx.Headers.Add(Headers.AllKeys[i], Headers[Headers.AllKeys[i]]);

            oMessageEx.IsBodyHtml = this.IsBodyHtml;

            oMessageEx.Priority = this.Priority;

            oMessageEx.ReplyTo = this.ReplyTo;

            oMessageEx.Sender = this.Sender;

            oMessageEx.Subject = this.Subject;

            oMessageEx.SubjectEncoding = this.SubjectEncoding;

            for (i = 0; i < this.To.Count; i++)
            {
                MailAddress addr = new MailAddress(To[i].Address, To[i].DisplayName);
                oMessageEx.To.Add(addr);
            }

            return oMessageEx;
        }
        #endregion

        /// <summary>
        /// Forza l'utilizzo in visualizzazione di solo testo semplice
        /// </summary>
        public void SetPlainText()
        {
            // Only an HTML body that contains at least one '<' is changed; otherwise the message
            // is left exactly as it is.
            if (this.IsBodyHtml)
            {
                string sTextBody = this.Body;
                int iPosLess = -1;
                int iPosGreater = -1;
                iPosLess = sTextBody.IndexOf("<", 0);

                if (iPosLess >= 0)
                {
                    // Line breaks are turned into newlines before the tag-stripping loop below,
                    // which would otherwise delete them with every other tag.
                    sTextBody = sTextBody.Replace(@"<br>", Environment.NewLine);
                    sTextBody = sTextBody.Replace(@"<br/>", Environment.NewLine);
                    sTextBody = sTextBody.Replace(@"<br />", Environment.NewLine);
                    sTextBody = sTextBody.Replace(@"<BR>", Environment.NewLine);
                    sTextBody = sTextBody.Replace(@"<BR/>", Environment.NewLine);
                    sTextBody = sTextBody.Replace(@"<BR />", Environment.NewLine);

                    //Caratteri speciali accentati HTML -> UTF-8
                    sTextBody = sTextBody.Replace(@"&nbsp;", " ");
                    sTextBody = sTextBody.Replace(@"&agrave;", "à");
                    sTextBody = sTextBody.Replace(@"&egrave;", "è");
                    sTextBody = sTextBody.Replace(@"&igrave;", "ì");
                    sTextBody = sTextBody.Replace(@"&ograve;", "ò");
                    sTextBody = sTextBody.Replace(@"&ugrave;", "ù");
                    sTextBody = sTextBody.Replace(@"&euro;", "€");

                    // Removes every "<...>" span. After a removal the search starts again at the
                    // same index, because the text that followed the tag has moved there. For
                    // example, "a<b>c" becomes "ac". A '<' with no later '>' ends the loop and
                    // leaves the rest of the text unchanged.
                    iPosLess = 0;
                    while (true)
                    {
                        if (iPosLess >= 0)
                        {
                            iPosLess = sTextBody.IndexOf("<", iPosLess);

                            if (iPosLess >= 0)
                            {
                                iPosGreater = sTextBody.IndexOf(">", iPosLess);

                                if (iPosGreater > iPosLess)
                                {
                                    sTextBody = sTextBody.Remove(iPosLess, iPosGreater + 1 - iPosLess);
                                    continue;
                                }
                            }
                        }

                        break;
                    }

                    // The checks are case-insensitive, and the original Body, tags included, is
                    // wrapped so that the HTML view is a full document.
                    if (this.Body.ToLower().IndexOf("<body") < 0) this.Body = "<body>" + this.Body + "</body>";
                    if (this.Body.ToLower().IndexOf("<html") < 0) this.Body = "<html>" + this.Body + "</html>";

                    // The plain view is added before the HTML view. Under the
                    // multipart/alternative convention the last part is the preferred one, so
                    // clients that can show HTML will use it.
                    AlternateView PlainView = AlternateView.CreateAlternateViewFromString(sTextBody, System.Text.Encoding.UTF8, "text/plain");
                    PlainView.TransferEncoding = System.Net.Mime.TransferEncoding.QuotedPrintable;
                    this.AlternateViews.Add(PlainView);

                    AlternateView HtmlView = System.Net.Mail.AlternateView.CreateAlternateViewFromString(this.Body, System.Text.Encoding.UTF8, "text/html");
                    HtmlView.TransferEncoding = System.Net.Mime.TransferEncoding.QuotedPrintable;
                    this.AlternateViews.Add(HtmlView);

                    // With both views attached, Body is cleared and marked as plain so that the
                    // content appears only in the alternate views.
                    this.Body = "";
                    this.IsBodyHtml = false;
                }
            }

        }


        public void SetMessageID()
        {
            // Removing the header first keeps a single Message-ID however many times this is
            // called. From must already be set, because its address is part of the value.
            this.Headers.Remove("Message-ID");
            // The value is a fixed prefix, the local time, an underscore and the sender address,
            // wrapped in angle brackets.
            this.Headers.Add("Message-ID", "<" + @"9831A234B5496C123541" + DateTime.Now.ToString("ddMMyyyyhhmmss") + @"_" + this.From.Address + @">");
        }

        private MailAddress m_DispositionNotificationTo = null;

        /// <summary>
        /// Ottiene e imposta l'indirizzo al quale indirizzare il messaggio di notifica di recapito
        /// </summary>
        public MailAddress DispositionNotificationTo
        {
            get { return m_DispositionNotificationTo; }
            // The setter keeps the field and the header in step: any old header is always removed,
            // and a new one is written only for a non-null address.
            set 
            {
                m_DispositionNotificationTo = value; 
                Headers.Remove("Disposition-Notification-To");

                if (value != null)
                    Headers.Add("Disposition-Notification-To", "<" + value.Address + ">");
            }
        }







        /// <summary>
        /// Riempie il contentuo del messaggio con una specifica pagina web.
        /// </summary>
        /// <param name="uri"></param>
        public void FillWithAWebPage(Uri uri)
        {
            // Uses a 50 ms pause between resource downloads and the default plain-text body.
            FillWithAWebPage(uri, 50);
        }


        /// <summary>
        /// Riempie il contentuo del messaggio con una specifica pagina web.
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="delay">Millisecondi da attendere tra il download di una risorsa linkata e l'altra</param>
        public void FillWithAWebPage(Uri uri, int delay)
        {
            FillWithAWebPage(uri, "This is a html mail - use an email client that can read it", delay);
        }

        /// <summary>
        /// Riempie il contentuo del messaggio con una specifica pagina web.
        /// </summary>
        /// <param name="uri"></param>
        public void FillWithAWebPage(Uri uri, string plainTextForBody)
        {
            FillWithAWebPage(uri, plainTextForBody, 50);
        }

        /// <summary>
        /// Fetches the page and downloads its images as linked resources. The rewritten HTML
        /// becomes an HTML alternate view, and plainTextForBody goes into Body for clients that
        /// cannot show HTML.
        /// </summary>
        public void FillWithAWebPage(Uri uri, string plainTextForBody, int delay)
        {
            string sBody = GetBody(uri);

            string modifiedhtml;
            List<LinkedResource> linkedResources;
            ExtractLinkedResources(uri, delay, sBody, out modifiedhtml, out linkedResources);

            MemoryStream ms = new MemoryStream();
            // The page, read as UTF-8, is sent as UTF-8.
            byte[] bodyBytes = Encoding.UTF8.GetBytes(modifiedhtml);
            ms.Write(bodyBytes, 0, bodyBytes.Length);
            // The stream is rewound so that the alternate view reads the HTML from its first byte.
            ms.Position = 0;

            Body = plainTextForBody;

            AlternateView hmtlView = new AlternateView(ms, "text/html; charset=utf-8");

            foreach (LinkedResource linkedres in linkedResources)
            {
                hmtlView.LinkedResources.Add(linkedres);
            }

            AlternateViews.Add(hmtlView);
        }

        /// <summary>
        /// Downloads the page with the current user's default credentials and decodes the response
        /// as UTF-8, whatever charset the server declares.
        /// </summary>
        private static string GetBody(Uri uri)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);

            request.MaximumAutomaticRedirections = 4;
            // This limit is measured in kilobytes, so the response headers may take up to 4 KB.
            request.MaximumResponseHeadersLength = 4;
            request.Credentials = CredentialCache.DefaultCredentials;
            request.UserAgent = "Dalnevia SecureBackup Robot";
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            Stream receiveStream = response.GetResponseStream();
            StreamReader readStream = new StreamReader(receiveStream, Encoding.UTF8);

            string sBody = readStream.ReadToEnd();

            readStream.Close();
            response.Close();

            return sBody;
        }

        /// <summary>
        /// Waits delay milliseconds before every request, so consecutive downloads are spaced
        /// apart. It then copies the whole response into memory and returns the stream rewound to
        /// position 0, together with the server's Content-Type.
        /// </summary>
        Stream GetImageStream(Uri uri, Uri page, int delay, out string contentType)
        {
            System.Threading.Thread.Sleep(delay);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.MaximumAutomaticRedirections = 4;
            request.MaximumResponseHeadersLength = 4;
            // The account's credentials go only to the page's own server.
            if (Uri.Compare(uri, page, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0)
                request.Credentials = CredentialCache.DefaultCredentials;
            request.UserAgent = "Dalnevia SecureBackup Robot";
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            Stream receiveStream = response.GetResponseStream();
            BinaryReader readStream = new BinaryReader(receiveStream);
            MemoryStream ms = new MemoryStream();

            try
            {
                // Bytes are copied one at a time until BinaryReader throws EndOfStreamException,
                // which is the only way this loop ends normally.
                while (true)
                {
                    byte b = readStream.ReadByte();
                    ms.WriteByte(b);
                }
            }
            catch (EndOfStreamException)
            {
                ms.Position = 0;
            }

            contentType = response.ContentType;

            response.Close();

            return ms;
        }

        /// <summary>
        /// Questo metodo si occupa di effettuare il download di tutte le risorse e riscrivere gli URL per puntare a delle risorse inline allegate all'email.
        /// </summary>
        /// <param name="html">Codice html da sistemare.</param>
        /// <param name="modifiedhtml">Nuovo codice html sistemato e funzionante per allegati inline.</param>
        /// <param name="linkedResources">Lista di LinkedResource da allegare all'email in base ai nuovi URL nel codice html.</param>
        private void ExtractLinkedResources(Uri uri, int delay, string html, out string modifiedhtml, out List<LinkedResource> linkedResources)
        {
            // The inputs are each distinct image name, sorted longest first. Each name is resolved
            // against the page URI, downloaded and attached under a content-id. Every occurrence
            // of that name in the HTML is then replaced with the matching "cid:" link.
            modifiedhtml = html;
            linkedResources = new List<LinkedResource>();

            //ottengo una lista di nomi di immagini.
            List<string> imageNames = ExtractImageNames(html);


            int i = 1;
            //imageName può essere anche un url completo, se è già remoto (www.google.it)
            foreach (string imageName in imageNames)
            {
                string imageContentType;
                try
                {
                    string imageNameFixed = imageName.Replace("&amp;", "&");
                    // Relative names resolve against the page address, and absolute URLs stay as
                    // they are. The "&amp;" entity is decoded first because the name was taken
                    // from raw HTML.
                    Uri imageUri = new Uri(uri, imageNameFixed);

                    Stream imageStream = GetImageStream(imageUri, uri, delay, out imageContentType);

                    LinkedResource lr = new LinkedResource(imageStream);


                    string imagefilename = null;

                    // The Content-Type is matched by substring, so values such as "image/png;
                    // charset=..." are still recognised. Only GIF, JPEG, TIFF and PNG are
                    // accepted.
                    if (imageContentType.ToLower().IndexOf("image/gif") >= 0)
                    {
                        lr.ContentType.MediaType = "image/gif";
                        imagefilename = string.Format("image{0}.gif", i);
                    }
                    else if (imageContentType.ToLower().IndexOf("image/jpeg") >= 0)
                    {
                        lr.ContentType.MediaType = "image/jpeg";
                        imagefilename = string.Format("image{0}.jpeg", i);
                    }
                    else if (imageContentType.ToLower().IndexOf("image/tiff") >= 0)
                    {
                        lr.ContentType.MediaType = "image/tiff";
                        imagefilename = string.Format("image{0}.tiff", i);
                    }
                    else if (imageContentType.ToLower().IndexOf("image/png") >= 0)
                    {
                        lr.ContentType.MediaType = "image/png";
                        imagefilename = string.Format("image{0}.png", i);
                    }

                    // For any other type the name stays in the HTML, and continue skips the i++
                    // below, so the next accepted image reuses this number.
                    if (imagefilename == null)
                        continue;

                    // The counter makes each name unique. For example, a third name served as
                    // image/png becomes "image3.png" and is referenced as "cid:image3.png".
                    string cid = string.Format("cid:{0}", imagefilename);
                    lr.ContentType.Name = imagefilename;
                    lr.ContentId = imagefilename;
                    lr.ContentLink = new Uri(cid);

                    linkedResources.Add(lr);
                    // Names are sorted longest first so that a short name contained in a longer
                    // one is not replaced inside the longer one before that longer one has been
                    // handled.
                    modifiedhtml = modifiedhtml.Replace(imageName, cid);
                }
                catch
                {
                    // If resolving or downloading fails, the reference is replaced with "#", so
                    // the mail carries no link to the remote server.
                    modifiedhtml = modifiedhtml.Replace(imageName, "#");
                }

                i++;
            }
         
        }

        /// <summary>
        /// Restituisce una copia della lista ordinata per lunghezza decrescente.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private static List<string> SortNoDuplicate(List<string> input)
        {
            // The input list is copied, so the caller's list is not reordered.
            List<string> list = new List<string>(input);

            IComparer<string> comparer = new LengthComparer();
            list.Sort(comparer);

            return list;
        }



        private class LengthComparer : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                // The comparison is negated, which sorts by length in descending order:
                // "img/a.gif" (9 characters) comes before "a.gif" (5).
                return -(x.Length.CompareTo(y.Length));
            }
        }

        /// <summary>
        /// Collects the value of every src= and background= attribute, matching the attribute name
        /// regardless of case. A value ends at the first quote, space or '&gt;', so `&lt;img
        /// src="a.gif"&gt;` and `background=bg.png&gt;` give "a.gif" and "bg.png". Duplicates are
        /// dropped.
        /// </summary>
        private static List<string> ExtractImageNames(string html)
        {
            List<string> imageNames = new List<string>();

            string[] srcnames = new string[] { "src=", "background=" };
            foreach (string srcname in srcnames)
            {
                int beginindex = 0;
                while (beginindex < html.Length)
                {
                    int pos = html.ToLower().IndexOf(srcname, beginindex);

                    if (pos < 0)
                    {
                        beginindex = html.Length;
                        continue;
                    }

                    // The opening quote, if any, is skipped.
                    int begin = pos + srcname.Length;
                    if (begin < html.Length && (html[begin] == '"' || html[begin] == '\'')) begin++;
                    int end = html.IndexOfAny(new char[] { '"', ' ', '\'', '>' }, begin);

                    // If no terminator follows, the search for the current attribute name stops,
                    // and the scan moves on to the next attribute name.
                    if (end < 0) // found no " ' > after URL!
                    {
                        beginindex = html.Length;
                        continue; // next while loop
                    }

                    string image = html.Substring(begin, end - begin);
                    image = image.Trim(new char[] { '"', ' ', '\'', '>' });

                    if (!imageNames.Contains(image))
                        imageNames.Add(image);

                    beginindex = end;
                }
            }


            return SortNoDuplicate(imageNames);
        }
    }
}
