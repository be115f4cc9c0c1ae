/*
 * Abstract base for reversible text encoders whose subclasses build Encode, Decode and CheckCode
 * from the protected steps here, which all work on strings of '0' and '1' characters. Text becomes
 * 8 digits per character, Hamming check bits can be inserted, verified and stripped, blocks of
 * digits can be swapped, flipped or reversed, and a digit string is packed five digits per
 * character through a 32-entry table. Each step has an inverse here or is its own inverse, so a
 * decoder applies the inverse steps in reverse order.
 */
using System;

namespace Dalnevia.Security.SFK
{
    public abstract class SFKBaseEncoder
    {
        public abstract string Encode(string strInfo);
        public abstract string Decode(string strInfo);
        public abstract bool CheckCode(string strInfo);

        #region Convert
        /// <summary>
        /// Reads the digits as an unsigned binary number, most significant first: each digit is
        /// parsed and weighted by 2 to the power of its distance from the end, so "101" gives 1·4 +
        /// 0·2 + 1·1 = 5, and an empty string gives 0.
        /// </summary>
        protected int Convert_BinaryToLong(string strBinary)
        {
            int lngLong = 0;
            int lngCount;
            int lngEnd;

            lngEnd = strBinary.Length;
            for (lngCount = 0; lngCount < lngEnd; lngCount++)
            {
                int lngVal = (int)double.Parse(strBinary.Substring(lngCount, 1));
                lngLong += lngVal * (int)Math.Pow(2, lngEnd - lngCount - 1);
            }

            return lngLong;
        }
        /// <summary>
        /// Builds the binary form by repeated halving, putting each remainder in front, so 5 gives
        /// "101"; the do-while emits at least one digit, so 0 gives "0". No padding is added,
        /// callers pad as they need.
        /// </summary>
        protected string Convert_LongToBinary(int lngLong)
        {
            string strBinary = "";
            string strVal = "";
            int lngVal = lngLong;

            do
            {
                if (lngVal % 2 > 0)
                {
                    strVal = "1";
                }
                else
                {
                    strVal = "0";
                }
                strBinary = strVal.Trim() + strBinary;
                lngVal = lngVal / 2;
            } while (lngVal > 0);

            return strBinary;
        }
        protected string Convert_StringToBinary(string strString)
        {
            int lngCounter;
            string strBinary = "";

            strBinary = "";
            for (lngCounter = 0; lngCounter < strString.Length; lngCounter++)
            {
                string strChar = strString.Substring(lngCounter, 1);
                char charTemp = Convert.ToChar(strChar);
                // Pads with eight zeros and keeps the last eight digits, so each character yields
                // exactly 8 digits: 'A' (65) gives "1000001", padded "000000001000001", kept
                // "01000001". Character codes above 255 keep only their low 8 bits.
                string strBin = "00000000" + Convert_LongToBinary(charTemp);
                strBinary += StringSupport.SecureSubstring(strBin, strBin.Length - 8, 8);
            }

            return strBinary;
        }
        protected string Convert_BinaryToString(string strBinary)
        {
            int lngBinCount;
            string strString = "";

            // Inverse of Convert_StringToBinary: each run of 8 digits, read by
            // Convert_BinaryToLong, becomes one character.
            for (lngBinCount = 0; lngBinCount < strBinary.Length; lngBinCount += 8)
            {
                strString = strString + (char)Convert_BinaryToLong(StringSupport.SecureSubstring(strBinary, lngBinCount, 8));
            }

            return strString;
        }
        protected string Convert_BinaryToAlpha(string strCode)
        {
            int lngCounter;
            string strValue = "";

            // Packs full 5-digit groups through the table, but the loop stops while at least one
            // digit is still left: for 10 digits only the first group is packed and lngCounter
            // ends at 6; for 11 digits two groups are packed and it ends at 11.
            for (lngCounter = 1; lngCounter <= strCode.Length - 5; lngCounter += 5)
            {
                string str5Char = StringSupport.SecureSubstring(strCode, lngCounter - 1, 5);
                strValue += Convert_BinaryToAlphaTable(str5Char);
            }
            int lngResto = lngCounter % 5;
            if (lngResto > 0)
            {
                // The remaining 1 to 5 digits (the whole string when it has 5 or fewer) are
                // appended as raw '0'/'1' characters; the table never produces either, so
                // Convert_AlphaToBinary passes them back unchanged.
                string strRest = strCode.Substring(lngCounter - 1);
                strValue += strRest;
            }

            return strValue;
        }
        /// <summary>
        /// Expands each character through Convert_AlphaToBinaryTable to 5 digits; characters not in
        /// the table, including the raw '0'/'1' tail written by Convert_BinaryToAlpha, are copied
        /// as they are, so the original digit count is restored.
        /// </summary>
        protected string Convert_AlphaToBinary(string strCode)
        {
            int lnCounter;
            string strValue = "";

            for (lnCounter = 0; lnCounter < strCode.Length; lnCounter++)
            {
                strValue += Convert_AlphaToBinaryTable(strCode.Substring(lnCounter, 1));
            }

            return strValue;
        }
        /// <summary>
        /// Maps each of the 32 possible 5-digit patterns to a distinct character among the digits 2
        /// to 9 and 24 letters, never '0' or '1'; any other input, such as a shorter group, is
        /// returned as given. Convert_AlphaToBinaryTable holds the reverse mapping, so the two must
        /// be changed together.
        /// </summary>
        private string Convert_BinaryToAlphaTable(string str5Bit)
        {
            string strValue;
            switch (str5Bit)
            {
                case "00000":
                    strValue = "T";
                    break;
                case "00001":
                    strValue = "7";
                    break;
                case "00010":
                    strValue = "8";
                    break;
                case "00011":
                    strValue = "5";
                    break;
                case "00100":
                    strValue = "D";
                    break;
                case "00101":
                    strValue = "A";
                    break;
                case "00110":
                    strValue = "3";
                    break;
                case "00111":
                    strValue = "L";
                    break;
                case "01000":
                    strValue = "E";
                    break;
                case "01001":
                    strValue = "S";
                    break;
                case "01010":
                    strValue = "B";
                    break;
                case "01011":
                    strValue = "C";
                    break;
                case "01100":
                    strValue = "K";
                    break;
                case "01101":
                    strValue = "P";
                    break;
                case "01110":
                    strValue = "Y";
                    break;
                case "01111":
                    strValue = "H";
                    break;
                case "10000":
                    strValue = "Q";
                    break;
                case "10001":
                    strValue = "X";
                    break;
                case "10010":
                    strValue = "M";
                    break;
                case "10011":
                    strValue = "9";
                    break;
                case "10100":
                    strValue = "G";
                    break;
                case "10101":
                    strValue = "U";
                    break;
                case "10110":
                    strValue = "Z";
                    break;
                case "10111":
                    strValue = "V";
                    break;
                case "11000":
                    strValue = "4";
                    break;
                case "11001":
                    strValue = "W";
                    break;
                case "11010":
                    strValue = "N";
                    break;
                case "11011":
                    strValue = "F";
                    break;
                case "11100":
                    strValue = "2";
                    break;
                case "11101":
                    strValue = "J";
                    break;
                case "11110":
                    strValue = "R";
                    break;
                case "11111":
                    strValue = "6";
                    break;
                default :
                    strValue = str5Bit;
                    break;
            }


            return strValue;
        }
        /// <summary>
        /// Reverse of Convert_BinaryToAlphaTable; an unknown character comes back unchanged instead
        /// of as 5 digits.
        /// </summary>
        private string Convert_AlphaToBinaryTable(string strKey)
        {
            string strValue;
            switch (strKey)
            {
                case "T":
                    strValue = "00000";
                    break;
                case "7":
                    strValue = "00001";
                    break;
                case "8":
                    strValue = "00010";
                    break;
                case "5":
                    strValue = "00011";
                    break;
                case "D":
                    strValue = "00100";
                    break;
                case "A":
                    strValue = "00101";
                    break;
                case "3":
                    strValue = "00110";
                    break;
                case "L":
                    strValue = "00111";
                    break;
                case "E":
                    strValue = "01000";
                    break;
                case "S":
                    strValue = "01001";
                    break;
                case "B":
                    strValue = "01010";
                    break;
                case "C":
                    strValue = "01011";
                    break;
                case "K":
                    strValue = "01100";
                    break;
                case "P":
                    strValue = "01101";
                    break;
                case "Y":
                    strValue = "01110";
                    break;
                case "H":
                    strValue = "01111";
                    break;
                case "Q":
                    strValue = "10000";
                    break;
                case "X":
                    strValue = "10001";
                    break;
                case "M":
                    strValue = "10010";
                    break;
                case "9":
                    strValue = "10011";
                    break;
                case "G":
                    strValue = "10100";
                    break;
                case "U":
                    strValue = "10101";
                    break;
                case "Z":
                    strValue = "10110";
                    break;
                case "V":
                    strValue = "10111";
                    break;
                case "4":
                    strValue = "11000";
                    break;
                case "W":
                    strValue = "11001";
                    break;
                case "N":
                    strValue = "11010";
                    break;
                case "F":
                    strValue = "11011";
                    break;
                case "2":
                    strValue = "11100";
                    break;
                case "J":
                    strValue = "11101";
                    break;
                case "R":
                    strValue = "11110";
                    break;
                case "6":
                    strValue = "11111";
                    break;
                default :
                    strValue = strKey;
                    break;
            }

            return strValue;
        }
        #endregion

