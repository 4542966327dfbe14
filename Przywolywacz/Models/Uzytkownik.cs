using System;
using System.Collections.Generic;
using System.Linq;

namespace Przywolywacz.Models
{
    /// <summary>
    /// Pilot (numery 1-1000) lub monitor TFT (1001-1011)
    /// </summary>
    public class Uzytkownik
    {
        /// <summary>
        /// Najsłabszy sygnał (dBm), przy którym zasięg jest jeszcze dobry
        /// </summary>
        public const int MinimalnyPoziomSygnalu = -100;

        public int NrUzytkownika { get; set; }
        public string NazwaUzytkownika { get; set; }
        public byte[] ID { get; set; }
        public DateTime lastPacketTime { get; set; }
        public DateTime lastAlarmTime { get; set; }
        public int lastPacketRSSI { get; set; }
        public bool batteryIsOkay { get; set; } = true;
        public int ostatniLicznik { get; set; } = -1;

        public bool zasiegIsOkay
        {
            get { return lastPacketRSSI >= MinimalnyPoziomSygnalu; }
        }

        /// <summary>
        /// Odrzuca powtórzenie ostatnio przyjętego licznika (to samo naciśnięcie usłyszane ponownie)
        /// </summary>
        public bool SprawdzLicznik(int licznik)
        {
            if (licznik == ostatniLicznik)
                return false;
            ostatniLicznik = licznik;
            return true;
        }

        /// <summary>
        /// Indeks użytkownika o danym ID lub -1
        /// </summary>
        public static int FindIdInList(byte[] id, List<Uzytkownik> lista)
        {
            return lista.FindIndex(x => x.ID != null && x.ID.SequenceEqual(id));
        }
    }
}
