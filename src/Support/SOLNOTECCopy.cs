using System;
using System.Text;
namespace SOLNOTEC.Support
{
    public static class SOLNOTECCopy
    {
        #region Methods
        /// <summary>
        /// Convert the data into a string. Note this is a temporary collection so converting lazily just
        /// eats memory. The immutable string object that holds the converted data is required.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string BytesToString(byte[] data)
        {
            if (data == null)
            {
                return string.Empty;
            }

            char[] o = new char[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                // Only one byte per char, Latin-1 style; BytesToString and StringToBytes
                // round-trip only for chars up to 0xFF.
                o[i] = (char)data[i];
            }

            return new string(o);
        }
        /// <summary>
        /// Convert the string into binary data. Note this is a temporary collection. I don't think the collection can be lazy since string is immutable - all the characters can be thrown away.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] StringToBytes(string data)
        {
            if (data == null)
            {
                return new byte[0];
            }

            byte[] o = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                // Chars above 0xFF are truncated to their low byte.
                o[i] = (byte)data[i];
            }

            return o;
        }
        /// <summary>
        /// Convert a string to a binary string.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string ToBinaryString(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder(input.Length);
            for (int i = 0; i < input.Length; i++)
            {
                // A \xHH sequence needs both hex digits; invalid or cut-off sequences are copied
                // through literally, for example "\x4" stays as is.
                if (input[i] == '\\' && i + 3 < input.Length && input[i + 1] == 'x')
                {
                    int high = hexDigit(input[i + 2]);
                    int low  = hexDigit(input[i + 3]);
                    if (high >= 0 && low >= 0)
                    {
                        sb.Append((char)((high << 4) | low));
                        i += 3;
                        continue;
                    }
                }
                sb.Append(input[i]);
            }

            return sb.ToString();
        }

        private static int hexDigit(char ch)
        {
            if (ch >= '0' && ch <= '9')
            {
                return ch - '0';
            }

            if (ch >= 'a' && ch <= 'f')
            {
                return ch - 'a' + 10;
            }

            if (ch >= 'A' && ch <= 'F')
            {
                return ch - 'A' + 10;
            }

            return -1;
        }
        #endregion
    }
}
