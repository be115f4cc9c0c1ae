using System;
using System.Collections;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using Dalnevia.Security.SFK;

namespace Dalnevia.Net.Mail
{
    /// <summary>
    /// Sends MailMessage over SMTP with the configured server, port, SSL and credentials. Send
    /// failures are not thrown: the send methods return false and keep the exception message in
    /// LastError.
    /// </summary>
    public class MailSender
    {
        // membri pubblici
        //
        private MailMessageEx m_MailMessage = null;
        public MailMessageEx MailMessage
        {
            get { return m_MailMessage; }
            set { m_MailMessage = value; }
        }

        private string m_SmptServerName = "";
        public string SmtpServerName
        {
            get { return m_SmptServerName; }
            set { m_SmptServerName = value; }
        }

        string m_SmtpUser = "";
        public string SmtpUser
        {
            get { return m_SmtpUser; }
            set { m_SmtpUser = value; }
        }

        string m_SmtpPassword = "";
        public string SmtpPassword
        {
            get { return m_SmtpPassword; }
            set { m_SmtpPassword = value; }
        }

        string m_LastError = "";
        public string LastError
        {
            get { return m_LastError; }
        }

        private bool m_EnableSSL = false;
        /// <summary>
        /// Determina se appoggiarsi o no su SSL per cifrare il canale di comunicazione
        /// </summary>
        public bool EnableSSL
        {
            get { return m_EnableSSL; }
            set { m_EnableSSL = value; }
        }

        private int m_Port = 25;
        public int Port
        {
            get { return m_Port; }
            set { m_Port = value; }
        }

        // Lista di messaggi da inviare in modalita' Asincrona
        ArrayList m_MessagesToSend = new ArrayList();

        /// <summary>
        /// Invia la mail utilizzando i settaggi specificati nelle proprieta'
        /// </summary>
        /// <returns>vero se l'operazione ha avuto successo</returns>
        public bool SendMail()
        {
            return SendMail(false);
        }

        /// <summary>
        /// Invia la mail utilizzando i settaggi specificati nelle proprieta'
        /// </summary>
        /// <returns>vero se l'operazione ha avuto successo</returns>
        public bool SendMail(bool AsyncSending)
        {
            // Cleared on every call, so LastError only ever describes the most recent send.
            m_LastError = "";
            // In asynchronous mode the return value is true as soon as the work is started, and a
            // later failure shows up only in LastError. A null MailMessage makes Clone throw here,
            // in the caller's thread.
            if (AsyncSending)
            {
                // accoda i messaggi e spedisce in modo Asincrono
                // con un clone perche' se cambia, crea problemi
                lock (m_MessagesToSend) m_MessagesToSend.Add(m_MailMessage.Clone());

                return SendMail_Async();
            }
            else
                return SendMail_Sync(false);
        }

        // implementa la sbustamente dei messaggi
        private bool SendMail_Sync(bool fromAsync)
        {
            m_LastError = "";

            MailMessageEx msg;
            // Messages leave the queue in FIFO order. Each asynchronous call queues one message
            // and starts one worker, so a worker may send a message queued by another call, but
            // every queued message gets exactly one sender.
            if (fromAsync)
            {
                // la lista è condivisa con il chiamante e con gli altri invii asincroni
                lock (m_MessagesToSend)
                if (m_MessagesToSend.Count > 0)
                {
                    msg = (MailMessageEx)m_MessagesToSend[0];
                    m_MessagesToSend.RemoveAt(0); // rimuove il messaggio ora che l'abbiamo preso
                }
                else
                {
                    m_LastError = "No messages to send";
                    return false;
                }
            }
            else
            {
                msg = m_MailMessage;
            }


            try
            {
                using (SmtpClient mail = new SmtpClient(m_SmptServerName))
                {
                    mail.EnableSsl = m_EnableSSL;
                    mail.Port = m_Port;

                    // imposta user e password se specificati
                    if (m_SmtpUser != "" || m_SmtpPassword != "")
                    {
                        // Credentials are set only when a user or a password is given; with both
                        // empty the client keeps its default credentials.
                        mail.Credentials = new System.Net.NetworkCredential(m_SmtpUser, m_SmtpPassword);
                    }

                    mail.DeliveryMethod = SmtpDeliveryMethod.Network;

                    mail.Send(msg);
                    return true;
                }

            }
            catch (Exception ex)
            {
                // Every exception ends here, including an empty server name or a refused
                // connection, and only its message text is kept.
                m_LastError = ex.Message;
                return false;
            }

        }

        // Invia le mail in modalita' Asincrona
        private bool SendMail_Async()
        {
            SendMail_Delegate smd = new SendMail_Delegate(SendMail_Sync);
            AsyncCallback acb = new AsyncCallback(GetResultsOnCallback);
            // Runs SendMail_Sync(true) on a thread-pool thread and calls GetResultsOnCallback when
            // it finishes.
            IAsyncResult ar = smd.BeginInvoke(true, acb, null);

            return true;
        }

        // per catturare eventuali errori del trhead di invio asincrono al termine
        // non funziona se lanciata nello stesso form della chiamata a BeginInvoke
        private void GetResultsOnCallback(IAsyncResult ar)
        {
            // EndInvoke needs the original delegate, which is recovered from the AsyncResult. Its
            // result and any exception are discarded, because SendMail_Sync has already recorded
            // errors in LastError.
            SendMail_Delegate smd = (SendMail_Delegate)((System.Runtime.Remoting.Messaging.AsyncResult)ar).AsyncDelegate;
            try
            {
                bool res = smd.EndInvoke(ar);
            }
            catch
            {
            }
        }

        // delegate per la spedizine asincrona dei messaggi
        private delegate bool SendMail_Delegate(bool fromAsync);
    }
}
