/*
 * Shortens ids of 12 or more characters into a short code. Seven hex characters are taken from the
 * id and rewritten in base 33 with the ConverterBase.Base alphabet. Shorter ids and null are
 * returned unchanged.
 */
using System;
using System.Collections.Generic;

using AUpload.Global.Consts;


namespace AUpload.Global.Methods
{
    public static class GenerateCode
    {
        public static string FromId(string id = "")
        {
            string ret = id;
            if (id == null) return ret;
            int length = ret.Length;
            // Takes characters 0–3 and 9–11. For "000A12345678" this gives "000A678", which is
            // 0xA678 = 42616. int.Parse throws if any of those characters is not hex.
            if (length >= 12)
            {
                char[] cc = new char[7];
                for (int i = 0; i < 4; i++)
                {
                    cc[i] = ret.ToCharArray()[i];
                }
                for (int i = 0; i < 3; i++)
                {
                    cc[4 + i] = ret.ToCharArray()[9 + i];
                }
                int numval = int.Parse(new string(cc), System.Globalization.NumberStyles.HexNumber);
                ret = Convert32(numval);
            }

            return ret;
        } 
        /// <summary>
        /// Values below 16 give a lowercase hex digit. Values below 1291467969 (33^6) give plain
        /// base-33 digits. The next two ranges subtract 1291467969 and write six-character codes.
        /// Anything larger returns "".
        /// </summary>
        private static string Convert32(int numb = 0)
        {
            string ret = "";
            if(numb<16)
                ret = Convert.ToString(numb, 16);
            else if(numb< 1291467969)
            {
                int ost = numb;
                int number = numb;
                List<char> co = new List<char>();
                // Collects remainders, least significant first, and reverses them afterwards.
                // 42616 gives remainders 13, 4 and 6, then a final 1, so the result is Base[1]
                // Base[6] Base[4] Base[13].
                while (number > 32)
                {
                    ost = number % 33;
                    number /= 33;
                    co.Add(ConverterBase.Base[ost]);
                }
                co.Add(ConverterBase.Base[number]);
                co.Reverse();
                ret = new string(co.ToArray());
            }
            else if(numb< 1291467969 + 33)
            {
                numb -= 1291467969;
                ret = "00000" + ConverterBase.Base[numb];

            }
            else if (numb < 1291467969 + 39135393)
            {
                numb -= 1291467969;
                int ost = numb;
                int number = numb;
                List<char> co = new List<char>();
                while (number > 32)
                {
                    ost = number % 33;
                    number /= 33;
                    co.Add(ConverterBase.Base[ost]);
                }
                co.Add(ConverterBase.Base[number]);
                // Pads with the literal '0' before the reverse, so the padding ends up in front.
                if (co.Count < 6)
                {
                    for (int j = co.Count; j < 6; j++) co.Add('0');
                }
                co.Reverse();
                ret = new string(co.ToArray());
            }
            return ret;
        }
    }
}
