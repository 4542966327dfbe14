using System;
using System.Globalization;
using System.IO;

namespace Przywolywacz.Models
{
    /// <summary>
    /// Jeden plik logów: jeden miesiąc (yyyy_MM.log)
    /// </summary>
    public class LogFile
    {
        const string FormatNazwy = "yyyy_MM";

        public DateTime dateTime { get; }
        public string FilePath { get; }
        public string NameToShow { get; }

        /// <param name="name">nazwa pliku bez rozszerzenia .log</param>
        /// <param name="folder">folder z logami</param>
        public LogFile(string name, string folder)
        {
            dateTime = DateTime.ParseExact(name, FormatNazwy, CultureInfo.InvariantCulture);
            FilePath = Path.Combine(folder, name + ".log");
            NameToShow = dateTime.ToString("MM.yyyy", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Pełna ścieżka pliku logów miesiąca, w którym leży data
        /// </summary>
        public static string GetFileNameFromDateTime(DateTime date, string folder)
        {
            return Path.Combine(folder, date.ToString(FormatNazwy, CultureInfo.InvariantCulture) + ".log");
        }
    }
}
