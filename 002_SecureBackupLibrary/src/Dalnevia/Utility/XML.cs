/*
 * Stores a text document as one plain string and reads and writes simple <tag>value</tag> elements
 * by substring search, with no XML parser involved. Every load or edit sets both m_strContenuto
 * and its lower-case copy m_strContenutoLCase. Tag positions are searched in the copy, so tag
 * names match in any case, while text is cut from the original, so values keep their case. The
 * XMLIter_* methods walk repeated elements of one tag through a shared position field, and
 * XMLIter_Find/FindNext search them. Int32 results use -1 for success and 0 for failure.
 */
using System;

namespace Dalnevia.Utility
{
    public class XML
    {
        //--------------------------------------
        // Costruttore
        //--------------------------------------
        public XML()
        {
            m_strContenuto = "";
            m_strContenutoLCase = "";

            // Iterator
            m_strErrore = "";
            m_strIteratorTag = "";
            m_strIteratorTagToFind = "";
            // -1 together with an item-valid flag of 0 makes XMLIter_EOF report the end until
            // XMLIter_Open is called.
            m_intIteratorPos = -1;
            m_intIteratorItemValid = 0;
        }

        public XML(string initialContent): this()
        {
            // Runs after the parameterless constructor, so every field is initialized before the
            // content is replaced.
            LoadString(initialContent);
        }
        //--------------------------------------
        // Error Handling
        //--------------------------------------
        public string GetLastError()
        {
            // Only LoadFromFile sets this text; a successful file load clears it, and no other
            // method changes it.
            return m_strErrore;
        }
        //--------------------------------------
        // Utility
        //--------------------------------------
        public string GetAll()
        {
            return m_strContenuto;
        }
        //--------------------------------------
        // Caricamento stringa di richiesta
        //--------------------------------------
        public Int32 LoadHttpRequest(System.Collections.Specialized.NameValueCollection coll)
        {
            // Builds one <key>value</key> element per non-blank value, so a key sent with several
            // values yields several same-named elements that the iterator can walk, and blank
            // values produce nothing. The previous content is replaced, not extended.
            string s = "";

            // Loop on keys
            foreach (string key in coll.AllKeys)
            {
                // Get all values under this key
                string[] values = coll.GetValues(key);
                // Loop on values
                foreach (string value in values)
                    if (value.Trim() != "")
                    {
                        // Markup in the request is escaped, so it cannot open or close tags.
                        s+= "<"+System.Security.SecurityElement.Escape(key)+">";
                        s+= System.Security.SecurityElement.Escape(value);
                        s+= "</"+System.Security.SecurityElement.Escape(key)+">";
                    }
                    
                }

            this.m_strContenuto = s;
            this.m_strContenutoLCase = s.ToLower();

            return -1;
        }
        //--------------------------------------
        // Caricamento stringa
        //--------------------------------------
        public Int32 LoadString(string strNuovoContenuto)
        {
            // Replaces the content and always returns -1; a null argument throws at ToLower.
            this.m_strContenuto = strNuovoContenuto;
            this.m_strContenutoLCase = strNuovoContenuto.ToLower();
            return -1;
        }
        //--------------------------------------
        // Caricamento file
        //--------------------------------------
        public Int32 LoadFromFile(string strNomeFile)
        {
            // A missing file clears the content, stores an error message for GetLastError and
            // returns 0.
            if (!System.IO.File.Exists(strNomeFile))
            {
                this.m_strContenuto = "";
                this.m_strContenutoLCase = "";
                this.m_strErrore = "File richiesto non disponibile";
                return 0;
            }
            else
            {
                this.m_strContenuto = "";
                this.m_strErrore = "";

                string r;
                System.IO.StreamReader sw = System.IO.File.OpenText(strNomeFile);
                // ReadLine drops line endings, so the lines are joined with nothing between them:
                // "<a>", "x", "</a>" on three lines load as "<a>x</a>".
                while ((r = sw.ReadLine()) != null)
                    m_strContenuto += r;
                sw.Close();

                this.m_strContenutoLCase = m_strContenuto.ToLower();

                return -1;
            }
        }
        //--------------------------------------
        // Salvataggio file
        //--------------------------------------
        public Int32 WriteToFile(string strNomeFile)
        {
            // Elimino
            try
            {
                // Any existing file is deleted first; if the delete throws, the method returns 0
                // without writing anything.
                if (System.IO.File.Exists(strNomeFile))
                    System.IO.File.Delete(strNomeFile);
            }
            catch
            {
                return 0;
            }

            // Se non esiste lo creo
            if (!System.IO.File.Exists(strNomeFile))
            {
                // WriteLine adds a line ending after the content, which LoadFromFile drops again
                // when reading it back.
                System.IO.StreamWriter sw = System.IO.File.CreateText(strNomeFile);
                sw.WriteLine(this.m_strContenuto);
                sw.Close();
                return -1;
            }
            else
                return 0;
        }

