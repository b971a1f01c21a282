/*
 * Turns an integer id into text by XOR-ing a stored character entry with a key built from the
 * running assembly's public key token, keeping each result so it is computed once. DecodeString
 * maps the id to a slot, GetEncrypted supplies that slot's characters, and Decrypt combines them
 * with the key. The static constructor must finish first, since key and cache are only set there.
 */
using System;

namespace App.Text
{
    internal static class StringDecoder
    {
        /// <summary>
        /// Eight characters, one per token byte, which Decrypt reuses cyclically.
        /// </summary>
        private static readonly char[] key;
        /// <summary>
        /// One slot per case of GetEncrypted, indexed 0 to 59; a null slot means the string has not
        /// been computed yet.
        /// </summary>
        private static readonly string[] cache;
        internal static string DecodeString(int id)
        {
            // The id is XOR-ed with a fixed constant to get the slot, so only ids whose result
            // lies in 0 to 59 avoid an index exception; for example id 582474799 gives slot 0.
            int index = id ^ 582474799;
            // Later calls for the same id return the stored string; two first calls at once may
            // both compute it, but both produce the same value.
            return cache[index] ?? (cache[index] = Decrypt(index, id, GetEncrypted(index)));
        }

        private static string Decrypt(int index, int id, string encrypted)
        {
            char[] chars = new char[encrypted.Length];
            for (var i = 0; i < chars.Length; ++i)
                chars[i] = (char)(encrypted[i] ^ key[(i + id) % key.Length]);
            return new string(chars);
        }

        static StringDecoder()
        {
            var assemblyName = System.Reflection.Assembly.GetExecutingAssembly().FullName;
            // The token is the text after the last '=' in the full name; it must hold at least 16
            // hex digits or Substring or byte.Parse throws, which fails type initialization.
            var token = assemblyName.Substring(assemblyName.LastIndexOf('=') + 1);
            var bytes = new byte[8];
            bytes[0] = byte.Parse(token.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
            bytes[1] = byte.Parse(token.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
            bytes[2] = byte.Parse(token.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
            bytes[3] = byte.Parse(token.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
            bytes[4] = byte.Parse(token.Substring(8, 2), System.Globalization.NumberStyles.HexNumber);
            bytes[5] = byte.Parse(token.Substring(10, 2), System.Globalization.NumberStyles.HexNumber);
            bytes[6] = byte.Parse(token.Substring(12, 2), System.Globalization.NumberStyles.HexNumber);
            bytes[7] = byte.Parse(token.Substring(14, 2), System.Globalization.NumberStyles.HexNumber);
            char[] chars = new char[bytes.Length];
            for (var i = 0; i < chars.Length; ++i)
                chars[i] = (char)(bytes[i] ^ bytes[i] << 4);
            key = chars;
            // Sixty slots, matching cases 0 to 59 of GetEncrypted.
            cache = new string[60];
        }

        internal static string GetEncrypted(int index)
        {
            // Returns the stored characters for a slot; an index outside 0 to 59 matches no case
            // and reaches the final return.
            switch (index)
            {
                case 0: return "";
                case 1: return "";
                case 2: return "";
                case 3: return "";
                case 4: return "wભ";
                case 5: return "";
                case 6: return "";
                case 7: return "";
                case 8: return "ฯ\u0B9B்ӊOઁൈ";
                case 9: return "";
                case 10: return "";
                case 11: return "";
                case 12: return "";
                case 13: return "";
                case 14: return "";
                case 15: return "";
                case 16: return "";
                case 17: return "";
                case 18: return "";
                case 19: return "";
                case 20: return "";
                case 21: return "";
                case 22: return "";
                case 23: return "";
                case 24: return "";
                case 25: return "";
                case 26: return "";
                case 27: return "";
                case 28: return "";
                case 29: return "";
                case 30: return "";
                case 31: return "";
                case 32: return "";
                case 33: return "";
                case 34: return "";
                case 35: return "";
                case 36: return "";
                case 37: return "";
                case 38: return "";
                case 39: return "";
                case 40: return "";
                case 41: return "";
                case 42: return "";
                case 43: return "";
                case 44: return "";
                case 45: return "";
                case 46: return "";
                case 47: return "௹\u0BAB";
                case 48: return "ลச";
                case 49: return "";
                case 50: return "൘҇โ";
                case 51: return "";
                case 52: return "Ϣ\u0AD9";
                case 53: return "";
                case 54: return "";
                case 55: return "";
                case 56: return "๙";
                case 57: return "Ҝ์\u0BC4\u0B81ӽa";
                case 58: return "";
                case 59: return "";
            }
            return "";
        }
    }
}
