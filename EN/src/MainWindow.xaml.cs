/*
 * Keeps connection settings in an XML file under LocalApplicationData and uses the
 * ElektronicznyNadawca web-service client, with Basic credentials, to put parcels into a buffer,
 * fetch their PDF labels, send or clear today's buffers and list posting offices. At startup the
 * constructor reads en.xml, and UzyjUstawien copies it into the fields that prepare_Click and
 * sendTest_Click use. button_Click writes the file and applies it again. connect_Click works from
 * the text boxes instead. enclass reads en.xml on its own in its constructor, so settings must be
 * saved before one is created. The chosen printer lives in printDoc.PrinterSettings and is handed
 * to Print.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml.Serialization;
using EN.en;

namespace EN
{
    /// <summary>
    /// Record written to and read from en.xml by XmlSerializer, which handles its public fields;
    /// pathPDF is stored with every backslash doubled and is undone when loaded into the window.
    /// </summary>
    public class Ustawienia
    {
        public string login, password, path;
        public int urzadNadania;
        public string pathPDF, rachunek, defaultoperator, drukarka;
    }

    /// <summary>
    /// Logika interakcji dla klasy MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Passed with each addShipment and getAddresLabelByGuid call; in this window they are set
        /// only in the constructor, so they stay 0 and false.
        /// </summary>
        int idBufor;
        Boolean idBuforSpec;
        /// <summary>
        /// Filled only by UzyjUstawien; if no en.xml existed at startup they stay null until
        /// settings are saved, and new Uri(urlApi) then throws.
        /// </summary>
        private String userName, password, urlApi, defaultoperator, drukarka;
        private int urzadNadania;
        /// <summary>
        /// Used only to hold the chosen printer name for Print and for saving.
        /// </summary>
        System.Drawing.Printing.PrintDocument printDoc;
    
        public MainWindow()
        {
            InitializeComponent();

            Ustawienia ust;
            idBufor = 0;
            idBuforSpec = false;
            
            // Same location that button_Click writes and that pobierz_Click and enclass read.
            String documentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            documentsPath += @"\MarkorNET\en\en.xml";

            if (File.Exists(documentsPath))
            {
                ust = ReadFromXmlFile<Ustawienia>(documentsPath);
                // Must run before PopulateInstalledPrintersCombo so drukarka is set and the saved
                // printer can be preselected.
                UzyjUstawien(ust);

                //ustawienia
                this.loginInput.Text = ust.login;
                this.passwordInput.Password = ust.password;
                this.pathInput.Text = ust.path;
                // Reverses the doubling done on save, e.g. stored C:\\Etykiety is shown as
                // C:\Etykiety.
                this.pathPDF.Text = ust.pathPDF.Replace(@"\\", @"\");
                this.rachunekBox.Text = ust.rachunek;
                this.operatorBox.Text = ust.defaultoperator;
            }

            // Created before the combo is filled so that comboInstalledPrinters_SelectionChanged
            // has a document to write the printer name into.
            printDoc = new System.Drawing.Printing.PrintDocument();
            PopulateInstalledPrintersCombo();

        }

        /// <summary>
        /// Ustawienia w użyciu: z en.xml przy starcie i po zapisie
        /// </summary>
        private void UzyjUstawien(Ustawienia ust)
        {
            // pathPDF and rachunek are not copied; prepare_Click reads the label folder straight
            // from the pathPDF text box.
            this.userName = ust.login;
            this.password = ust.password;
            this.urlApi = ust.path;
            this.urzadNadania = ust.urzadNadania;
            this.defaultoperator = ust.defaultoperator;
            this.drukarka = ust.drukarka;
        }

        /// <summary>
        /// Sends one fixed sample parcel to buffer idBufor. If a shipment number comes back, it
        /// fetches that parcel's label by guid, writes it as &lt;numer&gt;.pdf into the folder in
        /// the pathPDF box and prints it. Otherwise it shows the first error description.
        /// </summary>
        private void prepare_Click(object sender, RoutedEventArgs e)
        {
            EN.en.ElektronicznyNadawca en = new ElektronicznyNadawca();

            System.Net.NetworkCredential nc = new NetworkCredential();
            nc.UserName = this.userName;
            nc.Password = this.password;
            CredentialCache cc = new CredentialCache();
            // The credentials are registered for urlApi and the Basic scheme, so the client offers
            // them only to requests under that URI.
            cc.Add(new Uri(urlApi), "Basic", nc);
            en.Credentials = cc;

            List<EN.en.przesylkaType> listaPrzesylek = new List<EN.en.przesylkaType>();

            EN.en.paczkaPocztowaType wysylkaTest = new paczkaPocztowaType();
            // 20000 g is 20 kg; wartosc 5000 grosze is 50.00 zł, and wartoscSpecified must be true
            // or the value is treated as absent.
            wysylkaTest.masa = 20000; //w gramach
            wysylkaTest.guid = Guid.NewGuid().ToString();
            wysylkaTest.adres = new EN.en.adresType();
            wysylkaTest.adres.nazwa = "Jan Testowy";
            wysylkaTest.adres.ulica = "Przykładowa";
            wysylkaTest.adres.numerDomu = "1";
            wysylkaTest.adres.numerLokalu = "";
            wysylkaTest.adres.miejscowosc = "Nowy Sącz";
            wysylkaTest.adres.kodPocztowy = "33300";
            wysylkaTest.adres.telefon = "500000000";
            wysylkaTest.kategoria = EN.en.kategoriaType.PRIORYTETOWA;
            wysylkaTest.gabaryt = EN.en.gabarytType.GABARYT_A;
            wysylkaTest.wartosc = 5000; //grosze
            wysylkaTest.wartoscSpecified = true;
            wysylkaTest.opis = "Prezent imienionwy";
            

            listaPrzesylek.Add(wysylkaTest);

            // One result is returned per parcel sent; only one parcel is sent, so only element 0
            // is read.
            EN.en.addShipmentResponseItemType[] rozmowaZAPI = en.addShipment(listaPrzesylek.ToArray(), this.idBufor, this.idBuforSpec);

            String numerNadania = rozmowaZAPI[0].numerNadania;

            EN.en.addressLabelContent[] etykietka;
            EN.en.errorType[] bladEtykietki;

            String[] guidArray = new String[1];
            guidArray[0] = rozmowaZAPI[0].guid;

            // A null shipment number is the failure signal; the guid from the same response
            // selects which label to fetch.
            if (numerNadania != null)
            {
                etykietka = en.getAddresLabelByGuid(guidArray, this.idBufor, this.idBuforSpec, out bladEtykietki);

                System.IO.File.WriteAllBytes(pathPDF.Text + @"\" + numerNadania + ".pdf", etykietka[0].pdfContent);

                this.infobox.Text = "Dodano paczkę do bufora " + numerNadania;

                // The bool from Print is ignored, so a failed print leaves the success message in
                // place.
                Print(pathPDF.Text + @"\" + numerNadania + ".pdf", printDoc.PrinterSettings.PrinterName);
            }
            else
                this.infobox.Text = "Wystąpił błąd: " + rozmowaZAPI[0].error[0].errorDesc;

        }

        private void clearEnvelope_Click(object sender, RoutedEventArgs e)
        {
           
        }
               
        /// <summary>
        /// For every buffer whose posting date falls on today, calls sendEnvelope with no package
        /// list. If the first error returned has the number in the comment below, the buffer is
        /// cleared instead.
        /// </summary>
        private void sendTest_Click(object sender, RoutedEventArgs e)
        {
            EN.en.ElektronicznyNadawca en = new ElektronicznyNadawca();

            EN.en.errorType[] errorList;
            int id;
            bool idSpecified;
            EN.en.envelopeStatusType status;
            bool statusSpecified;
            pakietType[] pakiety = null;

            try
            {
                System.Net.NetworkCredential nc = new NetworkCredential();
                nc.UserName = this.userName;
                nc.Password = this.password;
                CredentialCache cc = new CredentialCache();
                cc.Add(new Uri(urlApi), "Basic", nc);
                en.Credentials = cc;

                EN.en.buforType[] listaBuforow = en.getEnvelopeBuforList(out errorList);
                DateTime dataTestu = DateTime.Now;
                if (listaBuforow != null)
                {
                    foreach (EN.en.buforType buf in listaBuforow)
                    {
                        // Compares date parts only, so a buffer posted at any hour today matches.
                        if (buf.dataNadania.Date == dataTestu.Date)
                        {
                            en.sendEnvelope(this.urzadNadania, true, pakiety, buf.idBufor, true, out id, out idSpecified, out status, out statusSpecified, out errorList);//wysylka
                            if (errorList.Length > 0)
                            {
                                if (errorList[0].errorNumber == 79403) //brak wskazania identyfikatorow przesylek do umieszczenia w pakiecie
                                 en.clearEnvelope(buf.idBufor, true, out errorList);
                            }

                        }
                    }
                }

                // Shown once the loop ends, whether or not any buffer matched or other errors came
                // back; only an exception replaces it.
                infobox.Text = "Wysłano dyspozycje do poczty";
            }
            catch(Exception ex)
            {
                infobox.Text="Błąd podczas zamykania zbiorów. " + ex.Message;
            }

         }





        /// <summary>
        /// Overwrites the file when append is false; the finally block closes the writer even if
        /// Serialize throws.
        /// </summary>
        private static void WriteToXmlFile<T>(string filePath, T objectToWrite, bool append = false) where T : new()
        {
            TextWriter writer = null;
            try
            {
                var serializer = new XmlSerializer(typeof(T));
                writer = new StreamWriter(filePath, append);
                serializer.Serialize(writer, objectToWrite);
            }
            finally
            {
                if (writer != null)
                    writer.Close();
            }
        }

        /// <summary>
        /// Public so enclass can reuse it; a missing file or invalid XML throws to the caller, and
        /// the reader is closed either way.
        /// </summary>
        public static T ReadFromXmlFile<T>(string filePath) where T : new()
        {
            TextReader reader = null;
            try
            {
                var serializer = new XmlSerializer(typeof(T));
                reader = new StreamReader(filePath);
                return (T)serializer.Deserialize(reader);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Gathers the inputs into a Ustawienia, writes en.xml and applies it at once. Example:
        /// account "12 3456" is saved as "123456", and C:\Etykiety is saved as C:\\Etykiety.
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            Ustawienia ust = new Ustawienia();

            ust.login = loginInput.Text;
            ust.password = passwordInput.Password;
            ust.path = pathInput.Text;
            ust.pathPDF = pathPDF.Text.Replace(@"\", @"\\");
            ust.rachunek = rachunekBox.Text.Replace(" ", String.Empty);
            ust.defaultoperator = operatorBox.Text;
            ust.drukarka = printDoc.PrinterSettings.PrinterName;

            ComboBoxItem cbi = (ComboBoxItem)urzedyBox.SelectedItem;
            // Tag holds the boxed int set in connect_Click. With no office selected, for example
            // before connecting, the current urzadNadania is kept, which is 0 if nothing was
            // loaded.
            ust.urzadNadania = cbi != null ? (int)cbi.Tag : this.urzadNadania;



            
            String documentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + @"\MarkorNET\en";
            // Creates any missing parent folders and does nothing if the folder already exists, so
            // the StreamWriter below has a place to write.
            System.IO.Directory.CreateDirectory(documentsPath);

            WriteToXmlFile(documentsPath + "\\en.xml", ust);
            // Applying here lets the next service call use the new values without a restart.
            UzyjUstawien(ust);

            infobox.Text = "Zapisano ustawienia";
        }

        /// <summary>
        /// Uses the text box values rather than the saved fields, so a login can be tested before
        /// it is saved. Each success appends offices to urzedyBox without clearing it, so repeated
        /// clicks list them again.
        /// </summary>
        private void connect_Click(object sender, RoutedEventArgs e)
        {
            EN.en.ElektronicznyNadawca en = new ElektronicznyNadawca();
            
            try
            {
                System.Net.NetworkCredential nc = new NetworkCredential();
                nc.UserName = loginInput.Text;
                nc.Password = passwordInput.Password;
                CredentialCache cc = new CredentialCache();
                cc.Add(new Uri(pathInput.Text), "Basic", nc);
                en.Credentials = cc;

                var urzedy = en.getUrzedyNadania();

                foreach (EN.en.urzadNadaniaFullType urzad in urzedy)
                {
                    ComboBoxItem cbi = new ComboBoxItem();
                    cbi.Content = urzad.opis;
                    // The office id is kept in Tag for button_Click to read back.
                    cbi.Tag = urzad.urzadNadania;
                    urzedyBox.Items.Add(cbi);
                }
                           

                connectInfo.Text = "Połączono";

            }
            catch (Exception ex)
            {
                // Any exception, including a malformed address rejected by new Uri, ends here.
                infobox.Text = "Popraw dane logowania " + ex.Message;
                connectInfo.Text = "Brak połączenia";
            }

        }

        /// <summary>
        /// Reloads the saved values into the input boxes only; UzyjUstawien is not called, so the
        /// fields used by prepare_Click keep their old values until Save.
        /// </summary>
        private void pobierz_Click(object sender, RoutedEventArgs e)
        {

            String documentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + @"\MarkorNET\en";

            if (!File.Exists(documentsPath + "\\en.xml"))
            {
                infobox.Text = "Brak zapisanych ustawień";
                return;
            }
            Ustawienia ust = ReadFromXmlFile<Ustawienia>(documentsPath+"\\en.xml");


            this.loginInput.Text = ust.login;
            this.passwordInput.Password = ust.password;
            this.pathInput.Text = ust.path;
            this.pathPDF.Text = ust.pathPDF.Replace(@"\\", @"\");
            this.rachunekBox.Text = ust.rachunek;
            this.operatorBox.Text = ust.defaultoperator;
       }

        /// <summary>
        /// Runs enclass with a fixed recipient and date; the enclass constructor and wyslijPaczke
        /// can throw, and nothing here catches it.
        /// </summary>
        private void button_Click_1(object sender, RoutedEventArgs e)
        {
            enclass en1 = new enclass();

            EN.Odbiorca TestAddress = new Odbiorca();

            TestAddress.akronim = "TESTFIRMA";
            TestAddress.kodpocztowy = "00-222";
            TestAddress.kraj = "Polska";
            TestAddress.miasto = "Poznań";
            TestAddress.nazwa = "Firma Testowa";
            TestAddress.nrdomu = "13";
            TestAddress.ulica = "Testowa";

            string datanadania = "2015-06-18";
            

            en1.wyslijPaczke(TestAddress, "FS/123/205", datanadania);

        }
     
        /// <summary>
        /// Lists printers in installed order and selects the one equal to drukarka. With no match
        /// the index is -1, and printDoc keeps its default printer.
        /// </summary>
        private void PopulateInstalledPrintersCombo()
        {
            // Add list of installed printers found to the combo box.
            string installedPrinterString;
            int selectIndex = -1;
            for (int iIndex = 0; iIndex < System.Drawing.Printing.PrinterSettings.InstalledPrinters.Count; iIndex++)
            {
                installedPrinterString = System.Drawing.Printing.PrinterSettings.InstalledPrinters[iIndex];
                comboInstalledPrinters.Items.Add(installedPrinterString);

                if (installedPrinterString == drukarka)
                    selectIndex = iIndex;

            }

            comboInstalledPrinters.SelectedIndex = selectIndex;
        }

        private void comboInstalledPrinters_SelectionChanged(object sender, EventArgs e)
        {
            // Setting SelectedIndex to -1 also raises this event, so the guard leaves the printer
            // name unchanged.
            if (comboInstalledPrinters.SelectedIndex != -1)
            {
                printDoc.PrinterSettings.PrinterName = comboInstalledPrinters.SelectedItem.ToString();
            }
          }

        /// <summary>
        /// Finds the executable from the default value of the AcroRd32.exe App Paths registry key
        /// and starts it with the file and printer. It returns true once the process starts, not
        /// once the page prints. A missing key or a failed start returns false.
        /// </summary>
        public static Boolean Print(string file, string printer)
        {
            try
            {
                Process proc = new Process();
                proc.StartInfo.FileName = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\AcroRd32.exe").GetValue(@"").ToString();
                // Example: file C:\out\X.pdf and printer P give the arguments /h /t "C:\out\X.pdf"
                // "P".
                proc.StartInfo.Arguments = string.Format(@"/h /t ""{0}"" ""{1}""", file, printer);
                proc.Start();

                return true;
            }
            catch
            {
                return false;
            }
        }

      }

    /// <summary>
    /// Recipient data that wyslijPaczke maps field by field into the service's adresType.
    /// </summary>
    public class Odbiorca
    {
        public string akronim, nazwa, ulica, nrdomu, nrlokalu, miasto, kodpocztowy, telefon, kraj;
    }

    /// <summary>
    /// Posts one parcel per wyslijPaczke call with a single client set up from en.xml at
    /// construction. It reuses the buffer for the given date and operator or creates one, adds the
    /// parcel, and saves its label under the stored PDF folder.
    /// </summary>
    public class enclass
    {
        private int idBufor;
        private Boolean idBuforSpec;
        private String userName, password, urlApi, pathPDF, rachunek, defaultoperator;
        private int urzadNadania;
        private EN.en.ElektronicznyNadawca tEN;
        

        public enclass()
        {
            
            
            String documentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + @"\MarkorNET\en";

            // No File.Exists check here; if en.xml is absent, the constructor throws.
            Ustawienia ust = MainWindow.ReadFromXmlFile<Ustawienia>(documentsPath + "\\en.xml");

            this.userName = ust.login;
            this.password = ust.password;
            this.urlApi = ust.path;
            this.pathPDF = ust.pathPDF;
            this.rachunek = ust.rachunek;
            this.defaultoperator = ust.defaultoperator;
            this.urzadNadania = ust.urzadNadania;

            this.tEN = new EN.en.ElektronicznyNadawca();

            System.Net.NetworkCredential nc = new NetworkCredential();
            nc.UserName = this.userName;
            nc.Password = this.password;
            CredentialCache cc = new CredentialCache();
            cc.Add(new Uri(this.urlApi), "Basic", nc);
            tEN.Credentials = cc;
            // -1 until wyslijPaczke finds or creates a buffer.
            this.idBufor = -1;
            this.idBuforSpec = false;
            
        }

        /// <summary>
        /// kategoria true means PRIORYTETOWA, otherwise EKONOMICZNA; gabaryt "B" means GABARYT_B,
        /// and any other value means GABARYT_A. wartosc is in złoty and is used only when
        /// zadeklarowanaWartosc is true.
        /// </summary>
        public void wyslijPaczke(Odbiorca odbiorca, String numerDokumentu, String datanadania = "", String defaultoperator = "", Boolean kategoria = false, Boolean potwierdzenieOdbioru = false,
            String gabaryt = "A", Boolean zadeklarowanaWartosc = false, float wartosc = 0.0f)
        {
            EN.en.errorType[] errorList;

            // Empty or null means today; otherwise the string is parsed with the current culture.
            DateTime date1 = String.IsNullOrEmpty(datanadania) ? DateTime.Today : Convert.ToDateTime(datanadania);

            if (defaultoperator == "")
                defaultoperator = this.defaultoperator;

            // Reset on every call so a buffer found for an earlier date or operator is not reused
            // when nothing matches now.
            this.idBuforSpec = false;
            EN.en.buforType[] listaBuforow = tEN.getEnvelopeBuforList(out errorList);

            if (listaBuforow != null)
            {
                foreach (EN.en.buforType buf in listaBuforow)
                {
                    // A buffer matches when its opis ends with a backslash and the operator and
                    // its date equals the posting date; the loop does not stop, so the last match
                    // wins.
                    if (buf.opis.EndsWith(@"\" + defaultoperator))
                    {
                        if (buf.dataNadania.Date == date1.Date)
                        {
                            this.idBufor = buf.idBufor;
                            this.idBuforSpec = true;
                        }
                    }
                }
            }
            
            if(!this.idBuforSpec)
            {
                EN.en.buforType[] nowyBufor = new buforType[1];
                nowyBufor[0] = new buforType();

                // Written as "<short date>\<operator>", the form the lookup above tests, so a
                // later call on the same date finds this buffer.
                nowyBufor[0].opis = date1.ToShortDateString() + @"\" + defaultoperator;
                nowyBufor[0].urzadNadania = this.urzadNadania;
                nowyBufor[0].urzadNadaniaSpecified = true;
                // Set to 01:00 on the posting date; the lookup compares only the date part, so the
                // hour does not affect matching.
                nowyBufor[0].dataNadania = date1.AddHours(1);
                nowyBufor[0].dataNadaniaSpecified = true;

                // The service returns the created buffers, and the new id is taken from element 0.
                nowyBufor = tEN.createEnvelopeBufor(nowyBufor, out errorList);

                this.idBufor = nowyBufor[0].idBufor;
                this.idBuforSpec = true;

            }

            List<EN.en.przesylkaType> listaPrzesylek = new List<EN.en.przesylkaType>();
            EN.en.paczkaPocztowaType przesylka = new paczkaPocztowaType();
            
            przesylka.guid = Guid.NewGuid().ToString();
            przesylka.adres = new EN.en.adresType();
            przesylka.adres.nazwa = odbiorca.nazwa;

            przesylka.adres.ulica = odbiorca.ulica;
            przesylka.adres.numerDomu = odbiorca.nrdomu;
            przesylka.adres.numerLokalu = odbiorca.nrlokalu;

            przesylka.adres.miejscowosc = odbiorca.miasto;
            // Dashes are removed, e.g. "00-222" becomes "00222".
            przesylka.adres.kodPocztowy = odbiorca.kodpocztowy.Replace("-",String.Empty);
            przesylka.adres.telefon = odbiorca.telefon;
            if (kategoria)            
                przesylka.kategoria = EN.en.kategoriaType.PRIORYTETOWA;
            else
                przesylka.kategoria = EN.en.kategoriaType.EKONOMICZNA;

            if(potwierdzenieOdbioru)
                przesylka.iloscPotwierdzenOdbioru = 1; //ZPO
            
            if(gabaryt=="B")
                przesylka.gabaryt = EN.en.gabarytType.GABARYT_B;
            else
               przesylka.gabaryt = EN.en.gabarytType.GABARYT_A;

            if (zadeklarowanaWartosc)
            {
                // Converts złoty to grosze, dropping any fraction by the cast, e.g. 50.5f becomes
                // 5050.
                przesylka.wartosc = (int)(wartosc * 100); //grosze
                przesylka.wartoscSpecified = true;
            }

            przesylka.opis = numerDokumentu;
            
            listaPrzesylek.Add(przesylka);

            EN.en.addShipmentResponseItemType[] rozmowaZAPI = tEN.addShipment(listaPrzesylek.ToArray(), this.idBufor, this.idBuforSpec);

            String numerNadania = rozmowaZAPI[0].numerNadania;

            EN.en.addressLabelContent[] etykietka;
            

            String[] guidArray = new String[1];
            guidArray[0] = rozmowaZAPI[0].guid;

            if (numerNadania != null)
            {
                // The shipment number is replaced by the document number with slashes turned into
                // underscores, e.g. "FS/123/205" gives FS_123_205.pdf, because a slash would split
                // the file name.
                numerNadania = numerDokumentu.Replace('/', '_');
                etykietka = tEN.getAddresLabelByGuid(guidArray, this.idBufor, this.idBuforSpec, out errorList);
                // this.pathPDF is the stored form with doubled backslashes, not the form shown in
                // the window.
                System.IO.File.WriteAllBytes(this.pathPDF +@"\" + numerNadania + ".pdf" , etykietka[0].pdfContent);
            }
            else
                throw new Exception("Sprawdź:\n##" + String.Join("##", Array.ConvertAll(rozmowaZAPI[0].error, item => item.errorDesc)));
            

        }
    }

}