        //--------------------------------------
        // XML: Prelievo tag singolo
        //--------------------------------------
        private string myXML_Get(string strContenuto, string strContenutoLCase, string strTag, Int32 intStart)
        {
            Int32 posStart;
            Int32 posStop;
            Int32 len;
            string risultato = "";

            // Only an exact opening tag matches, so an element written with attributes or spaces
            // inside its brackets is not found.
            string tagStart = "<" + strTag.ToLower() + ">";
            string tagStop = "</" + strTag.ToLower() + ">";

            // The search starts at intStart and takes the first closing tag after the opening one.
            // For "<A><b>x</b></A>" and tag "b": posStart 3, posStop 7, the text starts at 3+3=6,
            // len 1, result "x". A missing opening or closing tag gives "".
            posStart = strContenutoLCase.IndexOf(tagStart, intStart);
            if (posStart != -1)
            {
                posStop = strContenutoLCase.IndexOf(tagStop, posStart);
                if (posStop != -1)
                {
                    posStart = posStart + tagStart.Length;
                    len = posStop - posStart;
                    risultato = strContenuto.Substring(posStart, len);
                }
            }

            return risultato;

        }
        //--------------------------------------
        // XML: Prelievo tag singolo
        //--------------------------------------
        public string XML_Get(string strTag)
        {
            return myXML_Get(this.m_strContenuto, this.m_strContenutoLCase, strTag, 0);
        }
        //--------------------------------------
        // XML: Prelievo tag singolo come intero
        //--------------------------------------
        public Int32 XML_GetInt(string strTag)
        {
            // Prelevo il valore
            string totalePrelevato = myXML_Get(this.m_strContenuto, this.m_strContenutoLCase, strTag, 0);

            // Se non vuoto
            if (totalePrelevato.Trim() != "")
                return Int32.Parse(totalePrelevato);
            else
                return 0;
        }
        //--------------------------------------
        // XML: Prelievo tag singolo come DATA
        //--------------------------------------
        public string XML_GetDate(string strTag)
        {   
            // Expects the tag to hold <d>, <m> and <y> child elements, which are read from the
            // extracted text using its own lower-case copy. Day and month are padded to two
            // digits: d=5 and m=3 give "05/03/" followed by the year text unchanged. Missing
            // children give "00/00/".
            string strPre = myXML_Get(m_strContenuto, m_strContenutoLCase, strTag, 0);
            string strPreLCase = strPre.ToLower();
            string strPreFmt = "";

            // Giorno
            strPreFmt += myXML_Get(strPre, strPreLCase, "d", 0).PadLeft(2, '0');

            // Mese
            strPreFmt += "/";
            strPreFmt += myXML_Get(strPre, strPreLCase, "m", 0).PadLeft(2, '0');

            // Anno
            strPreFmt += "/";
            strPreFmt += myXML_Get(strPre, strPreLCase, "y", 0);

            return strPreFmt;
        }

        //--------------------------------------
        // XML: Settaggio tag singolo
        //--------------------------------------
        public void XML_Set(string strTag, string strValue)
        {
            Int32 posStart;
            Int32 posStop;
            Int32 len;
            Int32 trovato = 0;
            string strTotale = "";

            string tagStart = "<" + strTag.ToLower() + ">";
            string tagStop = "</" + strTag.ToLower() + ">";

            // Only the first element with this tag is changed: its inner text is swapped for
            // strValue, inserted as given. For content "<a>1</a>", XML_Set("A","2") gives
            // "<a>2</a>".
            posStart = m_strContenutoLCase.IndexOf(tagStart, 0);
            if (posStart != -1)
            {
                posStop = m_strContenutoLCase.IndexOf(tagStop, posStart);
                if (posStop != -1)
                {
                    // Ricalcola
                    posStart = posStart + tagStart.Length;
                    len = posStop - posStart;

                    // Costruisce
                    strTotale += m_strContenuto.Substring(0, posStart);
                    strTotale += strValue;
                    strTotale += m_strContenuto.Substring(posStop);

                    // Lo fissa
                    m_strContenuto = strTotale;

                    trovato = -1;
                } 
            }

            // If no complete element was found, a new one is appended at the end, using strTag in
            // its original case.
            if (trovato == 0)
            {
                m_strContenuto += "<" + strTag + ">";
                m_strContenuto += strValue;
                m_strContenuto += "</" + strTag + ">";
            }

            // Rebuilt in both branches so later searches see the edit.
            m_strContenutoLCase = m_strContenuto.ToLower();
        }

