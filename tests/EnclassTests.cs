using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Configuration;
using System.Threading;
using System.Xml.Serialization;
using EN.en;
using enmarkor;
using Microsoft.Win32;
using UglyToad.PdfPig;
using Xunit;

namespace enmarkor.Tests
{
    /// <summary>
    /// enclass wołany tak jak przez ERP, przeciw zastępstwom z stubs/ (uruchamia je build-and-test.sh).
    /// </summary>
    public class EnclassTests
    {
        const string adresApi = "http://127.0.0.1:8490/websrv/en.php";
        const string rachunek = "12345678901234567890123456";
        const string drukarka = "Drukarka-Testowa";
        const int urzadNadania = 263512; // nie pierwszy z urzedy.txt
        /// <summary>
        /// A fresh folder per test run, so labels and en.xml from earlier runs cannot satisfy the
        /// checks.
        /// </summary>
        static readonly string katalog = Path.Combine(Path.GetTempPath(), "enmarkor-testy-" + Guid.NewGuid().ToString("N"));
        static readonly string pathPDF = katalog + "/etykiety";

        static EnclassTests()
        {
            // testhost pod Mono nie czyta ustawień z enmarkor.Tests.dll.config: adres zastępstwa ustawiony wprost
            var ustawienia = (ApplicationSettingsBase)typeof(enclass).Assembly.GetType("EN.Properties.Settings").GetProperty("Default").GetValue(null);
            ustawienia["EN_en_ElektronicznyNadawca"] = adresApi;

            // en.xml zapisany tak jak w EN (Zapisz), w LocalApplicationData tego testu
            Directory.CreateDirectory(katalog);
            // Set before en.xml is written so that LocalApplicationData resolves under the test
            // folder and not under the user's own data.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", katalog);
            string dane = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\MarkorNET\\en";
            using (var w = new StreamWriter(dane + "\\en.xml"))
                new XmlSerializer(typeof(Ustawienia)).Serialize(w, new Ustawienia { login = "test", password = "test", path = adresApi,
                    pathPDF = pathPDF, rachunek = rachunek, defaultoperator = "EN-Komarno", drukarka = drukarka, urzadNadania = urzadNadania });
        }

        static Odbiorca Odbiorca(string kodpocztowy = "33-300", string kraj = "Polska") => new Odbiorca
        {
            akronim = "KOWALSKI", nazwa = "Jan Kowalski", ulica = "Długa", nrdomu = "5", nrlokalu = "2",
            miasto = "Nowy Sącz", kodpocztowy = kodpocztowy, telefon = "500000000", kraj = kraj
        };

        /// <summary>
        /// Document numbers contain slashes, so "FS/1/2026" maps to pathPDF + "\FS_1_2026.pdf".
        /// </summary>
        static string Etykieta(string numerDokumentu) => pathPDF + "\\" + numerDokumentu.Replace('/', '_') + ".pdf";

        /// <summary>Tekst etykiety, po sprawdzeniu, że zastępstwo AcroRd32 wydrukowało ją na drukarce z ustawień.</summary>
        static string WydrukowanaEtykieta(string numerDokumentu)
        {
            string plik = Etykieta(numerDokumentu);
            Assert.True(File.Exists(plik), "brak etykiety " + plik);
            // The log path is the registered AcroRd32.exe path plus ".log"; each printed file is
            // expected as a line "file<TAB>printer".
            string dziennik = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\AcroRd32.exe").GetValue("") + ".log";
            // Printing may finish after the call returns, so the log is polled up to 100 times at
            // 100 ms, about 10 seconds, before the assertion below reports a failure.
            for (int i = 0; i < 100 && !(File.Exists(dziennik) && File.ReadAllLines(dziennik).Contains(plik + "\t" + drukarka)); i++)
                Thread.Sleep(100);
            Assert.Contains(plik + "\t" + drukarka, File.ReadAllLines(dziennik));
            // Words of page 1 are joined with single spaces, so the label's separate lines read as
            // one string such as "Jan Kowalski Długa 5/2 33300 Nowy Sącz".
            using (var pdf = PdfDocument.Open(plik))
                return string.Join(" ", pdf.GetPage(1).GetWords().Select(w => w.Text));
        }

