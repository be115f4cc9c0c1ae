/*
 * Encodes text through three base-class steps, string to binary, Hamming_Add, then binary to
 * alpha; Decode undoes them with the inverse helpers in reverse order.
 */
namespace Dalnevia.Security.SFK
{
  public class Semplice0 : SFKBaseEncoder
  {
    public override string Encode(string strInfo)
    {
      string ret=strInfo;

      ret = Convert_StringToBinary(ret);
      ret = Hamming_Add(ret);
      ret = Convert_BinaryToAlpha(ret);

      return ret;
    }

    public override string Decode(string strInfo)
    {
      string ret=strInfo;

      ret = Convert_AlphaToBinary(ret);
      ret = Hamming_Remove(ret);
      ret = Convert_BinaryToString(ret);

      return ret;
    }
    public override bool CheckCode(string strInfo)
    {
      string line = strInfo;

      // Only the alpha-to-binary step is undone before the check, so Hamming_Remove and the string
      // conversion never run here.
      line = Convert_AlphaToBinary(line);

      if (Hamming_Check(line))
      {
        return true;
      }
      else
      {
        return false;
      }

    }
  }
}