        //--------------------------------------
        // XML: Iterator
        //--------------------------------------
        public void XMLIter_Open(string strTag)
        {
            // Stored in lower case because every iterator search runs on m_strContenutoLCase.
            m_strIteratorTag = strTag.ToLower();
            m_strIteratorTagToFind = "<" + strTag.ToLower() + ">";

            m_intIteratorPos = 0;
            m_intIteratorItemValid = 0;

            XMLIter_MoveFirst();
        }

        public void XMLIter_Close()
        {
            m_strIteratorTag = "";
            m_strIteratorTagToFind = "";

            // Clearing the valid flag makes XMLIter_EOF return -1 until the iterator is opened
            // again.
            m_intIteratorPos = 0;
            m_intIteratorItemValid = 0;
        }

        public Int32 XMLIter_EOF()
        {
            // Returns -1 when there is no current item and 0 while one is available, so a loop
            // opens the iterator, then calls GetItem and MoveNext while this returns 0.
            if (m_intIteratorItemValid == 0 || m_intIteratorPos == -1)
                return -1;
            else
                return 0;
        }

        public void XMLIter_MoveFirst()
        {
            m_intIteratorPos = m_strContenutoLCase.IndexOf(m_strIteratorTagToFind, 0);

            if (m_intIteratorPos != -1)
                m_intIteratorItemValid = -1;
            else
                m_intIteratorItemValid = 0;
        }

        public void XMLIter_MoveNext()
        {
            // Searching from one past the current opening tag reaches the next one; the end comes
            // when IndexOf returns -1.
            m_intIteratorPos = m_strContenutoLCase.IndexOf(m_strIteratorTagToFind, m_intIteratorPos + 1);

            if (m_intIteratorPos != -1)
                m_intIteratorItemValid = -1;
            else
                m_intIteratorItemValid = 0;
        }

        public string XMLIter_GetItem()
        {
            // Reads the element whose opening tag is at the current position, because myXML_Get
            // starts its search there.
            return myXML_Get(m_strContenuto, m_strContenutoLCase, m_strIteratorTag, m_intIteratorPos);
        }

        public Int32 XMLIter_Find(string strToFind)
        {
            // Rewinds to the first element so that the search covers all of them.
            XMLIter_MoveFirst();
            return XMLIter_FindNext(strToFind);
        }

        /// <summary>
        /// The current item is tested before moving, so a match returns -1 and leaves the iterator
        /// on it; calling FindNext again without XMLIter_MoveNext stops on the same item. The test
        /// is a case-insensitive substring search in the element's inner text. Returns 0 once the
        /// items run out.
        /// </summary>
        public Int32 XMLIter_FindNext(string strToFind)
        {
            string strItem = "";
            string strToNeedleLCase = strToFind.ToLower();

            while (XMLIter_EOF() == 0)
            {
                strItem = XMLIter_GetItem().ToLower();

                if (strItem.IndexOf(strToNeedleLCase, 0) != -1)
                    return -1;

                XMLIter_MoveNext();
            }

            return 0;
        }
        //--------------------------------------
        // INFO PRIVATE
        //--------------------------------------
        private string m_strContenuto;
        private string m_strContenutoLCase;
        private string m_strErrore;

        // Iterator
        private string m_strIteratorTag;
        private string m_strIteratorTagToFind;
        private Int32 m_intIteratorPos;
        /// <summary>
        /// -1 while m_intIteratorPos points at a found opening tag, 0 otherwise.
        /// </summary>
        private Int32 m_intIteratorItemValid;
    }
}
