/*
 * Holds independent static helpers: a shell icon lookup through native calls, conversion between
 * decimal degrees and packed DMS coordinates, and mapping a GEDCOM character-set name to an
 * Encoding. The only shared state is the encoding table, which is built once with the class.
 */
using System;
using System.Runtime.InteropServices;

namespace FamiliesSync
{
    public class Util
    {
        /// <summary>
        /// These bit flags are ORed into the SHGetFileInfo call; the large-icon value is zero, so
        /// large is what you get when the small bit is absent.
        /// </summary>
        public const uint SHGFI_ICON = 0x000000100;     // get icon
        public const uint SHGFI_LARGEICON = 0x000000000;     // get large icon
        public const uint SHGFI_SMALLICON = 0x000000001;     // get small icon

        [DllImport("shell32.dll")]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbSizeFileInfo, uint uFlags);
        [DllImport("User32.dll")]
        public static extern int DestroyIcon(IntPtr hIcon);

        // Standard ToDecimal Algorithm
        //
        // Formula = [degree] + [minute * 1/60] + [second * 1/3600]
        //
        // Example: N 40° 26′ 46″ W 79° 58′ 56″
        //          40 + (26 * 1/60) + (46 * 1/3600) = 40.4461111111
        //          79 + (58 * 1/60) + (56 * 1/3600) = 79.9822222222
        //
        // Packed DMS format (Degrees, Minutes, Seconds) is expressed as DDDMMSS
        //
        public static double ConvertLatLong(double coordinate, bool toDecimal)
        {
            if (toDecimal)
            {
                double answer = Math.Abs(coordinate);
                // Splits the packed value by powers of ten. For example, 1234530.5 gives degree
                // 123, remainder 4530.5, minute 45 and second 30.5; any fraction stays in the
                // seconds.
                double degree = Math.Floor(answer / 10000);
                answer -= (degree * 10000);
                double minute = Math.Floor(answer / 100);
                double second = answer % 100;

                answer = degree;
                answer += (minute / 60);
                answer += (second / 3600);
                // The work is done on the absolute value so Floor acts the same on negative
                // coordinates, and the sign is restored here.
                if (coordinate < 0) {
                    answer *= -1;
                }

                return answer;
            }
            else
            {
                double answer = Math.Abs(coordinate);
                // Packs the value back. For example, 12.5 gives 120000, then tempMin 30 adds 3000
                // and second is 0, so the result is 123000. Seconds are not rounded, so floating
                // error can leave a fraction.
                double degree = Math.Floor(answer) * 10000;
                double tempMin = (answer - Math.Floor(answer)) * 60;
                degree += Math.Floor(tempMin) * 100;
                double second = (tempMin - Math.Floor(tempMin)) * 60;
                degree += second;
                if (coordinate < 0)
                {
                    degree *= -1;
                }
                return degree;
            }
        }

        static private System.Collections.Generic.Dictionary<string, System.Text.Encoding> encodings = new System.Collections.Generic.Dictionary<string, System.Text.Encoding>{
            { "ASCII", System.Text.Encoding.ASCII },
            { "ANSI", System.Text.Encoding.GetEncoding(1252) },
            { "ANSEL", new AnselEncoding() },
            { "UTF-8", System.Text.Encoding.UTF8 },
            { "UNICODE", System.Text.Encoding.Unicode }
        };

        //
        //Converts GEDCOM char attribute to Encoding class
        //
        public static System.Text.Encoding GetEncodingFromChar(string charString)
        {
            // The match ignores case because the input is upper-cased against upper-case keys. An
            // unknown name yields null, and a null name throws.
            if (encodings.ContainsKey(charString.ToUpper()))
                return encodings[charString.ToUpper()];
            return null;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public IntPtr iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };

        static public System.Drawing.Bitmap GetSystemIcon(string sFilename)
        {
            SHFILEINFO fi = new Util.SHFILEINFO();
            IntPtr hSuccess = Util.SHGetFileInfo(sFilename, 0, ref fi, (uint)Marshal.SizeOf(fi), SHGFI_ICON | SHGFI_SMALLICON);

            // Icon.FromHandle does not own the handle, so the icon is cloned before DestroyIcon
            // frees the shell's copy.
            System.Drawing.Icon icon = (System.Drawing.Icon)System.Drawing.Icon.FromHandle(fi.hIcon).Clone();
            Util.DestroyIcon(fi.hIcon);
            // Disposes the clone after copying it into a Bitmap, which the caller then owns.
            using (icon)
                return icon.ToBitmap();
        }
    }

}
