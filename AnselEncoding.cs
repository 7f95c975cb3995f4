using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace FamiliesSync
{
    /// <summary>
    /// ANSEL (ANSI Z39.47), the character set GEDCOM files declare with "CHAR ANSEL". Bytes below
    /// 0x80 are ASCII. ANSEL writes a combining mark before its letter and Unicode after it, so
    /// the marks are moved both ways; decoded text is composed (e + acute gives é) and text to
    /// encode is decomposed first. It converts whole texts, as GedcomDocument reads and writes
    /// whole files.
    /// </summary>
    public class AnselEncoding : Encoding
    {
        // Unicode for the bytes 0xA1..0xFE ('\0' = unused)
        private static readonly char[] upper = new char[0x60];
        private static readonly Dictionary<char, byte> toAnsel = new Dictionary<char, byte>();

        static AnselEncoding()
        {
            // Letters and signs
            Map(0xA1, '\u0141'); // Ł
            Map(0xA2, '\u00D8'); // Ø
            Map(0xA3, '\u0110'); // Đ
            Map(0xA4, '\u00DE'); // Þ
            Map(0xA5, '\u00C6'); // Æ
            Map(0xA6, '\u0152'); // Œ
            Map(0xA7, '\u02B9'); // soft sign
            Map(0xA8, '\u00B7'); // middle dot
            Map(0xA9, '\u266D'); // flat
            Map(0xAA, '\u00AE'); // ®
            Map(0xAB, '\u00B1'); // ±
            Map(0xAC, '\u01A0'); // Ơ
            Map(0xAD, '\u01AF'); // Ư
            Map(0xAE, '\u02BC'); // alif
            Map(0xB0, '\u02BB'); // ayn
            Map(0xB1, '\u0142'); // ł
            Map(0xB2, '\u00F8'); // ø
            Map(0xB3, '\u0111'); // đ
            Map(0xB4, '\u00FE'); // þ
            Map(0xB5, '\u00E6'); // æ
            Map(0xB6, '\u0153'); // œ
            Map(0xB7, '\u02BA'); // hard sign
            Map(0xB8, '\u0131'); // dotless i
            Map(0xB9, '\u00A3'); // £
            Map(0xBA, '\u00F0'); // ð
            Map(0xBC, '\u01A1'); // ơ
            Map(0xBD, '\u01B0'); // ư
            Map(0xBE, '\u25A1'); // empty box (GEDCOM)
            Map(0xBF, '\u25A0'); // black box (GEDCOM)
            Map(0xC0, '\u00B0'); // °
            Map(0xC1, '\u2113'); // script l
            Map(0xC2, '\u2117'); // sound recording copyright
            Map(0xC3, '\u00A9'); // ©
            Map(0xC4, '\u266F'); // sharp
            Map(0xC5, '\u00BF'); // ¿
            Map(0xC6, '\u00A1'); // ¡
            Map(0xC7, '\u00DF'); // ß (MARC)
            Map(0xCF, '\u00DF'); // ß (GEDCOM), the byte written for ß
            // Combining marks
            Map(0xE0, '\u0309'); // hook above
            Map(0xE1, '\u0300'); // grave
            Map(0xE2, '\u0301'); // acute
            Map(0xE3, '\u0302'); // circumflex
            Map(0xE4, '\u0303'); // tilde
            Map(0xE5, '\u0304'); // macron
            Map(0xE6, '\u0306'); // breve
            Map(0xE7, '\u0307'); // dot above
            Map(0xE8, '\u0308'); // diaeresis
            Map(0xE9, '\u030C'); // caron
            Map(0xEA, '\u030A'); // ring above
            Map(0xEB, '\uFE20'); // ligature, left half
            Map(0xEC, '\uFE21'); // ligature, right half
            Map(0xED, '\u0315'); // comma above right
            Map(0xEE, '\u030B'); // double acute
            Map(0xEF, '\u0310'); // candrabindu
            Map(0xF0, '\u0327'); // cedilla
            Map(0xF1, '\u0328'); // ogonek
            Map(0xF2, '\u0323'); // dot below
            Map(0xF3, '\u0324'); // diaeresis below
            Map(0xF4, '\u0325'); // ring below
            Map(0xF5, '\u0333'); // double low line
            Map(0xF6, '\u0332'); // low line
            Map(0xF7, '\u0326'); // comma below
            Map(0xF8, '\u031C'); // left half ring below
            Map(0xF9, '\u032E'); // breve below
            Map(0xFA, '\uFE22'); // double tilde, left half
            Map(0xFB, '\uFE23'); // double tilde, right half
            Map(0xFE, '\u0313'); // comma above
        }

        private static void Map(int ansel, char unicode)
        {
            upper[ansel - 0xA0] = unicode;
            toAnsel[unicode] = (byte)ansel;
        }

        private static bool IsMark(int ansel)
        {
            return ansel >= 0xE0 && upper[ansel - 0xA0] != '\0';
        }

        private static bool IsMark(char unicode)
        {
            UnicodeCategory category = char.GetUnicodeCategory(unicode);
            return category == UnicodeCategory.NonSpacingMark || category == UnicodeCategory.EnclosingMark;
        }

        public override string GetString(byte[] bytes, int index, int count)
        {
            StringBuilder text = new StringBuilder(count);
            // Marks read before their letter
            StringBuilder marks = new StringBuilder();
            for (int i = index; i < index + count; i++)
            {
                int b = bytes[i];
                if (IsMark(b))
                {
                    marks.Append(upper[b - 0xA0]);
                    continue;
                }
                if (b < 0x80)
                    text.Append((char)b);
                else if (b >= 0xA0 && upper[b - 0xA0] != '\0')
                    text.Append(upper[b - 0xA0]);
                else
                    text.Append('\uFFFD');
                text.Append(marks);
                marks.Clear();
            }
            text.Append(marks);
            return text.ToString().Normalize(NormalizationForm.FormC);
        }

        public override int GetCharCount(byte[] bytes, int index, int count)
        {
            return GetString(bytes, index, count).Length;
        }

        public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
        {
            string text = GetString(bytes, byteIndex, byteCount);
            text.CopyTo(0, chars, charIndex, text.Length);
            return text.Length;
        }

        private static List<byte> Encode(char[] chars, int index, int count)
        {
            string text = new string(chars, index, count).Normalize(NormalizationForm.FormD);
            List<byte> bytes = new List<byte>(text.Length);
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i++];
                // The marks that follow the letter go before it; marks ANSEL lacks are left out.
                while (i < text.Length && IsMark(text[i]))
                {
                    byte mark;
                    if (toAnsel.TryGetValue(text[i++], out mark))
                        bytes.Add(mark);
                }
                byte b;
                if (c < 0x80)
                    bytes.Add((byte)c);
                else if (toAnsel.TryGetValue(c, out b))
                    bytes.Add(b);
                else
                    bytes.Add((byte)'?');
            }
            return bytes;
        }

        public override int GetByteCount(char[] chars, int index, int count)
        {
            return Encode(chars, index, count).Count;
        }

        public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex)
        {
            List<byte> encoded = Encode(chars, charIndex, charCount);
            encoded.CopyTo(bytes, byteIndex);
            return encoded.Count;
        }

        // Decomposing gives at most a few characters for one
        public override int GetMaxByteCount(int charCount)
        {
            return charCount * 4;
        }

        // Each byte gives at most one character
        public override int GetMaxCharCount(int byteCount)
        {
            return byteCount;
        }
    }
}
