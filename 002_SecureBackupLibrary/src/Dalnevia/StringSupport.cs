using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Dalnevia
{
    /// <summary>
    /// StringSupport implements a lot of string functions.
    /// </summary>
    public class StringSupport
    {
        public enum ERomanizationMode
        {
            Passport2010__GOST52535_1_2006,
        }

        // Coppie "codice numerico" / "nome entità" raggruppate: ogni gruppo viene applicato solo se il testo contiene ancora "&#"
        static private readonly string[] HtmlEntityGroups = new string[]
        {
            "34 quot 38 amp 60 lt 62 gt 160 nbsp 176 deg 180 acute 186 ordm 224 agrave 225 aacute 232 egrave 233 eacute " +
            "236 igrave 237 iacute 242 ograve 243 oacute 249 ugrave 250 uacute 8216 lsquo 8217 rsquo 8218 sbquo " +
            "8220 ldquo 8221 rdquo 8222 bdquo 8249 lsaquo 8250 rsaquo 8364 euro",

            "169 copy 171 laquo 174 reg 178 sup2 179 sup3 187 raquo 188 frac14 189 frac12 190 frac34 192 Agrave " +
            "193 Aacute 200 Egrave 201 Eacute 204 Igrave 205 Iacute 210 Ograve 211 Oacute 217 Ugrave 218 Uacute " +
            "8242 prime 8243 Prime",

            "251 ucirc 252 uuml 253 yacute 254 thorn 255 yuml 402 fnof 913 Alpha 914 Beta 915 Gamma 916 Delta " +
            "917 Epsilon 918 Zeta 919 Eta 920 Theta 921 Iota 922 Kappa 923 Lambda 924 Mu 925 Nu 926 Xi 927 Omicron " +
            "928 Pi 929 Rho 931 Sigma 932 Tau 933 Upsilon 934 Phi 935 Chi 936 Psi 937 Omega 945 alpha 946 beta " +
            "947 gamma 948 delta 949 epsilon 950 zeta 951 eta 952 theta 953 iota 954 kappa 955 lambda 956 mu 957 nu " +
            "958 xi 959 omicron 960 pi 961 rho 962 sigmaf 963 sigma 964 tau 965 upsilon 966 phi 967 chi 968 psi " +
            "969 omega 977 thetasym 978 upsih 982 piv 8226 bull 8230 hellip 8254 oline 8260 frasl 8472 weierp " +
            "8465 image 8476 real 8482 trade 8501 alefsym 8592 larr 8593 uarr 8594 rarr 8595 darr 8596 harr " +
            "8629 crarr 8656 lArr 8657 uArr 8658 rArr 8659 dArr 8660 hArr 8704 forall 8706 part 8707 exist " +
            "8709 empty 8711 nabla 8712 isin 8713 notin 8715 ni 8719 prod 8721 sum 8722 minus 8727 lowast " +
            "8730 radic 8733 prop 8734 infin 8736 ang 8743 and 8744 or 8745 cap 8746 cup 8747 int 8756 there4 " +
            "8764 sim 8773 cong 8776 asymp 8800 ne 8801 equiv 8804 le 8805 ge 8834 sub 8835 sup 8836 nsub " +
            "8838 sube 8839 supe 8853 oplus 8855 otimes 8869 perp 8901 sdot 8968 lceil 8969 rceil 8970 lfloor " +
            "8971 rfloor 9001 lang 9002 rang 9674 loz 9824 spades 9827 clubs 9829 hearts 9830 diams 338 OElig " +
            "339 oelig 352 Scaron 353 scaron 376 Yuml 710 circ 732 tilde 8194 ensp 8195 emsp 8201 thinsp " +
            "8204 zwnj 8205 zwj 8206 lrm 8207 rlm 8211 ndash 8212 mdash 8224 dagger 8225 Dagger 8240 permil " +
            "161 iexcl 162 cent 163 pound 164 curren 165 yen 166 brvbar 167 sect 168 uml 170 ordf 172 not 173 shy " +
            "175 macr 177 plusmn 181 micro 182 para 183 middot 184 cedil 185 sup1 191 iquest 194 Acirc 195 Atilde " +
            "196 Auml 197 Aring 198 AElig 199 Ccedil 202 Ecirc 203 Euml 206 Icirc 207 Iuml 208 ETH 209 Ntilde " +
            "212 Ocirc 213 Otilde 214 Ouml 215 times 216 Oslash 219 Ucirc 220 Uuml 221 Yacute 222 THORN 223 szlig " +
            "226 acirc 227 atilde 228 auml 229 aring 230 aelig 231 ccedil 234 ecirc 235 euml 238 icirc 239 iuml " +
            "240 eth 241 ntilde 244 ocirc 245 otilde 246 ouml 247 divide 248 oslash",
        };

        [Obsolete("Rimuovere i riferimenti a questa funzione: prossimamente sarà eliminata")]
        static public bool isNumeric(char ch)
        {
            if ((ch >= '0') && (ch <= '9')) return true;
            else return false;
        }

        /// <summary>
        /// Estrae gli ultimi 'length' caratteri di 'param'
        /// </summary>
        [Obsolete("Rimuovere i riferimenti a questa funzione: prossimamente sarà eliminata")]
        static public string Right(string param, int length)
        {
            //start at the index based on the lenght of the sting minus
            //the specified lenght and grab the rest of the string.
            return param.Substring(param.Length - length, length);
        }

        /// <summary>
        /// Semplifica il testo: tutto minuscolo, separatori e caratteri speciali sostituiti da '-',
        /// caratteri accentati sostituiti, trattini multipli ridotti e rimossi agli estremi
        /// </summary>
        [Obsolete("Rimuovere i riferimenti a questa funzione: prossimamente sarà eliminata")]
        static public string RemoveBadChars(string str)
        {
            // Lowercasing comes first so the accented replacements below only need the lowercase
            // forms.
            str = str.ToLower();
            str = str.Replace(".", "-");
            str = str.Replace(" ", "-");
            str = str.Replace(",", "-");
            str = str.Replace("'", "-");
            str = str.Replace('_', '-');
            str = str.Replace("&", "-and-");
            str = str.Replace("@", "-at-");
            str = str.Replace("à", "a");
            str = str.Replace("è", "e");
            str = str.Replace("é", "e");
            str = str.Replace("ì", "i");
            str = str.Replace("ò", "o");
            str = str.Replace("ù", "u");
            str = str.Replace("(", "");
            str = str.Replace(")", "");
            str = str.Replace("\"", "-");
            str = str.Replace("/", "-");
            str = str.Replace(":", "-");
            str = str.Replace(";", "-");
            str = str.Replace("°", "");
            str = str.Replace("^", "");
            str = str.Replace("+", "");
            str = str.Replace("?", "");
            // Replacing "--" repeats until the string stops changing so runs of any length
            // collapse to one dash.
            string prev = str;
            while (true)
            {
                str = str.Replace("--", "-");
                if (str == prev) break;
                prev = str;
            }
            str = str.TrimEnd('-');
            str = str.TrimStart('-');
            return str;
        }

        /// <summary>
        /// Restituisce la sottostringa che inizia dal carattere in posizione startIndex. 
        /// ATTENZIONE !!! E' sempre IMPOSSIBILE ottenere eccezioni. 
        /// </summary>
        static public string SecureSubstring(string value, int startIndex)
        {
            // Passing the full length as the count makes the clipping branch return the whole
            // tail.
            int len = value.Length;
            return SecureSubstring(value, startIndex, len);
        }

        /// <summary>
        /// Restituisce la sottostringa che inizia dal carattere in posizione startIndex e che contiene 
        /// al massimo length caratteri. ATTENZIONE !!! E' sempre IMPOSSIBILE ottenere eccezioni. 
        /// </summary>
        static public string SecureSubstring(string value, int startIndex, int length)
        {
            string result = "";
            int valueLen = value.Length;
            // Out-of-range start, negative length or empty input returns "" instead of throwing; a
            // length that runs past the end is clipped. A null value still throws on Length.
            if (startIndex > valueLen) result = "";
            else if (startIndex < 0) result = "";
            else if (length < 0) result = "";
            else if (valueLen <= 0) result = "";
            else if (startIndex + length > valueLen) result = value.Substring(startIndex);
            else result = value.Substring(startIndex, length);
            return result;
        }

        /// <summary>
        /// Restituisce il codice numerico del carattere
        /// </summary>
        static public int Asc(char ch)
        {
            return ch;
        }

        /// <summary>
        /// Restituisce il carattere corrispondente al codice numerico
        /// </summary>
        static public char Chr(int asciiCode)
        {
            // Convert.ToChar throws for values outside 0..65535.
            return Convert.ToChar(asciiCode);
        }

        /// <summary>
        /// Rimuove tutti i tag HTML lasciando solo il testo
        /// </summary>
        static public string RemoveHTMLTags(string value)
        {
            int tagStart = value.IndexOf("<");
            int tagEnd = 0;
            int textStart = 0;
            int valueLen = value.Length;
            StringBuilder result = new StringBuilder();
            if (tagStart >= 0) tagEnd = value.IndexOf(">", tagStart);
            // The loop stops when a "<" has no later ">", so that tail is kept as text by the
            // final append.
            while (0 <= tagStart && tagStart < tagEnd)
            {
                if (textStart < tagStart) result.Append(value.Substring(textStart, tagStart - textStart));
                // Text resumes after the ">"; the next "<" is searched from tagStart + 1, so a "<"
                // inside a tag starts another tag ending at the same or a later ">".
                textStart = tagEnd + 1;
                tagStart = value.IndexOf("<", tagStart + 1);
                if (tagStart >= 0) tagEnd = value.IndexOf(">", tagStart);
            }
            if (textStart < valueLen) result.Append(value.Substring(textStart, valueLen - textStart));
            return result.ToString();
        }

        /// <summary>
        /// Rimuove i tag HTML di nome tagName (maiuscoli e minuscoli) lasciando il loro contenuto
        /// </summary>
        static public string RemoveHTMLTags(string value, string tagName)
        {
            // Only the all-upper and all-lower spellings of the tag are removed; mixed case such
            // as "<Div>" is left in place.
            tagName = tagName.ToUpper();
            // The trailing space variant catches opening tags that carry attributes; the full tag
            // up to the next ">" is removed.
            RemoveHTMLTags_Tags(ref value, "<" + tagName + " ");
            RemoveHTMLTags_Tags(ref value, "<" + tagName + ">");
            RemoveHTMLTags_Tags(ref value, "<" + tagName + "/>");
            RemoveHTMLTags_Tags(ref value, "</" + tagName + ">");
            tagName = tagName.ToLower();
            RemoveHTMLTags_Tags(ref value, "<" + tagName + " ");
            RemoveHTMLTags_Tags(ref value, "<" + tagName + ">");
            RemoveHTMLTags_Tags(ref value, "<" + tagName + "/>");
            RemoveHTMLTags_Tags(ref value, "</" + tagName + ">");
            return value;
        }

        static private void RemoveHTMLTags_Tags(ref string value, string tagNameSpeficic)
        {
            int tagStart = value.IndexOf(tagNameSpeficic);
            while (tagStart >= 0)
            {
                int tagEnd = value.IndexOf(">", tagStart);
                // A tag with no later ">" stops the loop to avoid removing past the end.
                if (tagEnd > tagStart) value = value.Remove(tagStart, tagEnd - tagStart + 1);
                else break;
                tagStart = value.IndexOf(tagNameSpeficic);
            }
        }

        /// <summary>
        /// Rimuove tutti i caratteri che sono invalidi per formare un nome di file
        /// (sotto Windows in particolare).
        /// Esempi: "\", "/", ":", "*", "?", """, "<", ">", "|"
        /// </summary>
        static public string RemoveBadFilenameChars(string value)
        {
            string result = value;
            char[] list = Path.GetInvalidFileNameChars();
            // Split always returns at least one element, so this test is always true and every
            // invalid character is processed.
            if (value.Split(list).Length > 0)
            {
                for (int i = 0; i < list.Length; i++)
                {
                    result = result.Replace("" + list[i], "");
                }
            }
            return (result);
        }

        /// <summary>
        /// Rimuove tutti i caratteri che sono invalidi per formare un path
        /// (sotto Windows in particolare).
        /// Esempi: "|", "\0"
        /// </summary>
        static public string RemoveBadPathChars(string value)
        {
            string result = value;
            char[] list = Path.GetInvalidPathChars();
            if (value.Split(list).Length > 0)
            {
                for (int i = 0; i < list.Length; i++)
                {
                    result = result.Replace("" + list[i], "");
                }
            }
            return (result);
        }

        /// <summary>
        /// Sostituisce il primo carattere @newChar a tutti i caratteri che sono invalidi per
        /// formare un nome di file con quel carattere (sotto Windows in particolare).
        /// Esempi: "\", "/", ":", "*", "?", """, "<", ">", "|"
        /// </summary>
        static public string ReplaceBadFilenameChars(string value, char newChar)
        {
            string result = value;
            char[] list = Path.GetInvalidFileNameChars();
            if (value.Split(list).Length > 0)
            {
                for (int i = 0; i < list.Length; i++)
                {
                    result = result.Replace(list[i], newChar);
                }
            }
            return (result);
        }

        /// <summary>
        /// Sostituisce il primo carattere @newChar a tutti i caratteri che sono invalidi per
        /// formare un path con quel carattere (sotto Windows in particolare).
        /// Esempi: "|", "\0"
        /// </summary>
        static public string ReplaceBadPathChars(string value, char newChar)
        {
            string result = value;
            char[] list = Path.GetInvalidPathChars();
            if (value.Split(list).Length > 0)
            {
                for (int i = 0; i < list.Length; i++)
                {
                    result = result.Replace(list[i], newChar);
                }
            }
            return (result);
        }

        /// <summary>
        /// Ripristina i caratteri convertiti in entità XML
        /// </summary>
        static public string RestoreBadXMLChars(string str)
        {
            // "&amp;" is restored last, so "&amp;lt;" becomes "&lt;": the exact inverse of
            // ReplaceBadXMLChars.
            str = str.Replace("&lt;", "<");
            str = str.Replace("&gt;", ">");
            str = str.Replace("&quot;", "\"");
            str = str.Replace("&apos;", "'");
            str = str.Replace("&amp;", "&");
            return str;
        }

        /// <summary>
        /// Converte i caratteri riservati XML nelle relative entità
        /// </summary>
        static public string ReplaceBadXMLChars(string str)
        {
            // "&" must be escaped first; done later it would turn the "&" of the entities just
            // produced into "&amp;".
            str = str.Replace("&", "&amp;");
            str = str.Replace("<", "&lt;");
            str = str.Replace(">", "&gt;");
            str = str.Replace("\"", "&quot;");
            str = str.Replace("'", "&apos;");
            return str;
        }

        /// <summary>
        /// Rimuove parole chiave e caratteri pericolosi per le query SQL
        /// </summary>
        static public string RemoveBadSQLChars(string str)
        {
            string[] forbiddenSequences = new string[]
            {
                "delete ", "delete(", "delete (",
                "insert ", "insert(", "insert (",
                "update ", "update(", "update (",
                "drop ", "drop(", "drop (",
                "alter ", "alter(", "alter (",
                "select ", "select(", "select (",
                "chr(", "chr (",
                "char(", "char (",
                "ascii(", "ascii (",
                "count(", "count (",
            };
            string lowerStr = str.ToLower();
            for (int i = 0; i < forbiddenSequences.Length; i++)
            {
                // Every occurrence of each sequence is removed, and the lowered copy is rebuilt
                // after each removal so positions keep matching the original-case string.
                int position;
                while ((position = lowerStr.IndexOf(forbiddenSequences[i])) >= 0)
                {
                    str = str.Remove(position, forbiddenSequences[i].Length);
                    lowerStr = str.ToLower();
                }
            }
            str = str.Replace(";", " ");
            str = str.Replace("'", " ");
            str = str.Replace("´", " ");
            str = str.Replace("’", " ");
            str = str.Replace("\"", " ");
            str = str.Replace("*", " ");
            str = str.Replace("=", " ");
            str = str.Replace("%", " ");
            str = str.Replace("<", " ");
            str = str.Replace(">", " ");
            str = str.Replace("#", " ");
            str = str.Replace("$", " ");
            // "--" is replaced after the single characters, so comment markers made of dashes are
            // broken up here.
            str = str.Replace("--", " ");
            str = str.Replace("\0", " ");
            str = str.Replace("\n", " ");
            str = str.Replace("\r", " ");
            str = str.Replace("\\", " ");
            str = str.Replace("\u001A", " ");
            return str;
        }

        /// <summary>
        /// Rimuove i segni diacritici (accenti) dai caratteri
        /// </summary>
        static public string RemoveDiacritics(string str)
        {
            // Decomposing to FormD separates base letters from combining marks, which are then
            // dropped; FormC recomposes what is left.
            string normalized = str.Normalize(NormalizationForm.FormD);
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < normalized.Length; i++)
            {
                UnicodeCategory category = CharUnicodeInfo.GetUnicodeCategory(normalized[i]);
                if (category != UnicodeCategory.NonSpacingMark)
                {
                    result.Append(normalized[i]);
                }
            }
            return result.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// Converte le entità numeriche HTML (es. "&#224;") nelle entità con nome (es. "&agrave;")
        /// </summary>
        static public string ConvertUnicodeToHTMLEntities(string unicodeString)
        {
            string result = unicodeString;
            foreach (string group in HtmlEntityGroups)
            {
                // Groups are skipped once no "&#" remains; the first group holds the most common
                // codes so typical text needs one pass.
                if (!result.Contains("&#")) continue;
                string[] pairs = group.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // The group is read as alternating code and name tokens; an odd trailing token is
                // ignored by the i + 1 bound.
                for (int i = 0; i + 1 < pairs.Length; i += 2)
                {
                    // Only decimal codes with an exact match are converted; hex forms and codes
                    // not listed are left as they are.
                    result = result.Replace("&#" + pairs[i] + ";", "&" + pairs[i + 1] + ";");
                }
            }
            return result;
        }

        /// <summary>
        /// Converts a long size in bytes to a human readable string
        /// </summary>            
        static public string ConvertBytesToReadableSize(long bytes)
        {
            // Each step divides by 1024 and rounds to one decimal, only when the value is above
            // 1024. Example: 1536000 bytes gives 1500 KB, then 1.5 MB; exactly 1024 bytes stays
            // "1024 B". Number formatting follows the current culture.
            string result = bytes + " B";
            double tempSize = bytes;
            if (tempSize > 1024) { tempSize = Math.Round((tempSize / 1024.0), 1); result = tempSize + " KB"; }
            if (tempSize > 1024) { tempSize = Math.Round((tempSize / 1024.0), 1); result = tempSize + " MB"; }
            if (tempSize > 1024) { tempSize = Math.Round((tempSize / 1024.0), 1); result = tempSize + " GB"; }
            return result;
        }

        /// <summary>
        /// Transform the first letter of each word in capital-styyle (e.g. Ciao Come Va?). If the value is "" then returns "".
        /// </summary>
        static public string CapitalizeWords(string value)
        {
            if (value == null) throw new ArgumentNullException("value");
            if (value.Length == 0) return value;
            char[] array = value.ToCharArray();
            // Only characters right after whitespace are uppercased; the rest of each word keeps
            // its case.
            array[0] = Char.ToUpper(array[0]);
            for (int i = 1; i < array.Length; i++)
            {
                if (Char.IsWhiteSpace(array[i - 1])) array[i] = Char.ToUpper(array[i]);
            }
            return new string(array);
        }

        /// <summary>
        /// Search xmlDocumentContent path identified by nodeNamesHierarchy list and substitute it with newInnerContent
        /// </summary>
        static public void ReplaceRawXMLContent(string xmlDocumentContent, string[] nodeNamesHierarchy, string newInnerContent, out bool contentReplaced, out string newXmlDocumentContent)
        {
            contentReplaced = false;
            newXmlDocumentContent = "";
            bool inOut_contentFound;
            string inOut_innerContent;
            int innerStartPosition;
            int innerEndPosition;
            ExtractRawXMLContent(xmlDocumentContent, nodeNamesHierarchy, out inOut_contentFound, out inOut_innerContent, out innerStartPosition, out innerEndPosition);
            if (inOut_contentFound)
            {
                try
                {
                    // The replacement keeps everything before innerStartPosition and from
                    // innerEndPosition on, so the element tags survive and only the inner text
                    // changes. Any out-of-range position falls into the catch and reports no
                    // replacement.
                    newXmlDocumentContent = xmlDocumentContent.Substring(0, innerStartPosition) + newInnerContent + xmlDocumentContent.Substring(innerEndPosition);
                    contentReplaced = true;
                }
                catch
                {
                    contentReplaced = false;
                    newXmlDocumentContent = "";
                }
            }
        }

        /// Search xmlDocumentContent path identified by nodeNamesHierarchy list 
        static public void ExtractRawXMLContent(string xmlDocumentContent, string[] nodeNamesHierarchy, out bool contentFound, out string innerContent)
        {
            string[] outerContentOfNodeNamesHierarchy;
            ExtractRawXMLContent(xmlDocumentContent, nodeNamesHierarchy, out contentFound, out innerContent, out outerContentOfNodeNamesHierarchy);
        }

        /// Search xmlDocumentContent path identified by nodeNamesHierarchy list 
        static public void ExtractRawXMLContent(string xmlDocumentContent, string[] nodeNamesHierarchy, out bool contentFound, out string innerContent, out int innerStartPosition, out int innerEndPosition)
        {
            int outerStartPosition;
            int outerEndPosition;
            string[] outerContentOfNodeNamesHierarchy;
            ExtractRawXMLContent(xmlDocumentContent, nodeNamesHierarchy, out contentFound, out innerContent, out innerStartPosition, out innerEndPosition, out outerStartPosition, out outerEndPosition, out outerContentOfNodeNamesHierarchy);
        }

        /// Search xmlDocumentContent path identified by nodeNamesHierarchy list 
        static public void ExtractRawXMLContent(string xmlDocumentContent, string[] nodeNamesHierarchy, out bool contentFound, out string innerContent, out string[] outerContentOfNodeNamesHierarchy)
        {
            int innerStartPosition;
            int innerEndPosition;
            int outerStartPosition;
            int outerEndPosition;
            ExtractRawXMLContent(xmlDocumentContent, nodeNamesHierarchy, out contentFound, out innerContent, out innerStartPosition, out innerEndPosition, out outerStartPosition, out outerEndPosition, out outerContentOfNodeNamesHierarchy);
        }

        /// Search xmlDocumentContent multiple paths (identified by nodeNamesHierarchy list) inside a list and it has not start or anme position for those elements because they are discovered in a loop        
        static public void ExtractRawXMLContent(string xmlDocumentContent, string[] nodeNamesHierarchy, out bool contentFound, out string[] listOfInnerContent)
        {
            string[] outerContentOfNodeNamesHierarchy;
            ExtractRawXMLContent(xmlDocumentContent, nodeNamesHierarchy, out contentFound, out listOfInnerContent, out outerContentOfNodeNamesHierarchy);
        }

        /// Search xmlDocumentContent multiple paths (identified by nodeNamesHierarchy list) inside a list and it has not start or anme position for those elements because they are discovered in a loop
        static public void ExtractRawXMLContent(string xmlDocumentContent, string[] nodeNamesHierarchy, out bool contentFound, out string[] listOfInnerContent, out string[] outerContentOfNodeNamesHierarchy)
        {
            listOfInnerContent = null;
            string innerContent;
            int innerStartPosition;
            int innerEndPosition;
            int outerStartPosition;
            int outerEndPosition;
            ExtractRawXMLContent(xmlDocumentContent, nodeNamesHierarchy, out contentFound, out innerContent, out innerStartPosition, out innerEndPosition, out outerStartPosition, out outerEndPosition, out outerContentOfNodeNamesHierarchy);
            if (contentFound)
            {
                List<string> list = new List<string>();
                // The second-to-last level holds the parent element whose children are enumerated;
                // with a single-name hierarchy the index is -1 and the result is not found.
                int prePenultimateElementPosition = outerContentOfNodeNamesHierarchy.Length - 2;
                if (prePenultimateElementPosition >= outerContentOfNodeNamesHierarchy.Length || prePenultimateElementPosition < 0) contentFound = false;
                else
                {
                    string previousXML = outerContentOfNodeNamesHierarchy[prePenultimateElementPosition];
                    string[] lastElementName = new string[] { nodeNamesHierarchy[nodeNamesHierarchy.Length - 1] };
                    string[] prevOuter;
                    string newOuter = "";
                    while (contentFound)
                    {
                        // Each pass searches only for the last element name within the remaining
                        // parent text, then cuts that text after the match so the next pass finds
                        // the following sibling.
                        ExtractRawXMLContent(previousXML, lastElementName, out contentFound, out innerContent, out innerStartPosition, out innerEndPosition, out outerStartPosition, out outerEndPosition, out prevOuter);
                        if (contentFound)
                        {
                            list.Add(innerContent);
                            // The last slot of the outer array ends up as the concatenation of
                            // every matched sibling element rather than only the first one.
                            newOuter += prevOuter[prevOuter.Length - 1];
                            previousXML = SecureSubstring(previousXML, outerEndPosition);
                        }
                        else break;
                    }
                    // Found only if at least one sibling was collected, regardless of the first
                    // full-path search.
                    contentFound = (list.Count > 0);
                    listOfInnerContent = list.ToArray();
                    outerContentOfNodeNamesHierarchy[outerContentOfNodeNamesHierarchy.Length - 1] = newOuter;
                }
            }
        }

        /// Search xmlDocumentContent path identified by nodeNamesHierarchy list 
        static public void ExtractRawXMLContent(string xmlDocumentContent, string[] nodeNamesHierarchy, out bool contentFound, out string innerContent, out int innerStartPosition, out int innerEndPosition, out int outerStartPosition, out int outerEndPosition, out string[] outerContentOfNodeNamesHierarchy)
        {
            // Every out parameter is preset to its not-found value so early exits leave "", -1 and
            // false.
            outerContentOfNodeNamesHierarchy = new string[nodeNamesHierarchy.Length];
            innerContent = "";
            innerStartPosition = -1;
            innerEndPosition = -1;
            outerStartPosition = -1;
            outerEndPosition = -1;
            contentFound = false;
            // cycle options
            for (int retryCounter = 0; retryCounter < 1; retryCounter++)
            {
                string startMarker = "<";
                string endMarker = ">";
                for (int nodeNamesHierarchyIndex = 0; nodeNamesHierarchyIndex < nodeNamesHierarchy.Length; nodeNamesHierarchyIndex++)
                {
                    // The start marker has no closing ">", so "<item" also matches "<item
                    // attr=...>" and "<items>"; the end marker includes ">" and must match
                    // exactly.
                    string nodeStartPath = startMarker + nodeNamesHierarchy[nodeNamesHierarchyIndex];
                    string nodeEndPath = startMarker + "/" + nodeNamesHierarchy[nodeNamesHierarchyIndex] + endMarker;

                    int outerStartPositionForFunction;
                    int outerEndPositionForFunction;
                    if (nodeNamesHierarchyIndex == 0)
                    {
                        outerContentOfNodeNamesHierarchy[nodeNamesHierarchyIndex] = ExtractFirstFullElementByMarker(xmlDocumentContent, nodeStartPath, nodeEndPath, out outerStartPosition, out outerEndPosition);
                    }
                    else
                    {
                        outerContentOfNodeNamesHierarchy[nodeNamesHierarchyIndex] = ExtractFirstFullElementByMarker(outerContentOfNodeNamesHierarchy[nodeNamesHierarchyIndex - 1], nodeStartPath, nodeEndPath, out outerStartPositionForFunction, out outerEndPositionForFunction);
                        // "outerStartPositionForFunction" "outerEndPositionForFunction" are relative to the contained string, while "outerStartPosition" "outerEndPosition" must be relative to the full string. Let's add them
                        outerStartPosition = outerStartPosition + outerStartPositionForFunction;
                        // The child's offsets are relative to the parent's outer content, which
                        // begins at the old outerStartPosition.
                        outerEndPosition = outerStartPosition - outerStartPositionForFunction + outerEndPositionForFunction;
                    }

                    // An empty outer content at any level means that level was not found; the
                    // search stops and contentFound stays false.
                    if (outerContentOfNodeNamesHierarchy[nodeNamesHierarchyIndex] == "")
                    {
                        outerStartPosition = -1;
                        outerEndPosition = -1;
                        break;
                    }

                    if (nodeNamesHierarchyIndex == nodeNamesHierarchy.Length - 1)
                    {
                        // In this case Inner content is discovered
                        // What is between last open tag and last close tag ?
                        string lastOuterContent = outerContentOfNodeNamesHierarchy[nodeNamesHierarchy.Length - 1];
                        // Inner content starts right after the first ">" of the last element, so
                        // attributes on its opening tag are skipped.
                        outerStartPositionForFunction = lastOuterContent.IndexOf(endMarker) + endMarker.Length;
                        // LastIndexOf takes the closing tag at the very end of the element, so
                        // nested elements of the same name stay inside the inner content.
                        outerEndPositionForFunction = lastOuterContent.LastIndexOf(nodeEndPath);
                        int length = outerEndPositionForFunction - outerStartPositionForFunction;
                        // SecureSubstring is used because a negative or oversized length here must
                        // yield "" or a clipped string rather than an exception.
                        innerContent = SecureSubstring(lastOuterContent, outerStartPositionForFunction, length);
                        innerStartPosition = outerStartPosition + outerStartPositionForFunction;
                        innerEndPosition = innerStartPosition + length;
                        contentFound = true;
                    }
                }
                if (contentFound) return;
            }
        }

        /// Search a text like <marker>Text To Find</marker> with startMarker = "<marker>" and endMarker = "</marker>"
        static public string ExtractFirstFullElementByMarker(string content, string startMarker, string endMarker)
        {
            int containedPosition = 0;
            int outeStartPosition, outerEndPosition;
            return ExtractNextFullElementByMarker(content, startMarker, endMarker, ref containedPosition, out outeStartPosition, out outerEndPosition);
        }

        /// Search a text like <marker>Text To Find</marker> with startMarker = "<marker>" and endMarker = "</marker>"
        static public string ExtractFirstFullElementByMarker(string content, string startMarker, string endMarker, out int containedPosition)
        {
            containedPosition = 0;
            int outeStartPosition, outerEndPosition;
            return ExtractNextFullElementByMarker(content, startMarker, endMarker, ref containedPosition, out outeStartPosition, out outerEndPosition);
        }

        /// Search a text like <marker>Text To Find</marker> with startMarker = "<marker>" and endMarker = "</marker>"
        static public string ExtractFirstFullElementByMarker(string content, string startMarker, string endMarker, out int outerStartPosition, out int outerEndPosition)
        {
            int containedPosition = 0;
            return ExtractNextFullElementByMarker(content, startMarker, endMarker, ref containedPosition, out outerStartPosition, out outerEndPosition);
        }

        /// Search a text like <marker>Text To Find</marker> with startMarker = "<marker>" and endMarker = "</marker>"
        static public string ExtractFirstFullElementByMarker(string content, string startMarker, string endMarker, out int containedPosition, out int outerStartPosition, out int outerEndPosition)
        {
            containedPosition = 0;
            return ExtractNextFullElementByMarker(content, startMarker, endMarker, ref containedPosition, out outerStartPosition, out outerEndPosition);
        }

        /// Search a text like <marker>Text To Find</marker> with startMarker = "<marker>" and endMarker = "</marker>"
        static public string ExtractNextFullElementByMarker(string content, string startMarker, string endMarker, ref int containedPosition)
        {
            int outerStartPosition, outerEndPosition;
            return ExtractNextFullElementByMarker(content, startMarker, endMarker, ref containedPosition, out outerStartPosition, out outerEndPosition);
        }

        /// Search a text like <marker>Text To Find</marker> with startMarker = "<marker>" and endMarker = "</marker>"
        static public string ExtractNextFullElementByMarker(string content, string startMarker, string endMarker, ref int containedPosition, out int outerStartPosition, out int outerEndPosition)
        {
            // Positions stay -1 and the result "" when the start marker is not found from
            // containedPosition on.
            outerStartPosition = -1;
            outerEndPosition = -1;
            string outerContent = "";
            if (containedPosition < 0) containedPosition = 0;
            // containedPosition is updated to where the start marker was found, so a caller
            // looping with the same variable must advance it itself before the next call.
            containedPosition = content.IndexOf(startMarker, containedPosition);
            if (containedPosition >= 0)
                outerContent = ExtractFullElementByMarker(content, startMarker, endMarker, containedPosition + startMarker.Length, out outerStartPosition, out outerEndPosition);
            return outerContent;
        }

        /// Search a text like <marker>Text To Find</marker> with startMarker = "<marker>" and endMarker = "</marker>"
        static public string ExtractFullElementByMarker(string content, string startMarker, string endMarker, int containedPosition)
        {
            int outerStartPosition, outerEndPosition;
            return ExtractFullElementByMarker(content, startMarker, endMarker, containedPosition, out outerStartPosition, out outerEndPosition);
        }

        /// Search a text like <marker>Text To Find</marker> with startMarker = "<marker>" and endMarker = "</marker> inside a bigger text
        static public string ExtractFullElementByMarker(string content, string startMarker, string endMarker, int containedPosition, out int outerStartPosition, out int outerEndPosition)
        {
            string outerContent = "";
            outerStartPosition = -1;
            outerEndPosition = -1;
            // LastIndexOf searching backward from containedPosition finds the start marker that
            // opens at or before that point, so a caller can pass an index that falls inside the
            // marker text itself.
            if (containedPosition < 0) containedPosition = 0;
            int iStart = content.LastIndexOf(startMarker, containedPosition);
            int iEnd = 0;
            if (iStart >= 0)
            {
                iEnd = content.IndexOf(endMarker, iStart);
                if ((iStart >= 0) && (iStart < iEnd) && (containedPosition < iEnd))
                {
                    outerContent = content.Substring(iStart, iEnd - iStart + endMarker.Length);
                    outerStartPosition = iStart;
                    outerEndPosition = iEnd + endMarker.Length;
                }
            }
            // Nested elements with the same start marker would otherwise end at the first inner
            // end marker; each extra start marker found inside the current span pushes the end one
            // end marker further. For "<a><a>x</a></a>" the first match is "<a><a>x</a>", the
            // inner "<a" at offset 3 moves the end to the second "</a>".
            if (outerContent != "")
            {
                // If content has another start marker inside then make a loop
                int iNext = outerContent.IndexOf(startMarker, 1);
                // Loop content finding other end per every new start found
                while (iNext >= 0)
                {
                    // Running out of end markers (IndexOf returns -1, so iStart < iEnd fails)
                    // makes the whole search fail with "" and -1 positions instead of returning a
                    // partial element.
                    iEnd = content.IndexOf(endMarker, iEnd + 1);
                    if ((iStart >= 0) && (iStart < iEnd) && (containedPosition < iEnd))
                    {
                        outerContent = content.Substring(iStart, iEnd - iStart + endMarker.Length);
                        outerStartPosition = iStart;
                        outerEndPosition = iEnd + endMarker.Length;
                        iNext = outerContent.IndexOf(startMarker, iNext + 1);
                    }
                    else
                    {
                        outerStartPosition = -1;
                        outerEndPosition = -1;
                        return "";
                    }
                }
            }
            return outerContent;
        }

        /// <summary>
        /// Conta le occorrenze di toCount all'interno di content
        /// </summary>
        static public int Count(string content, string toCount)
        {
            if (content.Length == 0) return 0;
            if (toCount.Length == 0) return 0;
            int position = -1;
            int count = 0;
            while (true)
            {
                position = content.IndexOf(toCount, position + 1);
                if (position >= 0) count++;
                else break;
            }
            return count;
        }
        
        /// Romanization_of_Russian mode
        static public string RomanizationOfRussian(ERomanizationMode mode, string value)
        {
            string result = value;
            string sReplacings = "";
            string sSource = "а б в г д е ё  ж  з и й к л м н о п р с т у ф х  ц  ч  ш  щ    ъ  ы ь э ю  я А Б В Г Д Е Ё  Ж  З И Й К Л М Н О П Р С Т У Ф Х  Ц  Ч  Ш  Щ    Ъ  Ы Ь Э Ю  Я";
            string[] arrSource;
            string[] arrReplacing;
            switch (mode)
            {
                case ERomanizationMode.Passport2010__GOST52535_1_2006:
                default:
                    sReplacings = "a b v g d e e  zh z i i k l m n o p r s t u f kh tc ch sh shch -  y - e iu ia A B V G D E E  Zh Z I I K L M N O P R S T U F Kh Tc Ch Sh Shch -  Y - E Iu Ia";
                    break;
            }
            // Source and replacement lists are split on spaces and paired by index, so both must
            // keep the same number of tokens.
            arrSource = (sSource.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries));
            arrReplacing = sReplacings.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < arrSource.Length; i++)
            {
                string ss = arrSource[i];
                string ss2 = arrReplacing[i];
                // Replacements run one letter at a time over the whole string; output letters are
                // Latin and never match a later Cyrillic source.
                result = result.Replace(ss, ss2);
            }
            return (result);
        }

        /// For Regex Replaces     
        static public string NormalizeLineFeed(string value)
        {
            string result = value;
            string temporaryReplacement_ZZ = "_A_C_C_A_P_O_";
            // Every line break form goes to a placeholder first so the final step can emit "\r\n"
            // without the earlier replacements splitting it again. "\r\n" is handled before "\n\r"
            // so "\r\n\r" keeps its first pair.
            result = result.Replace("\r\n", temporaryReplacement_ZZ);
            result = result.Replace("\n\r", temporaryReplacement_ZZ);
            result = result.Replace("\n", temporaryReplacement_ZZ);
            result = result.Replace("\r", temporaryReplacement_ZZ);
            result = result.Replace(temporaryReplacement_ZZ, "\r\n");
            return result;
        }

        /// <summary>
        /// Verifica se fullText soddisfa il filtro avanzato (non sensibile a maiuscole/minuscole)
        /// </summary>
        static public bool MatchFilter(string fullText, string advancedFilter, string[] AND_Keywords, string[] OR_Keywords, string[] NOT_Keywords)
        {
            return MatchFilter(fullText, advancedFilter, AND_Keywords, OR_Keywords, NOT_Keywords, false);
        }

        /// <summary>
        /// Verifica se fullText soddisfa il filtro avanzato: gruppi separati dalle parole OR, termini
        /// separati dalle parole AND, termini preceduti da una parola NOT devono essere assenti
        /// </summary>
        static public bool MatchFilter(string fullText, string advancedFilter, string[] AND_Keywords, string[] OR_Keywords, string[] NOT_Keywords, bool caseSensitive)
        {
            // A blank filter matches everything.
            if (advancedFilter.Trim() == "") return true;
            fullText = fullText.Trim();
            if (!caseSensitive) fullText = fullText.ToLower();
            bool matched = false;
            // OR keywords split the filter into groups; the text matches when any group has all
            // its terms satisfied.
            string[] orGroups = advancedFilter.Trim().Split(OR_Keywords, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < orGroups.Length; i++)
            {
                bool groupMatched = true;
                string[] andTerms = orGroups[i].Trim().Split(AND_Keywords, StringSplitOptions.RemoveEmptyEntries);
                for (int j = 0; j < andTerms.Length; j++)
                {
                    bool negated = false;
                    // A leading space is added so a NOT keyword written with a leading space, such
                    // as " NOT ", also matches at the start of the term.
                    string term = " " + andTerms[j];
                    for (int k = 0; k < NOT_Keywords.Length; k++)
                    {
                        if (term.StartsWith(NOT_Keywords[k]))
                        {
                            negated = true;
                            term = term.Substring(NOT_Keywords[k].Length);
                            break;
                        }
                    }
                    term = term.Trim();
                    if (!caseSensitive) term = term.ToLower();
                    // An empty term after trimming is contained in any text, so it passes when
                    // plain and fails when negated.
                    if (negated) groupMatched &= !fullText.Contains(term);
                    else groupMatched &= fullText.Contains(term);
                    if (!groupMatched) break;
                }
                matched |= groupMatched;
                if (matched) break;
            }
            return matched;
        }
    }
}
