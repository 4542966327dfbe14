using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Przywolywacz.Models
{
    /// <summary>
    /// Zapis historii wezwań do PDF (Helvetica w stronie kodowej 1250, by drukować polskie litery)
    /// </summary>
    public static class PdfWritter
    {
        /// <summary>
        /// Tabela wezwań w podanej kolejności
        /// </summary>
        public static void WriteListeWezwanToFile(string fileName, List<Wezwanie> lista)
        {
            Font font = new Font(BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1250, BaseFont.NOT_EMBEDDED), 9);
            PdfPTable tabela = new PdfPTable(new float[] { 3, 1, 3, 3, 5 });
            tabela.WidthPercentage = 100;
            tabela.HeaderRows = 1;
            foreach (string naglowek in new[] { "Data", "Nr", "Użytkownik", "Status", "Opis" })
                tabela.AddCell(new Phrase(naglowek, font));
            foreach (Wezwanie wezwanie in lista)
            {
                tabela.AddCell(new Phrase(wezwanie.Data.ToString("dd.MM.yyyy HH:mm:ss"), font));
                tabela.AddCell(new Phrase(wezwanie.NrUzytkownia.ToString(), font));
                tabela.AddCell(new Phrase(wezwanie.NazwaUzytkowniak ?? string.Empty, font));
                tabela.AddCell(new Phrase(wezwanie.Status ?? string.Empty, font));
                tabela.AddCell(new Phrase(wezwanie.OpisWezwania ?? string.Empty, font));
            }

            using (FileStream plik = new FileStream(fileName, FileMode.Create))
            {
                Document dokument = new Document(PageSize.A4, 30, 30, 30, 30);
                PdfWriter.GetInstance(dokument, plik);
                dokument.Open();
                dokument.Add(tabela);
                dokument.Close();
            }
        }

        /// <summary>
        /// Wszystkie wezwania z podanych plików miesięcznych, od najnowszego
        /// </summary>
        public static void WriteHistorieWezwanToFile(string fileName, List<LogFile> pliki, JsonReaderWriter<List<Wezwanie>> readerWriter)
        {
            List<Wezwanie> wszystkie = new List<Wezwanie>();
            foreach (LogFile plik in pliki)
            {
                readerWriter.Read(plik.FilePath, out List<Wezwanie> wezwania);
                wszystkie.AddRange(wezwania);
            }
            WriteListeWezwanToFile(fileName, wszystkie.OrderByDescending(x => x.Data).ToList());
        }
    }
}
