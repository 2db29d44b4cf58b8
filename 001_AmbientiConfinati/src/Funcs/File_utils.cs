using System;
using System.IO;
using System.Text;

namespace AmbientiConfinati.Funcs
{
    public class File_utils
    {
        // One generator for every call: a new one per call may be seeded from the same clock tick
        // and repeat the previous code.
        private static readonly Random r = new Random();

        public static String MagicNumber(int size)
        {
            //uso solo le maiuscole più le cifre
            //Unicode:
            //65-90 A-Z
            //48-57 0-9
            StringBuilder sb = new StringBuilder();
            int i;
            int n = 0;
            while (n < size)
            {
                // Floor of 43 times [0,1) plus 48 yields codes 48 to 90; codes 58 to 64 sit
                // between digits and letters and are rejected, so the loop retries.
                i = Convert.ToInt32(Math.Floor((43) * r.NextDouble() + 48));
                if (((i >= 48) && (i <= 57)) || ((i >= 65) && (i <= 90)))
                {
                    char c = Convert.ToChar(i);
                    sb.Append(c);
                    n++;
                }
            }
            return sb.ToString();
        }
        public static String GetUniqueFname(String est = "")
        {
            // The extension is appended unchanged, so it must include its own dot.
            return MagicNumber(5) + Time_utils.Timestamp(DateTime.UtcNow) + est;
        }

        public static void DeleteFile(String path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public static void CopyFile(String pathS, String pathD)
        {
            // An existing destination is left unchanged rather than overwritten.
            if (!File.Exists(pathD))
            {
                File.Copy(pathS, pathD);
            }
        }

        public static String GetLocalApplicationData()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        }

        public static String SetFolderPath(String path, String file)
        {
            if (!Directory.Exists(path))
            {
                // Also creates any missing parent folders.
                Directory.CreateDirectory(path);
            }
            return Path.Combine(path, file);
        }

    }
}
