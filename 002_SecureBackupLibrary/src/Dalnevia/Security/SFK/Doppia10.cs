/*
 * Turns text into a string of table characters and back by chaining the base class's digit steps:
 * 8 digits per character, a Hamming layer, swaps of 3- and 11-digit blocks, a full reversal, a
 * second Hamming layer over all that, swaps of 7- and 13-digit blocks, then packing five digits
 * per character. Swaps and reversal are their own inverses, so Decode runs the same steps in
 * reverse order with Hamming_Remove in place of Hamming_Add.
 */
namespace Dalnevia.Security.SFK
{
    public class Doppia10 : SFKBaseEncoder
    {

        public override string Encode(string strInfo)
        {
            // tranformo le stringhe in binario
            string strOut = strInfo;
            strOut = Convert_StringToBinary(strOut);
            strOut = Hamming_Add(strOut);
            strOut = Block_Swap(strOut, 3);
            strOut = Block_Swap(strOut, 11);
            strOut = Block_Invert(strOut);
            strOut = Hamming_Add(strOut);
            strOut = Block_Swap(strOut, 7);
            strOut = Block_Swap(strOut, 13);
            strOut = Convert_BinaryToAlpha(strOut);

            return strOut;
        }

        public override string Decode(string strInfo)
        {
            string strOut = strInfo;
            strOut = Convert_AlphaToBinary(strOut);
            strOut = Block_Swap(strOut, 13);
            strOut = Block_Swap(strOut, 7);
            // The outer check bits have to go before the reversal, because they were added after
            // it.
            strOut = Hamming_Remove(strOut);

            strOut = Block_Invert(strOut);
            strOut = Block_Swap(strOut, 11);
            strOut = Block_Swap(strOut, 3);

            strOut = Hamming_Remove(strOut);

            strOut = Convert_BinaryToString(strOut);

            return strOut;
        }
        public override bool CheckCode(string strInfo)
        {
            bool blnValue = true;

            // tranformo le stringhe in binario
            string strOut = strInfo;

            // Verifies both Hamming layers without rebuilding the text: the outer one right after
            // undoing the last swaps, the inner one after undoing the middle steps; false as soon
            // as either fails.
            strOut = Convert_AlphaToBinary(strOut);
			strOut = Block_Swap(strOut, 13);
			strOut = Block_Swap(strOut, 7);
			// verifico se non ci sono errori
			if (Hamming_Check(strOut))
			{
				strOut = Hamming_Remove(strOut);
				strOut = Block_Invert(strOut);
				strOut = Block_Swap(strOut, 11);
				strOut = Block_Swap(strOut, 3);
                if (Hamming_Check(strOut))
                {
                    blnValue = true;
                }
                else
                {
                    blnValue = false;
                }
			}
			else
			{
	           	blnValue = false;
			}

			return blnValue;
        }
    }
}
