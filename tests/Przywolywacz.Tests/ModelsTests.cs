using iTextSharp.text.pdf;
using Przywolywacz.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;

namespace Przywolywacz.Tests
{
    public class ModelsTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "przywolywacz-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        static Wezwanie Wezwanie(DateTime data, string nazwa, string status)
        {
            return new Wezwanie(data, 7, status, nazwa) { OpisWezwania = "Opis", Klawisz = "3" };
        }

        [Fact]
        public void LogWrittenAtStartIsReadBackWhole()
        {
            // as MainWindow's constructor: read this month's log, add the start entry, write it before "logs" exists
            JsonReaderWriter<List<Wezwanie>> rw = new JsonReaderWriter<List<Wezwanie>>();
            string plik = LogFile.GetFileNameFromDateTime(DateTime.Now, Path.Combine(folder, MainWindow.logsFolderNameConst));
            rw.Read(plik, out List<Wezwanie> lista);
            Assert.Empty(lista);

            Wezwanie wezwanie = new Wezwanie(DateTime.Now, 12, "Pomoc", "Sala 3")
            {
                OpisWezwania = "Podano wodę",
                Klawisz = "2",
                OpisWezwaniaZostalWpisany = true,
                WezwanieZostaloZaakceptowane = true,
                Rodzaj = RodzajWpisu.Przywolanie
            };
            lista.Add(wezwanie);
            rw.Write(plik, lista);

            rw.Read(plik, out List<Wezwanie> odczytane);
            Wezwanie w = Assert.Single(odczytane);
            Assert.Equal(wezwanie.Data, w.Data);
            Assert.Equal(12, w.NrUzytkownia);
            Assert.Equal("Sala 3", w.NazwaUzytkowniak);
            Assert.Equal("Pomoc", w.Status);
            Assert.Equal("Podano wodę", w.OpisWezwania);
            Assert.Equal("2", w.Klawisz);
            Assert.True(w.OpisWezwaniaZostalWpisany);
            Assert.True(w.WezwanieZostaloZaakceptowane);
            Assert.Equal(RodzajWpisu.Przywolanie, w.Rodzaj);
        }

        [Fact]
        public void UnreadableFileReadsAsNewValue()
        {
            Directory.CreateDirectory(folder);
            string plik = Path.Combine(folder, MainWindow.appConfigFileConst);
            File.WriteAllText(plik, "{ niepełny");
            KonfiguracjaAplikacji.ReadSettingsFromFile(plik, out KonfiguracjaAplikacji k, new JsonReaderWriter<KonfiguracjaAplikacji>());
            Assert.NotNull(k);
            Assert.Null(k.Password);
        }

        [Fact]
        public void LogFileNameGivesBackItsMonth()
        {
            // as HistoriaWindow lists the logs folder
            string sciezka = LogFile.GetFileNameFromDateTime(new DateTime(2026, 3, 17, 14, 5, 0), folder);
            LogFile plik = new LogFile(Path.GetFileNameWithoutExtension(sciezka), folder);
            Assert.Equal(new DateTime(2026, 3, 1), plik.dateTime);
            Assert.Equal(sciezka, plik.FilePath);
            Assert.Equal("03.2026", plik.NameToShow);
        }

        [Fact]
        public void PilotPressIsDecodedAndTakenOnce()
        {
            byte[] bajty = new byte[64];
            bajty[0] = 1;
            bajty[2] = 0x01;
            bajty[3] = 0x2C;
            bajty[6] = 0xA1; bajty[7] = 0xB2; bajty[8] = 0xC3; bajty[9] = 0xD4;
            bajty[10] = 0x85;
            bajty[11] = 80;
            Pakiet pakiet = new Pakiet(bajty);
            Assert.Equal(new byte[] { 0xA1, 0xB2, 0xC3, 0xD4 }, pakiet.Id);
            Assert.Equal(5, pakiet.Klawisz);
            Assert.Equal(300, pakiet.Licznik);
            Assert.False(pakiet.BateryIsOkay);

            bajty[10] = 0x7F;
            Assert.True(new Pakiet(bajty).BateryIsOkay);
            Assert.Equal(0x7F, new Pakiet(bajty).Klawisz);

            List<Uzytkownik> lista = new List<Uzytkownik>
            {
                new Uzytkownik { NrUzytkownika = 1, ID = new byte[] { 0xA1, 0xB2, 0xC3, 0xD5 } },
                new Uzytkownik { NrUzytkownika = 2, ID = new byte[] { 0xA1, 0xB2, 0xC3, 0xD4 } }
            };
            int index = Uzytkownik.FindIdInList(pakiet.Id, lista);
            Assert.Equal(1, index);
            Assert.Equal(-1, Uzytkownik.FindIdInList(new byte[] { 1, 2, 3, 4 }, lista));

            Assert.True(lista[index].SprawdzLicznik(pakiet.Licznik));
            Assert.False(lista[index].SprawdzLicznik(pakiet.Licznik));
            Assert.True(lista[index].SprawdzLicznik(pakiet.Licznik + 1));
        }

