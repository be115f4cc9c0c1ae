/*
 * Encodes and decodes strings as prefixed codes. The leading digits name a CodingType ("0" is one
 * character; "10", "20" and "30" are two), and the rest is the payload handled by the matching
 * SFKBaseEncoder. GetCodingType reads the prefix and GetEncoder maps the type to a new encoder
 * instance. Encode, Decode and CheckCode chain these with ComposeCode, which adds the prefix, and
 * GetTrueCode, which strips it. A code with an unknown prefix yields no encoder, so Encode and
 * Decode return "" and CheckCode returns false.
 */
namespace Dalnevia.Security.SFK
{
    /// <summary>
    /// Rappresenta un oggetto per la codifica e decodifica delle stringhe
    /// attenendosi al sistema implementato in SFK
    /// </summary>
    public class SFKManager
    {

        #region Nested types

        /// <summary>
        /// Specifica il tipo di codifica dei codici SFK
        /// </summary>
        public enum CodingType
        {
            #region Members : Enumeration items
            /// <summary>
            /// The numeric values are not used as prefixes; the prefix strings are fixed separately
            /// in ComposeCode and GetCodingType.
            /// </summary>
            Undefined = -1, Semplice0 = 0, Doppia10 = 1, ConvoXOR20 = 2, ConvoXORT30 = 3
            #endregion
        }

        #endregion

        #region Static members

        #region Private

        /// <summary>
        /// Strips the prefix that ComposeCode adds: one character for Semplice0 and two for the
        /// others. For example, "20abc" with ConvoXOR20 gives "abc", while Undefined gives "".
        /// </summary>
        private static string GetTrueCode(string strCode, CodingType ct)
        {
            string rc = "";
            switch (ct)
            {
                case CodingType.Semplice0:
                    rc = strCode.Substring(1);
                    break;
                case CodingType.Doppia10:
                case CodingType.ConvoXOR20:
                case CodingType.ConvoXORT30:
                    rc = strCode.Substring(2);
                    break;
            }
            return rc;
        }

        /// <summary>
        /// Inverse of GetTrueCode. Undefined gives "" whatever the payload is.
        /// </summary>
        private static string ComposeCode(string trueCode, CodingType ct)
        {
            string rc = "";
            switch (ct)
            {
                case CodingType.Semplice0:
                    rc = "0" + trueCode;
                    break;
                case CodingType.Doppia10:
                    rc = "10" + trueCode;
                    break;
                case CodingType.ConvoXOR20:
                    rc = "20" + trueCode;
                    break;
                case CodingType.ConvoXORT30:
                    rc = "30" + trueCode;
                    break;
            }
            return rc;
        }

        #endregion

        #region Public

        #region GetCodingType

        /// <summary>
        /// Recupera il tuipo di codifica da una stringa cifrata
        /// </summary>
        public static CodingType GetCodingType(string strCode)
        {
            // The order of the checks lets the one-character prefix be tested before the length
            // check that the two-character prefixes need. For example, "0" is Semplice0, "1" is
            // Undefined, "15x" is Undefined and "10x" is Doppia10.
            CodingType ct = CodingType.Undefined;
            if (strCode.Length <= 0) { ct = CodingType.Undefined; }
            else if (strCode.Substring(0, 1) == "0") ct = CodingType.Semplice0;
            else if (strCode.Length <= 1) { ct = CodingType.Undefined; }
            else if (strCode.Substring(0, 2) == "10") ct = CodingType.Doppia10;
            else if (strCode.Substring(0, 2) == "20") ct = CodingType.ConvoXOR20;
            else if (strCode.Substring(0, 2) == "30") ct = CodingType.ConvoXORT30;
            return ct;
        }

        #endregion

        #region GetEncoder

        /// <summary>
        /// Picks the encoder from the code's own prefix.
        /// </summary>
        public static SFKBaseEncoder GetEncoder(string strCode)
        {
            CodingType ct = GetCodingType(strCode);
            return GetEncoder(ct);
        }

        /// <summary>
        /// Returns a new encoder on each call, or null for Undefined or any value not listed.
        /// </summary>
        public static SFKBaseEncoder GetEncoder(CodingType codingType)
        {
            SFKBaseEncoder rc = null;
            switch (codingType)
            {
                case CodingType.Semplice0:
                    rc = new Semplice0();
                    break;
                case CodingType.Doppia10:
                    rc = new Doppia10();
                    break;
                case CodingType.ConvoXOR20:
                    rc = new ConvoXOR20();
                    break;
                case CodingType.ConvoXORT30:
                    rc = new ConvoXORT30();
                    break;
                default:
                    break;
            }
            return rc;
        }


        #endregion

        #region Encode
        /// <summary>
        /// Desrive un metodo per la codificazione di una stringa in base 
        /// ad un algoritmo di codifica specifico.
        /// </summary>
        /// <param name="strInfoToCode">Stringa da cofificare</param>
        /// <param name="ct">Algoritmo da utilizzare</param>
        public static string Encode(string strInfoToCode, CodingType ct)
        {
            string rc = "";
            SFKBaseEncoder
                encoder = GetEncoder(ct);

            // An empty input or an unknown type returns "" instead of a prefix with no payload.
            if (encoder != null && strInfoToCode != "")
                rc = ComposeCode(encoder.Encode(strInfoToCode), ct);
            return rc;
        }

        #endregion

        #region Decode

        /// <summary>
        /// Decodifica una stringa SFK
        /// </summary>
        public static string Decode(string strCode)
        {
            string rc = "";
            CodingType ct = GetCodingType(strCode);
            SFKBaseEncoder encoder = GetEncoder(ct);

            // The prefix selects both the encoder and how many characters GetTrueCode removes, so
            // the payload passed to the encoder never includes the prefix.
            if (encoder != null && strCode != "")
                rc = encoder.Decode(GetTrueCode(strCode, ct));

            return rc;
        }

        #endregion

        #region CheckCode

        /// <summary>
        /// Verifica la corrispondenza tra la chiave SFK e il relativo algoritmo
        /// </summary>
        public static bool CheckCode(string strCode)
        {
            bool rc = false;
            CodingType ct = GetCodingType(strCode);
            SFKBaseEncoder encoder = GetEncoder(ct);

            // Prefix handling is the same as in Decode, but the encoder's own CheckCode judges the
            // stripped payload.
            if (encoder != null && strCode != "")
                rc = encoder.CheckCode(GetTrueCode(strCode, ct));

            return rc;
        }

        #endregion

        #endregion

        #endregion
    }
}