        #region Hamming
        /// <summary>
        /// Returns how many check bits Hamming_Add inserts for lngLen data digits: hd starts as
        /// log2(lngLen) rounded up and grows by one when 2^hd leaves no more than hd spare
        /// positions. For 8: hd = 3, 8 − 8 = 0 ≤ 3, so 4. For 10: hd = 4, 16 − 10 = 6 &gt; 4, so 4.
        /// For 4: 2, then 3.
        /// </summary>
        protected int Hamming_BitsToAdd(int lngLen)
        {
            double p = Math.Log(lngLen) / Math.Log(2);
            int hd = (int)p;

            if (p - (int)p > 0)
                hd += 1;

            if (Math.Pow(2, hd) - lngLen <= hd)
                hd += 1;

            return hd;
        }
        /// <summary>
        /// Derives the check-bit count from the encoded length as floor(log2(lngLen)) + 1: 12
        /// digits (8 data + 4 check) give 4 and 7 digits (4 + 3) give 3, matching Hamming_BitsToAdd
        /// in these cases. Zero length gives 0.
        /// </summary>
        protected int Hamming_BitsToRemove(int lngLen)
        {
            int lngBits;
            if (lngLen != 0)
            {
                lngBits = (int)(Math.Log(lngLen) / Math.Log(2)) + 1;
            }
            else
            {
                lngBits = 0;
            }

            return lngBits;
        }
        protected string Hamming_Add(string strCode)
        {
            string strValue = "";

            // Index of the last check bit, so check bits go at 1-based positions 1, 2, 4, … up to
            // 2^lngChkBitsToAdd.
            int lngChkBitsToAdd = Hamming_BitsToAdd(strCode.Length) - 1;
            // aggiunta posizioni di controllo
            for (int nC = 0; nC <= lngChkBitsToAdd; nC++)
            {
                // Inserts a 'c' placeholder at 1-based position np; positions grow, so each insert
                // lands right of all earlier ones and they stay put: "1011" → "c1011" → "cc1011" →
                // "cc1c011".
                int np = (int)Math.Pow(2, nC);
                string strLeft = StringSupport.SecureSubstring(strCode, 0, np - 1);
                string strRight = strCode.Substring(np - 1);
                strCode = strLeft + 'c' + strRight;
            }

            int lngCodeLen = strCode.Length;
            for (int nC = 0; nC <= lngChkBitsToAdd; nC++)
            {
                int np = (int)Math.Pow(2, nC);
                int ni = (int)Math.Pow(2, nC);
                int lng_j = 0;
                int lngCHK = 0;
                // Walks the positions covered by check position np: runs of ni positions, each
                // followed by a gap of ni, so for ni = 2 it reads 2, 3, 6, 7, 10, 11, … and for ni
                // = 1 every odd position.
                while (np <= lngCodeLen)
                {
                    string strCur = strCode.Substring(np - 1, 1);
                    // Placeholders add nothing. A power-of-two position lies only in its own
                    // group, so no group's parity depends on another check bit and the groups can
                    // be filled in any order.
                    if (strCur == "c")
                        lngCHK = lngCHK;
                    else
                        lngCHK = lngCHK ^ (int)double.Parse(strCur);

                    lng_j = lng_j + 1;
                    if (lng_j >= ni)
                    {
                        np = np + ni;
                        lng_j = 0;
                    }
                    np = np + 1;
                }
                // Replaces the placeholder at 1-based position lngP with the XOR of its group,
                // making each group's total even: "cc1c011" becomes "0110011".
                int lngP = (int)Math.Pow(2, nC);
                string strTmp1 = lngCHK.ToString().Trim();
                string strTmp2 = strCode.Substring(lngP);
                string strTmp3 = StringSupport.SecureSubstring(strCode, 0, lngP - 1);
                strCode = strTmp3 + strTmp1 + strTmp2;
            }
            strValue = strCode;

            return strValue;
        }
        protected bool Hamming_Check(string strCode)
        {
            bool blnValue = true;
            // Recomputes the XOR of every group, now including the check bit itself, and returns
            // false at the first group that is not 0; it only detects, it never corrects.
            // Characters that fail to parse, such as a leftover 'c', count as 0, and exponents
            // whose position lies past the end give 0.
            int lngChkBitsToAdd = Hamming_BitsToRemove(strCode.Length);

            int lngCodeLen = strCode.Length;
            for (int nC = 0; nC <= lngChkBitsToAdd; nC++)
            {
                int np = (int)Math.Pow(2, nC);
                int ni = (int)Math.Pow(2, nC);
                int lng_j = 0;
                int lngCHK = 0;
                while (np <= lngCodeLen)
                {
                    string strCur = strCode.Substring(np - 1, 1);
                    double dblCur = 0;
                    double.TryParse(strCur, out dblCur);
                    lngCHK = lngCHK ^ (int)dblCur;

                    lng_j = lng_j + 1;
                    if (lng_j >= ni)
                    {
                        np = np + ni;
                        lng_j = 0;
                    }
                    np = np + 1;
                }
                if (lngCHK != 0)
                {
                    blnValue = false;
                    break;
                }
            }

            return blnValue;
        }
        protected string Hamming_Remove(string strCode)
        {
            string strValue = strCode;

            // Hamming_BitsToRemove gives the check-bit count; subtracting 1 makes it the exponent
            // of the highest check position.
            int lngChkBitsToAdd = Hamming_BitsToRemove(strCode.Length) - 1;

            // Removes check positions from the highest down, because deleting a lower one first
            // would shift the higher ones left: "0110011" loses position 4, then 2, then 1,
            // leaving "1011".
            for (; lngChkBitsToAdd >= 0; lngChkBitsToAdd--)
            {
                int np = (int)Math.Pow(2, lngChkBitsToAdd);
                strValue = StringSupport.SecureSubstring(strValue, 0, np - 1) + strValue.Substring(np);
            }


            return strValue;
        }
        #endregion