        [Fact]
        public void CounterSurvivesTheUsersFile()
        {
            // the listener reads uzytkownicy.cfg again for every packet, so the repeat is caught only if the counter is stored
            JsonReaderWriter<List<Uzytkownik>> rw = new JsonReaderWriter<List<Uzytkownik>>();
            string plik = Path.Combine(folder, MainWindow.usersFileConst);
            Uzytkownik pilot = new Uzytkownik { NrUzytkownika = 4, NazwaUzytkownika = "Pokój 4", ID = new byte[] { 1, 2, 3, 4 } };
            Assert.True(pilot.SprawdzLicznik(0));
            rw.Write(plik, new List<Uzytkownik> { pilot });

            rw.Read(plik, out List<Uzytkownik> lista);
            Assert.Equal(0, Uzytkownik.FindIdInList(new byte[] { 1, 2, 3, 4 }, lista));
            Assert.False(lista[0].SprawdzLicznik(0));
            Assert.True(lista[0].batteryIsOkay);
        }

        [Fact]
        public void RangeIsWeakBelowThreshold()
        {
            Uzytkownik pilot = new Uzytkownik { lastPacketRSSI = Uzytkownik.MinimalnyPoziomSygnalu };
            Assert.True(pilot.zasiegIsOkay);
            pilot.lastPacketRSSI = Uzytkownik.MinimalnyPoziomSygnalu - 1;
            Assert.False(pilot.zasiegIsOkay);
        }

        [Fact]
        public void StatusOfKey()
        {
            KonfiguracjaAplikacji k = new KonfiguracjaAplikacji { Status_Klawisz_3 = "Proszę o kawę", Status_Klawisz_4 = string.Empty };
            Assert.Equal("Proszę o kawę", k.GetStatus(3));
            Assert.Equal("Klawisz 4", k.GetStatus(4));
            Assert.Equal("Klawisz 9", k.GetStatus(9));
        }

        [Fact]
        public void BeepIsEmbeddedWave()
        {
            // MainWindow's SoundPlayer plays this stream while a call waits
            using (Stream beep = Properties.Resources.beep)
            {
                byte[] naglowek = new byte[4];
                beep.Read(naglowek, 0, 4);
                Assert.Equal("RIFF", Encoding.ASCII.GetString(naglowek));
            }
        }

        static string TekstStron(string plik)
        {
            PdfReader reader = new PdfReader(plik);
            StringBuilder tekst = new StringBuilder();
            for (int i = 1; i <= reader.NumberOfPages; i++)
                tekst.Append(Encoding.GetEncoding(1250).GetString(reader.GetPageContent(i)));
            reader.Close();
            return tekst.ToString();
        }

        [Fact]
        public void PdfOfShownListHoldsPolishLetters()
        {
            Directory.CreateDirectory(folder);
            string plik = Path.Combine(folder, "historia.pdf");
            PdfWritter.WriteListeWezwanToFile(plik, new List<Wezwanie> { Wezwanie(new DateTime(2026, 5, 2, 8, 30, 15), "Łóżko Żółć", "Słaba bateria") });
            string tekst = TekstStron(plik);
            Assert.Contains("Łóżko Żółć", tekst);
            Assert.Contains("Słaba bateria", tekst);
            Assert.Contains("02.05.2026 08:30:15", tekst);
        }

        [Fact]
        public void PdfOfFullHistoryHoldsEveryMonthNewestFirst()
        {
            JsonReaderWriter<List<Wezwanie>> rw = new JsonReaderWriter<List<Wezwanie>>();
            DateTime kwiecien = new DateTime(2026, 4, 10, 9, 0, 0);
            DateTime maj = new DateTime(2026, 5, 20, 9, 0, 0);
            rw.Write(LogFile.GetFileNameFromDateTime(kwiecien, folder), new List<Wezwanie> { Wezwanie(kwiecien, "Kwiecień", "Pomoc") });
            rw.Write(LogFile.GetFileNameFromDateTime(maj, folder), new List<Wezwanie> { Wezwanie(maj, "Maj", "Pomoc") });
            List<LogFile> pliki = new List<LogFile> { new LogFile("2026_04", folder), new LogFile("2026_05", folder) };

            string plik = Path.Combine(folder, "pelna.pdf");
            PdfWritter.WriteHistorieWezwanToFile(plik, pliki, rw);
            string tekst = TekstStron(plik);
            Assert.Contains("Kwiecień", tekst);
            Assert.True(tekst.IndexOf("(Maj)") < tekst.IndexOf("(Kwiecień)"));
        }
    }
}
