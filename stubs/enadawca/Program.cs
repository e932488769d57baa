// Zastępstwo (stand-in) usługi e-Nadawca Poczty Polskiej: nie jest to prawdziwa usługa.
// Mały serwer SOAP 1.1 pod http://127.0.0.1:<port>/websrv/en.php z tymi operacjami, nazwami i kształtami,
// których używają EN i enmarkor (shared/ENADAWCA-API.md). Stan trzymany w pamięci.
// Uruchomienie: dotnet run --project stubs/enadawca -- [port=8490] [login=test] [haslo=test]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Writer;

class Bufor
{
    public int idBufor;
    public string dataNadania, urzadNadania, opis;
    public List<Przesylka> przesylki = new List<Przesylka>();
}

class Przesylka
{
    public string guid, rodzaj, numerNadania;
    public XElement dane;
}

static class Program
{
    static readonly XNamespace tns = "http://e-nadawca.poczta-polska.pl";
    static readonly XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
    static readonly XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
    static readonly byte[] czcionka = File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf");

    static readonly Dictionary<int, Bufor> bufory = new Dictionary<int, Bufor>();
    static readonly Dictionary<string, Przesylka> przesylki = new Dictionary<string, Przesylka>();
    static int ostatniBufor, ostatniNumer, ostatniaKoperta;

    static void Main(string[] args)
    {
        string port = args.Length > 0 ? args[0] : "8490";
        string login = args.Length > 1 ? args[1] : "test";
        string haslo = args.Length > 2 ? args[2] : "test";
        string oczekiwane = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(login + ":" + haslo));

        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/websrv/");
        listener.Start();
        Console.WriteLine("e-Nadawca (zastępstwo): http://127.0.0.1:" + port + "/websrv/en.php");