        #region Block
        /// <summary>
        /// Flips the lngLen digits starting at 0-based index lngStart, reading from strCode and
        /// writing into a copy; any character other than '1' becomes '1'. ("0110", 1, 2) gives
        /// "0000", and the same call again restores a 0/1 string.
        /// </summary>
        protected string Block_Negate(string strCode, int lngStart, int lngLen)
        {
            string strTemp = strCode;
            string strTempLeft;
            string strTempRight;

            for (int n = lngStart; n <= lngStart + lngLen - 1; n++)
            {
                if (strCode.Substring(n, 1) == "1")
                {
                    strTempRight = strTemp.Substring(n + 1);
                    strTempLeft = StringSupport.SecureSubstring(strTemp, 0, n);
                    strTemp = strTempLeft + "0" + strTempRight;
                }
                else
                {
                    strTempRight = strTemp.Substring(n + 1);
                    strTempLeft = StringSupport.SecureSubstring(strTemp, 0, n);
                    strTemp = strTempLeft + "1" + strTempRight;
                }
            }

            return strTemp;
        }
        protected string Block_Swap(string strCode, int dividePass)
        {
            string strTemp1;
            string strTemp2;
            string strRight;
            string strLeft;
            string strOut = strCode;

            int lngLen = strCode.Length;
            // Walks windows of 2 × dividePass characters and swaps their two halves. A window is
            // swapped only if it ends before the last character, so the final window touching the
            // end and any shorter tail stay as they are: "abcdefg" with 2 gives "cdabefg", and
            // "abcdefgh" with 2 gives "cdabefgh".
            for (int x = 0; x < lngLen; x += (dividePass * 2))
            {
                if (x + dividePass * 2 >= lngLen)
                {
                    //fa nulla
                }
                else
                {
                    // Halves are read from the unchanged strCode while strOut is rebuilt; windows
                    // never overlap, so a second call with the same dividePass swaps the same
                    // windows back.
                    strTemp1 = strCode.Substring(x, dividePass);
                    strTemp2 = StringSupport.SecureSubstring(strCode, x + dividePass, dividePass);

                    strRight = strOut.Substring(x + dividePass);
                    strLeft = StringSupport.SecureSubstring(strOut, 0, x);
                    strOut = strLeft + strTemp2 + strRight;

                    strRight = strOut.Substring(x + dividePass + dividePass);
                    strLeft = StringSupport.SecureSubstring(strOut, 0, x + dividePass);
                    strOut = strLeft + strTemp1 + strRight;
                }
            }

            return strOut;
        }
        /// <summary>
        /// Reverses the string by putting each character in front of what was built so far;
        /// applying it twice restores the input.
        /// </summary>
        protected string Block_Invert(string strCode)
        {
            string strOut = "";

            for (int x = 0; x < strCode.Length; x++)
            {
                strOut = strCode.Substring(x, 1) + strOut;
            }

            return strOut;
        }
        #endregion
    }
}
