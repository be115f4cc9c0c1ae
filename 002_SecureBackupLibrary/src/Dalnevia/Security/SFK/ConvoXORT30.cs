/*
 * Turns a string into a code of digits and letters and back. Encode chains each character's code
 * by XOR with the previous result and one pi digit, and writes every result as three decimal
 * digits. It then folds digit pairs below 52 into single letters and appends a three-digit XOR
 * checksum. Decode undoes the folding and the XOR chain, and CheckCode recomputes the checksum.
 * The lookup tables are per instance and are filled on the first Encode or Decode.
 */
using System;

namespace Dalnevia.Security.SFK
{
    public class ConvoXORT30 : SFKBaseEncoder
    {

        /// <summary>
        /// The alphabet is kept both as 52 one-letter strings, indexed by Encode, and as one string
        /// whose IndexOf turns a letter back into its pair value in Decode.
        /// </summary>
        int[] CODIFICA_30_PI = new int[15];
        string[] CODIFICA_30_ALPHA = new string[52];
        string CODIFICA_30_ALPHA_EXT = null;
        bool CODIFICA_30_MEM_INIT = false;


        private void Codifica_30_MemInit()
        {
            String PI, ALPHA;
            int i;

            PI = "314159265358979";
            ALPHA = "qazTDZQcrtgbyOJBIHhnujlpLMPmiVUkoKNGRSwsxFXEedCYfvAW";

            for (i = 0; i < 15; i++)
            {
                CODIFICA_30_PI[i] = (int)double.Parse(PI.Substring(i, 1));
            }
            for (i = 0; i < 52; i++)
            {
                CODIFICA_30_ALPHA[i] = ALPHA.Substring(i, 1);
            }

            CODIFICA_30_ALPHA_EXT = ALPHA;
        }



        //
        // Encodes the 'strInfo' string into a protected string with SFK.
        //
        // This function uses an algorithm with XOR operations with the digits of pi. Also a controll character is added at the end
        // and some substitutions of digit pairs with letters are performed.
        //
        public override string Encode(string strInfo)
        {
            string result;

            string s_int2Str, strChars, s_intOut;
            int i00, index;
            int xCode, xLen;
            int i, charAt;
            byte xorCtrl;

            string digits;

            if (!CODIFICA_30_MEM_INIT)
            {
                Codifica_30_MemInit();
                CODIFICA_30_MEM_INIT = true;
            }

            i00 = 0;
            index = 2;
            xCode = 23;
            digits = null;
            strChars = "";
            xLen = strInfo.Length;
            // With the starting key 23 and the character 'A' (65), 65 ^ 23 = 86, written as "086".
            // Index then moves to 3, and 86 ^ 4 (the third pi digit) = 82 becomes the key for the
            // next character.
            for (i = 0; i < xLen; i++)
            {
                charAt = Convert.ToInt32(strInfo.Substring(i, 1)[0]);

                xCode = charAt ^ xCode;

                s_int2Str = "000" + xCode;
                // Only the last three digits are kept, zero-padded, so Decode can read the stream
                // in fixed groups of three.
                digits = StringSupport.SecureSubstring(s_int2Str, s_int2Str.Length - 3, 3);
                strChars += digits;

                index++;
                if (index > 15) index = 1;
                xCode = xCode ^ CODIFICA_30_PI[index - 1];
            }


            result = "";
            xorCtrl = 0;
            xLen = strChars.Length;
            for (i = 0; i < xLen; i++)
            {
                // Reads two digits; at the final position only one is left and it is copied as is.
                // A pair below 52 becomes one letter and both digits are consumed; otherwise only
                // the first digit is emitted. For example, "086" gives "08" as letter 8, then the
                // lone "6".
                digits = StringSupport.SecureSubstring(strChars, i, 2);   //!!!substituto!!!//
                if (digits.Length > 1)
                {
                    i00 = (int)double.Parse(digits);
                    if (i00 < 52)
                    {
                        digits = CODIFICA_30_ALPHA[i00];
                        i++;
                    }
                    else
                    {
                        digits = strChars.Substring(i, 1);
                    }
                }

                result += digits;

                // Each emitted piece is a single character, so the checksum is the XOR of every
                // output character, which is exactly what CheckCode recomputes. Being a byte, it
                // always fits in three digits.
                xorCtrl ^= (byte)Convert.ToInt32(digits.Substring(0, 1)[0]);   //!!!controllo!!!//
            }

            s_intOut = "000" + xorCtrl;
            result += StringSupport.SecureSubstring(s_intOut, s_intOut.Length - 3, 3);
            return result;
        }


