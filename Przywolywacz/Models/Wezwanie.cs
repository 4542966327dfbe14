using System;

namespace Przywolywacz.Models
{
    /// <summary>
    /// Rodzaj wpisu w historii
    /// </summary>
    public enum RodzajWpisu { Wezwanie, Przywolanie }

    /// <summary>
    /// Filtr listy wezwań
    /// </summary>
    public enum FiltrHistorii { Wszystkie, Wezwania, Przywolania }

    /// <summary>
    /// Zakres ostatnich zdarzeń (indeksy HistoriaComboBox)
    /// </summary>
    public enum ShowLastEvents { _24h, _7days, _30days }

    /// <summary>
    /// Jedno wezwanie lub wpis w pliku logów
    /// </summary>
    public class Wezwanie
    {
        public DateTime Data { get; set; }
        public int NrUzytkownia { get; set; }
        public string NazwaUzytkowniak { get; set; }
        public string Status { get; set; }
        public string OpisWezwania { get; set; }
        public string Klawisz { get; set; }
        public bool OpisWezwaniaZostalWpisany { get; set; }
        public bool WezwanieZostaloZaakceptowane { get; set; }
        public RodzajWpisu Rodzaj { get; set; }

        public Wezwanie()
        {
        }

        public Wezwanie(DateTime data, int nrUzytkownia, string status, string nazwaUzytkowniak)
        {
            Data = data;
            NrUzytkownia = nrUzytkownia;
            Status = status;
            NazwaUzytkowniak = nazwaUzytkowniak;
            OpisWezwania = string.Empty;
        }
    }
}