        while (true)
        {
            HttpListenerContext ctx = listener.GetContext();
            string zadanie = new StreamReader(ctx.Request.InputStream).ReadToEnd();
            try
            {
                if (ctx.Request.Headers["Authorization"] != oczekiwane)
                {
                    ctx.Response.StatusCode = 401;
                    ctx.Response.AddHeader("WWW-Authenticate", "Basic realm=\"e-Nadawca\"");
                }
                else
                {
                    XElement operacja = XDocument.Parse(zadanie).Root.Element(soap + "Body").Elements().First();
                    Odpowiedz(ctx.Response, 200, new XElement(tns + (operacja.Name.LocalName + "Response"),
                        new XAttribute(XNamespace.Xmlns + "tns", tns), Wykonaj(operacja)));
                }
            }
            catch (Exception ex)
            {
                Odpowiedz(ctx.Response, 500, new XElement(soap + "Fault",
                    new XElement("faultcode", "soap:Server"), new XElement("faultstring", ex.Message)));
            }
            ctx.Response.Close();
        }
    }

    static void Odpowiedz(HttpListenerResponse odp, int status, XElement tresc)
    {
        odp.StatusCode = status;
        odp.ContentType = "text/xml; charset=utf-8";
        var koperta = new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap), new XElement(soap + "Body", tresc));
        byte[] bajty = new UTF8Encoding(false).GetBytes(koperta.ToString(SaveOptions.DisableFormatting));
        odp.OutputStream.Write(bajty, 0, bajty.Length);
    }

    static XElement Blad(int numer, string opis, string guid = null) =>
        new XElement("error", new XAttribute("errorNumber", numer), new XAttribute("errorDesc", opis), guid == null ? null : new XAttribute("guid", guid));

    static Bufor ZnajdzBufor(XElement operacja) =>
        int.TryParse((string)operacja.Element("idBufor"), out int id) && bufory.TryGetValue(id, out Bufor b) ? b : null;

    static XElement OpisBuforu(string nazwa, Bufor b) =>
        new XElement(nazwa, new XAttribute("idBufor", b.idBufor),
            b.dataNadania == null ? null : new XAttribute("dataNadania", b.dataNadania),
            b.urzadNadania == null ? null : new XAttribute("urzadNadania", b.urzadNadania),
            b.opis == null ? null : new XAttribute("opis", b.opis));

    static IEnumerable<XElement> Wykonaj(XElement operacja)
    {
        switch (operacja.Name.LocalName)
        {
            case "getUrzedyNadania":
                return File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "urzedy.txt"))
                    .Where(l => l.Contains(';')).Select(l => l.Split(';', 2))
                    .Select(u => new XElement("urzedyNadania", new XAttribute("urzadNadania", u[0]), new XAttribute("opis", u[1]))).ToList();

            case "getEnvelopeBuforList":
                return bufory.Values.Select(b => OpisBuforu("bufor", b)).ToList();

            case "createEnvelopeBufor":
                return operacja.Elements("bufor").Select(e =>
                {
                    var b = new Bufor { idBufor = ++ostatniBufor, dataNadania = (string)e.Attribute("dataNadania"),
                        urzadNadania = (string)e.Attribute("urzadNadania"), opis = (string)e.Attribute("opis") };
                    bufory[b.idBufor] = b;
                    return OpisBuforu("createdBufor", b);
                }).ToList();

            case "addShipment":
                return operacja.Elements("przesylki").Select(p => DodajPrzesylke(p, ZnajdzBufor(operacja))).ToList();

            case "getAddresLabelByGuid":
                var guidy = operacja.Elements("guid").Select(g => g.Value).ToList();
                return guidy.Where(przesylki.ContainsKey).Select(g => new XElement("content",
                        new XElement("pdfContent", Convert.ToBase64String(Etykieta(przesylki[g]))),
                        new XAttribute("nrNadania", przesylki[g].numerNadania), new XAttribute("guid", g)))
                    .Concat(guidy.Where(g => !przesylki.ContainsKey(g)).Select(g => Blad(20001, "Nie znaleziono przesyłki o podanym guid", g))).ToList();

            case "sendEnvelope":
                Bufor wysylany = ZnajdzBufor(operacja);
                if (wysylany == null) return new[] { Blad(79401, "Nie znaleziono bufora o podanym identyfikatorze") };
                if (wysylany.przesylki.Count == 0) return new[] { Blad(79403, "brak wskazania identyfikatorów przesyłek do umieszczenia w pakiecie") };
                bufory.Remove(wysylany.idBufor);
                return new[] { new XElement("idEnvelope", ++ostatniaKoperta), new XElement("envelopeStatus", "PRZYJETY") };

            case "clearEnvelope":
                Bufor czyszczony = ZnajdzBufor(operacja);
                if (czyszczony == null) return new[] { new XElement("retval", "false"), Blad(79401, "Nie znaleziono bufora o podanym identyfikatorze") };
                czyszczony.przesylki.Clear();
                return new[] { new XElement("retval", "true") };

            default:
                throw new InvalidOperationException("Nieobsługiwana operacja: " + operacja.Name.LocalName);
        }
    }

    static XElement DodajPrzesylke(XElement p, Bufor bufor)
    {
        string guid = (string)p.Attribute("guid");
        XElement adres = p.Element("adres") ?? new XElement("adres");
        XElement pobranie = p.Element("pobranie");
        string kraj = (string)adres.Attribute("kraj");
        var bledy = new List<XElement>();

        if (bufor == null) bledy.Add(Blad(10001, "Nie znaleziono bufora o podanym identyfikatorze", guid));
        if (string.IsNullOrEmpty((string)adres.Attribute("nazwa"))) bledy.Add(Blad(10002, "Brak nazwy adresata", guid));
        if (string.IsNullOrEmpty((string)adres.Attribute("miejscowosc"))) bledy.Add(Blad(10003, "Brak miejscowości adresata", guid));
        if ((string.IsNullOrEmpty(kraj) || kraj == "Polska") && !Regex.IsMatch((string)adres.Attribute("kodPocztowy") ?? "", @"^\d{5}$"))
            bledy.Add(Blad(10004, "Niepoprawny kod pocztowy", guid));
        if ((string)pobranie?.Attribute("sposobPobrania") == "RACHUNEK_BANKOWY" && !Regex.IsMatch((string)pobranie.Attribute("nrb") ?? "", @"^\d{26}$"))
            bledy.Add(Blad(10005, "Niepoprawny numer rachunku bankowego (nrb) pobrania", guid));

        if (bledy.Count > 0) return new XElement("retval", bledy, new XAttribute("guid", guid ?? ""));

        var przesylka = new Przesylka { guid = guid, dane = p, numerNadania = "00659" + (++ostatniNumer).ToString("D15"),
            rodzaj = ((string)p.Attribute(xsi + "type") ?? "").Split(':').Last() };
        bufor.przesylki.Add(przesylka);
        przesylki[guid] = przesylka;
        return new XElement("retval", new XAttribute("numerNadania", przesylka.numerNadania), new XAttribute("guid", guid));
    }

    static byte[] Etykieta(Przesylka p)
    {
        XElement a = p.dane.Element("adres");
        XElement pobranie = p.dane.Element("pobranie");
        string A(XElement e, string nazwa) => (string)e?.Attribute(nazwa) ?? "";
        var linie = new List<string>
        {
            "Nr nadania: " + p.numerNadania,
            "Rodzaj: " + p.rodzaj,
            "Adresat:",
            A(a, "nazwa"),
            (A(a, "ulica") + " " + A(a, "numerDomu") + (A(a, "numerLokalu") == "" ? "" : "/" + A(a, "numerLokalu"))).Trim(),
            A(a, "kodPocztowy") + " " + A(a, "miejscowosc"),
            A(a, "kraj"),
        };
        if (pobranie != null)
        {
            int grosze = A(pobranie, "kwotaPobrania") == "" ? 0 : int.Parse(A(pobranie, "kwotaPobrania"));
            linie.Add("Pobranie: " + grosze / 100 + "," + (grosze % 100).ToString("D2") + " zł");
            linie.Add("Rachunek: " + A(pobranie, "nrb"));
        }

        var pdf = new PdfDocumentBuilder();
        var font = pdf.AddTrueTypeFont(czcionka);
        var strona = pdf.AddPage(298, 420);
        for (int i = 0; i < linie.Count; i++)
            strona.AddText(linie[i], 10, new PdfPoint(20, 390 - 16 * i), font);
        return pdf.Build();
    }
}
