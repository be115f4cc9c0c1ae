/*
 * Turns a string into another of equal length by XOR-chaining each character with the previous
 * output character, starting from 0x17; Decode reverses it and CheckCode accepts any input.
 */
using System;
using System.Text;

namespace Dalnevia.Security.SFK
{
    // Convolution XOR 2.0
    public class ConvoXOR20 : SFKBaseEncoder
    {
        /// <summary>
        /// Example: "AB" encodes 'A' as 0x41 ^ 0x17 = 0x56, then 'B' as 0x42 ^ 0x56 = 0x14, so each
        /// output character depends on all earlier ones.
        /// </summary>
        public override string Encode(string strInfo)
        {
            int i;
            int crypt = 0x17;
            StringBuilder strb = new StringBuilder(strInfo.Length + 100);
            for (i = 0; i < strInfo.Length; i++)
            {
                crypt = System.Convert.ToInt32(strInfo.Substring(i, 1)[0]) ^ crypt;
                strb.Append((char)crypt);
            }
            return strb.ToString();
        }

        /// <summary>
        /// Keys each character with the previous encoded character: 0x56 ^ 0x17 gives 'A', then
        /// 0x14 ^ 0x56 gives 'B'.
        /// </summary>
        public override string Decode(string strInfo)
        {
            int i;
            int crypt = 0x17;
            int newcrypt;
            StringBuilder strb = new StringBuilder(strInfo.Length + 100);
            for (i = 0; i < strInfo.Length; i++)
            {
                newcrypt = System.Convert.ToInt32(strInfo.Substring(i, 1)[0]);
                strb.Append((char)(newcrypt ^ crypt));
                crypt = newcrypt;
            }
            return strb.ToString();
        }

        public override bool CheckCode(string strInfo)
        {
            return true;
        }
    }
}
