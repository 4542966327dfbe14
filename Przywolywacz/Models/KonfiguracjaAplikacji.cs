using System;

namespace Przywolywacz.Models
{
    /// <summary>
    /// Ustawienia programu (config.cfg)
    /// </summary>
    public class KonfiguracjaAplikacji
    {
        public DateTime CzasWlaczeniaProgramu { get; set; }
        public DateTime CzasWylaczeniaProgramu { get; set; }
        public string Password { get; set; }
        public int CzestotliwoscSystemu { get; set; }
        public string Status_Klawisz_1 { get; set; }
        public string Status_Klawisz_2 { get; set; }
        public string Status_Klawisz_3 { get; set; }
        public string Status_Klawisz_4 { get; set; }
        public string Status_Klawisz_5 { get; set; }
        public string Status_Klawisz_6 { get; set; }
        public string Status_Klawisz_7 { get; set; }
        public string Status_Klawisz_8 { get; set; }

        /// <summary>
        /// Status klawisza; klawisz bez tekstu daje "Klawisz N"
        /// </summary>
        public string GetStatus(int klawisz)
        {
            string status = null;
            switch (klawisz)
            {
                case 1: status = Status_Klawisz_1; break;
                case 2: status = Status_Klawisz_2; break;
                case 3: status = Status_Klawisz_3; break;
                case 4: status = Status_Klawisz_4; break;
                case 5: status = Status_Klawisz_5; break;
                case 6: status = Status_Klawisz_6; break;
                case 7: status = Status_Klawisz_7; break;
                case 8: status = Status_Klawisz_8; break;
            }
            if (string.IsNullOrEmpty(status))
                return "Klawisz " + klawisz;
            return status;
        }

        public static void ReadSettingsFromFile(string file, out KonfiguracjaAplikacji k, JsonReaderWriter<KonfiguracjaAplikacji> readerWriter)
        {
            readerWriter.Read(file, out k);
        }

        public static void WriteSettingsToFile(string file, KonfiguracjaAplikacji k, JsonReaderWriter<KonfiguracjaAplikacji> readerWriter)
        {
            readerWriter.Write(file, k);
        }
    }
}
