namespace Przywolywacz.Models
{
    /// <summary>
    /// Pakiet typu 1 przekazany przez moduł od pilota
    /// </summary>
    public class Pakiet
    {
        public byte[] Id { get; }
        public int Klawisz { get; }
        public int Licznik { get; }
        public bool BateryIsOkay { get; }

        public Pakiet(byte[] pakiet)
        {
            Licznik = pakiet[2] << 8 | pakiet[3];
            Id = new byte[] { pakiet[6], pakiet[7], pakiet[8], pakiet[9] };
            Klawisz = pakiet[10] & 0x7F;
            BateryIsOkay = (pakiet[10] & 0x80) == 0;
        }
    }
}