        [Fact]
        public void wyslijPaczke_zapisuje_i_drukuje_etykiete()
        {
            new enclass().wyslijPaczke(Odbiorca(), "FS/1/2026", "2026-12-11", "", true, true, "B", true, 50);

            string etykieta = WydrukowanaEtykieta("FS/1/2026");
            Assert.Contains("paczkaPocztowaType", etykieta);
            Assert.Contains("Jan Kowalski Długa 5/2 33300 Nowy Sącz", etykieta);

            // bez daty nadania: dzisiaj
            new enclass().wyslijPaczke(Odbiorca(), "FS/9/2026");
            Assert.Contains("paczkaPocztowaType", WydrukowanaEtykieta("FS/9/2026"));

            // odrzucona przez usługę: błąd z jej opisem, bez etykiety
            var blad = Assert.Throws<Exception>(() => new enclass().wyslijPaczke(Odbiorca(kodpocztowy: "33-30"), "FS/10/2026", "2026-12-11"));
            Assert.Equal("Sprawdź:\n##Niepoprawny kod pocztowy", blad.Message);
            Assert.False(File.Exists(Etykieta("FS/10/2026")));
        }

        [Fact]
        public void wyslijPaczkePobranie_wysyla_kwote_w_groszach_na_rachunek_z_ustawien()
        {
            Assert.Equal("Dodano paczkę", new enclass().wyslijPaczkePobranie(Odbiorca(), "FS/2/2026", "2026-12-11", wartosc: 123.45f));

            string etykieta = WydrukowanaEtykieta("FS/2/2026");
            Assert.Contains("przesylkaPobraniowaType", etykieta);
            Assert.Contains("Jan Kowalski", etykieta);
            Assert.Contains("Pobranie: 123,45 zł Rachunek: " + rachunek, etykieta);
        }

        [Fact]
        public void wyslijPaczkePobranie_odrzucona_zwraca_bledy_uslugi_bez_etykiety()
        {
            string wynik = new enclass().wyslijPaczkePobranie(Odbiorca(kodpocztowy: "33-30"), "FS/3/2026", "2026-12-11", wartosc: 10);

            // Unlike wyslijPaczke, the cash-on-delivery variant returns the rejection text instead
            // of throwing.
            Assert.Equal("Sprawdź:\n##Niepoprawny kod pocztowy", wynik);
            Assert.False(File.Exists(Etykieta("FS/3/2026")));
        }

        [Fact]
        public void wyslijGlobalexpress_zapisuje_i_drukuje_etykiete()
        {
            var odbiorca = Odbiorca(kodpocztowy: "10115", kraj: "Niemcy");
            odbiorca.miasto = "Berlin";
            new enclass().wyslijGlobalexpress(odbiorca, "FS/4/2026", "2026-12-11");

            string etykieta = WydrukowanaEtykieta("FS/4/2026");
            Assert.Contains("globalExpresType", etykieta);
            Assert.Contains("Jan Kowalski Długa 5/2 10115 Berlin Niemcy", etykieta);
        }

        [Fact]
        public void wyslijPocztex48_z_pobraniem_zapisuje_i_drukuje_etykiete()
        {
            new enclass().wyslijPocztex48(Odbiorca(), "FS/5/2026", "2026-12-11", "", true, true, "XL", true, 99.99f, 3);

            string etykieta = WydrukowanaEtykieta("FS/5/2026");
            Assert.Contains("przesylkaBiznesowaType", etykieta);
            Assert.Contains("Jan Kowalski", etykieta);
            Assert.Contains("Pobranie: 99,99 zł Rachunek: " + rachunek, etykieta);
        }

        [Fact]
        public void bufor_jest_wspolny_dla_dnia_i_operatora()
        {
            string operatorEN = "EN-" + Guid.NewGuid().ToString("N");
            new enclass().wyslijPaczke(Odbiorca(), "FS/6/2026", "2026-12-14", operatorEN);
            new enclass().wyslijPaczke(Odbiorca(), "FS/7/2026", "2026-12-14", operatorEN);
            new enclass().wyslijPaczke(Odbiorca(), "FS/8/2026", "2026-12-15", operatorEN);

            var en = new ElektronicznyNadawca();
            var cc = new CredentialCache();
            cc.Add(new Uri(adresApi), "Basic", new NetworkCredential("test", "test"));
            en.Credentials = cc;
            errorType[] bledy;
            // Buffers are matched by a description ending in a backslash and the operator name.
            var bufory = en.getEnvelopeBuforList(out bledy).Where(b => b.opis.EndsWith("\\" + operatorEN)).ToList();

            // Three shipments over two dates must give exactly two buffers: a second buffer for 14
            // December would add a third date and fail the equality.
            Assert.Equal(new[] { new DateTime(2026, 12, 14), new DateTime(2026, 12, 15) }, bufory.Select(b => b.dataNadania.Date).OrderBy(d => d));
            // The office must come from en.xml, 263512, and not from the first entry of
            // urzedy.txt.
            Assert.All(bufory, b => Assert.Equal(urzadNadania, b.urzadNadania));
        }
    }
}