        //
        // Decodes a SFK protected string into an enriched string
        //
        public override string Decode(string strInfo)
        {
            string result;

            string strChars, strGroup;
            int i00, index;
            int oldCode, newCode, tmp;
            int xLen;
            int i;
            string chars;

            if (!CODIFICA_30_MEM_INIT)
            {
                Codifica_30_MemInit();
                CODIFICA_30_MEM_INIT = true;
            }

            // The last three characters are the checksum and are not decoded. Digits pass through,
            // while a letter becomes its alphabet position as two digits (position 8 gives "08"),
            // rebuilding Encode's digit stream.
            xLen = strInfo.Length - 3;
            strChars = "";
            strGroup = "";
            i00 = 0;
            for (i = 0; i < xLen; i++)
            {
                strGroup = strInfo.Substring(i, 1);
                if (strGroup.Length > 0) if ('0' <= strGroup.Substring(0, 1)[0] && strGroup.Substring(0, 1)[0] <= '9') i00 = (int)double.Parse(strGroup); else i00 = 0; else i00 = 0;
                if (i00 == 0)
                {
                    if (strGroup == "0")
                    {
                        strChars += strGroup;
                    }
                    else
                    {
                        i00 = CODIFICA_30_ALPHA_EXT.IndexOf(strGroup);
                        chars = "00" + i00;
                        strChars += StringSupport.SecureSubstring(chars, chars.Length - 2, 2);
                    }
                }
                else
                {
                    strChars += strGroup;
                }
            }

            // The first pass moves index to 2 and XORs 22 with the pi digit 1, giving 23, Encode's
            // starting key. After that, oldCode is the previous three-digit group, which mirrors
            // Encode's chaining.
            index = 1;
            oldCode = 22;
            result = "";
            xLen = strChars.Length;
            for (i = 0; i < xLen; i += 3)
            {
                index++;
                if (index > 15) index = 1;
                oldCode = oldCode ^ CODIFICA_30_PI[index - 1];
                tmp = (int)double.Parse(StringSupport.SecureSubstring(strChars, i, 3));
                newCode = oldCode ^ tmp;
                // A result of 256 or more is not turned into a character; tmp is zeroed, so the
                // next group is chained from 0.
                if (newCode < 256)
                {
                    int auxXOR = oldCode ^ tmp;
                    char auxChar = (char)auxXOR;
                    result += auxChar;
                }
                else
                {	//Probably a decrypted sequence was not correct
                    tmp = 0;
                    result += strGroup;	//adding undecrypted character
                }
                oldCode = tmp;
            }

            return result;
        }


        /// <summary>
        /// Returns true only when the last three characters equal the XOR of all preceding
        /// character codes, zero-padded to three digits.
        /// </summary>
        public override bool CheckCode(string strInfo)
        {
            string xorChk, s00;
            int xorCtrl, inLen, i;

            xorChk = StringSupport.SecureSubstring(strInfo, strInfo.Length - 3, 3);

            xorCtrl = 0;
            inLen = strInfo.Length - 3;
            for (i = 0; i < inLen; i++)
            {
                s00 = strInfo.Substring(i, 1);
                xorCtrl = xorCtrl ^ Convert.ToInt32(s00.Substring(0, 1)[0]);
            }
            s00 = "000" + xorCtrl;
            s00 = StringSupport.SecureSubstring(s00, s00.Length - 3, 3);
            if (s00 == xorChk) return true; else return false;
        }

    }
}
