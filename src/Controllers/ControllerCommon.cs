/*
 * Builds checksummed byte packets and turns Cyrillic text into Latin letters; both helpers log a
 * failure with the current username and the input, then rethrow it.
 */
using log4net;
using System;
using System.Linq;
using System.Text;
using WorkingHours.Services;

namespace WorkingHours.Controllers
{
    internal static class ControllerCommon
    {
        /// <summary>
        /// Position i in this string maps to asciiLetters[i], so both must keep the same order and
        /// length.
        /// </summary>
        private const string macedonianAlfabet = "абвгдѓежзѕијклљмнњопрстќуфхцчџш";
        private static readonly string[] asciiLetters = new string[] { "a", "b", "v", "g", "d", "gj", "e", "zh", "z", "dz", "i", "j", "k", "l", "lj", "m", "n", "nj", "o", "p", "r", "s", "t", "kj", "u", "f", "x", "c", "ch", "dj", "sh" };

        public static byte[] AddXORandSUM(byte[] packetBeforeXOR, int start)
        {
            try
            {
                // Seeding the XOR with 0xFF means a range with no bytes still yields 0xFF as the
                // check byte.
                int Res = 0xFF;
                int SUM = 0;

                // Bytes before start stay in the packet but are left out of both checks.
                for (int i = start; i < packetBeforeXOR.Length; i++)
                {
                    Res ^= packetBeforeXOR[i];
                }
                // Appends the first byte of the XOR; for bytes 0x01 and 0x02 after start,
                // 0xFF^0x01^0x02 gives 0xFC.
                byte[] packetBeforeSUM = packetBeforeXOR.Concat(new byte[] { BitConverter.GetBytes(Res)[0] }).ToArray();
                // The sum also covers the XOR byte, so 0x01+0x02+0xFC appends 0xFF.
                for (int i = start; i < packetBeforeSUM.Length; i++)
                {
                    SUM += packetBeforeSUM[i];
                }
                return packetBeforeSUM.Concat(new byte[] { BitConverter.GetBytes(SUM)[0] }).ToArray();
            }
            catch (Exception ex)
            {
                new LoggerService(LogManager.GetLogger("ControllerCommon")).Error("AddXORandSUM", UserService.username, String.Format("PacketBeforeXOR:{0};Start:{1}", BitConverter.ToString(packetBeforeXOR ?? System.Text.Encoding.ASCII.GetBytes("null")), start), string.Empty, ex);
                throw ex;
            }

        }

        public static string ConvertToASCII(string input)
        {
            string output;
            try
            {
                output = "";
                // Lowercasing first lets capital letters match the lowercase table.
                input = input.ToLower();
                foreach (char ch in input)
                {
                    if (macedonianAlfabet.Contains(ch))
                    {
                        output += asciiLetters[macedonianAlfabet.IndexOf(ch)];
                    }
                    else
                    {
                        // Characters outside the table, such as Latin letters and digits, are
                        // copied unchanged.
                        output += ch;
                    }
                }
            }
            catch (Exception ex)
            {
                new LoggerService(LogManager.GetLogger("ControllerCommon")).Error("ConvertToASCII", UserService.username, "Input:" + input, string.Empty, ex);
                throw ex;
            }

            return output;
        }
    }
}
