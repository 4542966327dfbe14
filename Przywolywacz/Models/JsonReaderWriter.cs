using Newtonsoft.Json;
using System.IO;

namespace Przywolywacz.Models
{
    /// <summary>
    /// Odczyt i zapis plików JSON; okna i wątek nasłuchu dzielą jedną instancję, więc odczyt i zapis biorą jedną blokadę
    /// </summary>
    public class JsonReaderWriter<T> where T : new()
    {
        private object FileLock = new object();

        /// <summary>
        /// Odczytuje plik; brak pliku lub błędny plik daje nowy obiekt
        /// </summary>
        public void Read(string path, out T value)
        {
            lock (FileLock)
            {
                try
                {
                    value = JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
                }
                catch
                {
                    value = default(T);
                }
                if (value == null)
                    value = new T();
            }
        }

        /// <summary>
        /// Zapisuje plik, tworząc brakujący folder
        /// </summary>
        public void Write(string path, T value)
        {
            lock (FileLock)
            {
                string folder = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
                    Directory.CreateDirectory(folder);
                File.WriteAllText(path, JsonConvert.SerializeObject(value, Formatting.Indented));
            }
        }
    }
}
