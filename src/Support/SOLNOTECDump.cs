/*
 * Formats bytes as uppercase two-digit hex after a leading string, 20 bytes per line, for log
 * output.
 */
using System.Text;
namespace SOLNOTEC.Support
{
    public static class SOLNOTECDump
    {
        #region Methods
        public static string Hex(string lead, string data)
        {
            // Each character is cut to its low byte by StringToBytes before formatting.
            return Hex(lead, SOLNOTECCopy.StringToBytes(data));
        }
        public static string Hex(string lead, byte[] data)
        {
            if (lead == null)
            {
                lead = string.Empty;
            }

            if (data == null || data.Length == 0)
            {
                // Null or empty data returns just the lead, with a null lead treated as empty.
                return lead;
            }

            // Capacity allows three characters per byte plus two per line break. Example: 25 bytes
            // gives two lines: 20 pairs, a newline and tab, then 5 pairs.
            int lineCount  = (data.Length + 20 - 1) / 20;
            int capacity   = lead.Length + data.Length * 3 + lineCount * 2;
            var sb = new StringBuilder(capacity);
            sb.Append(lead);

            for (int j = 0; j < data.Length; j++)
            {
                if (j > 0)
                {
                    if (j % 20 == 0)
                    {
                        // New line.
                        sb.Append("\n\t");
                    }
                    else
                    {
                        // Keep it on the same line.
                        sb.Append(' ');
                    }
                }

                sb.Append(data[j].ToString(@"X2"));
            }

            return sb.ToString();
        }
        #endregion
    }
}
