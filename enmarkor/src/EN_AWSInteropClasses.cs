/*
 * Sends shipments through the ElektronicznyNadawca web service client and prints their address
 * labels, for COM clients. The enclass constructor loads settings from an XML file under the
 * user's local application data and attaches Basic credentials to the client. Each send method
 * then looks for an envelope buffer matching a date and operator, or creates one, and builds one
 * shipment of its kind from an Odbiorca. It adds that shipment, fetches the label PDF by the
 * shipment guid, writes it under pathPDF and hands it to Print. The buffer id and its flag are
 * instance fields rewritten by every call. wyslijPaczkePobranie reports failures as returned text;
 * the other three throw.
 */
using System;
using System.IO;
using System.Net;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Net.Security;
using System.Diagnostics;
using Microsoft.Win32;
using System.Collections.Generic;
using EN.en;

namespace enmarkor
{
    /// <summary>
    /// Settings read by XmlSerializer from en.xml in the enclass constructor; public fields map to
    /// elements of the same name, and each value is copied into enclass once, so edits to the file
    /// reach only enclass objects created afterwards.
    /// </summary>
    public class Ustawienia
    {
        /// <summary>
        /// Paired with password as Basic credentials for the URI held in path.
        /// </summary>
        public string login;
        public string password;
        /// <summary>
        /// Passed to new Uri in the constructor, so it must be an absolute URI; the credential
        /// cache offers the credentials only for requests under this URI prefix.
        /// </summary>
        public string path;
        /// <summary>
        /// Sent as urzadNadania on every buffer the send methods create.
        /// </summary>
        public int urzadNadania;
        /// <summary>
        /// Folder for label PDFs; file names are appended after a backslash, so the value is used
        /// without a trailing separator.
        /// </summary>
        public string pathPDF;
        /// <summary>
        /// Bank account placed in nrb of cash-on-delivery shipments.
        /// </summary>
        public string rachunek;
        /// <summary>
        /// Used whenever a send method receives an empty operator argument.
        /// </summary>
        public string defaultoperator;
        /// <summary>
        /// Printer name handed to Print.
        /// </summary>
        public string drukarka;

    }

    /// <summary>
    /// Recipient filled in by a COM client and copied field by field into the shipment's adresType;
    /// kodpocztowy must not be null because every send method calls Replace on it.
    /// </summary>
    [ProgId("enmarkor.Odbiorca")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("C4696B49-E436-49C4-8643-224407EE7353")]
    [ComVisible(true)]
    public class Odbiorca
    {
        public string akronim;
        public string nazwa;
        public string ulica;
        public string nrdomu;
        public string nrlokalu;
        public string miasto;
        public string kodpocztowy;
        public string telefon;
        /// <summary>
        /// Read only by wyslijGlobalexpress and wyslijPocztex48.
        /// </summary>
        public string kraj;
    }

    /// <summary>
    /// COM-creatable class holding the settings and service client; create it once, then call the
    /// send methods, which share and overwrite the buffer fields below.
    /// </summary>
    [ProgId("enmarkor.enclass")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("B59CDE0E-7565-4C2C-A175-F66D1FD7DA3D")]
    [ComVisible(true)]
    public class enclass
    {
        /// <summary>
        /// Buffer id passed to addShipment and to the label request; starts at -1 and is replaced
        /// by each send method's search or create step.
        /// </summary>
        int idBufor;
        /// <summary>
        /// Tells the client whether idBufor carries a value; each send method resets it to false
        /// before searching, so an id left from an earlier call is reused only if it matches again.
        /// </summary>
        bool idBuforSpec;
        /// <summary>
        /// Service client shared by all calls; its Credentials are set once here.
        /// </summary>
        ElektronicznyNadawca tEN;

        private string userName;
        private string password;
        private string urlApi;
        private string pathPDF;
        private string rachunek;
        private string defaultoperator;
        private string drukarka;
        private int urzadNadania;

        public enclass()
        {
            // Settings live in MarkorNET\en under the per-user local application data folder.
            string dirpath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "\\MarkorNET\\en";
            
            // A missing or malformed file makes the exception escape the constructor, so no object
            // is created.
            Ustawienia _ustawienia = ReadFromXmlFile<Ustawienia>(dirpath+"\\en.xml");
            userName = _ustawienia.login;
            password = _ustawienia.password;
            urlApi = _ustawienia.path;
            pathPDF = _ustawienia.pathPDF;
            rachunek = _ustawienia.rachunek;
            defaultoperator = _ustawienia.defaultoperator;
            drukarka = _ustawienia.drukarka;
            urzadNadania = _ustawienia.urzadNadania;

            tEN = new ElektronicznyNadawca();

            System.Net.NetworkCredential credential = new NetworkCredential();

            credential.UserName = userName;
            credential.Password = password;

            // The cache ties the credentials to the API URI and the Basic scheme.
            System.Net.CredentialCache myCache = new System.Net.CredentialCache();

            myCache.Add(new Uri(urlApi), "Basic", credential);

            tEN.Credentials = myCache;

            // No buffer is chosen yet; each send call picks its own.
            idBufor = -1;
            idBuforSpec = false;
        }

        /// <summary>
        /// Funkcja generujaca przesyłke pocztową
        /// </summary>
        /// <param name="odbiorca">Obiekt klasy Odbiorca</param>
        /// <param name="numerDokumentu">Numer dokumentu w Comarch np. HH/FS/14/20000/21</param>
        /// <param name="datanadania">Data nadania np. 29-05-2018 hh:powinna być wysłana tego samego dnia (datę wyciąga się z plikuw Comarch)</param>
        /// <param name="defaultoperator">defaultowy operator np. EN-Komarno</param>
        /// <param name="kategoria">Priorytet</param>
        /// <param name="potwierdzenieOdbioru">czy potwierdzenie odbioru</param>
        /// <param name="gabaryt">gabaryt A/B</param>
        /// <param name="zadeklarowanaWartosc">czy deklarowana wartość</param>
        /// <param name="wartosc">kwota deklarowana</param>
        [ComVisible(true)]
        public void wyslijPaczke(Odbiorca odbiorca, string numerDokumentu, string datanadania="", string defaultoperator = "", bool kategoria = false, bool potwierdzenieOdbioru = false, string gabaryt = "A",
            bool zadeklarowanaWartosc = false, float wartosc = 0)
        {
            errorType[] errinfo;

            // Parsing uses the current culture, so the accepted text depends on regional settings;
            // null or empty means today at midnight.
            DateTime dataKonwertowanaNaDateTime = string.IsNullOrEmpty(datanadania) ? DateTime.Today : Convert.ToDateTime(datanadania);

            // Only an empty string falls back to the configured operator; an omitted argument is
            // empty by default and falls back too.
            if (defaultoperator == "") { defaultoperator = this.defaultoperator; }

            //pobierz obecny bufor i sprawdź czy nie istnieje taki co by był stworzony danego dnia o podanym operatorze if !exist then create
            idBuforSpec = false;
            // A null list skips the search and leads straight to creating a buffer.
            buforType[] bufor = tEN.getEnvelopeBuforList(out errinfo);
            if (bufor != null)
            {
                // The loop does not stop on a hit, so when several buffers match, the last one in
                // the returned order wins.
                foreach (buforType buf in bufor)
                {
                    // Matches descriptions built by the create step below, e.g. operator OP1
                    // matches any opis ending in \OP1.
                    if (buf.opis.EndsWith("\\" + defaultoperator))
                    {
                        // Only the calendar day is compared, so the hour added at creation is
                        // ignored unless it crosses midnight: a datanadania of 23:30 is stored as
                        // 00:30 of the next day.
                        if (buf.dataNadania.Date == dataKonwertowanaNaDateTime.Date)
                        {

                            // Overwrites any id left from an earlier call.
                            idBufor = buf.idBufor;
                            idBuforSpec = true;
                        }
                    }
                }
            }

            //jezeli nie ma buforow z dana data i defaultoperatorem to utworz nowy
            if (!idBuforSpec)
            {
                buforType[] bufory = new buforType[1];
                bufory[0] = new buforType();
                // Short date in the current culture, a backslash, then the operator: the form the
                // EndsWith test above looks for.
                bufory[0].opis = dataKonwertowanaNaDateTime.ToShortDateString() + "\\" + defaultoperator;
                bufory[0].urzadNadania = urzadNadania;
                bufory[0].urzadNadaniaSpecified = true;
                // A date given without a time is stored as 01:00 of that day.
                bufory[0].dataNadania = dataKonwertowanaNaDateTime.AddHours(1);
                bufory[0].dataNadaniaSpecified = true;
                // The reply array replaces the request array, and its first element supplies the
                // new id.
                bufory = tEN.createEnvelopeBufor(bufory, out errinfo);
                idBufor = bufory[0].idBufor;
                idBuforSpec = true;
            }

            List<przesylkaType> przesylki = new List<przesylkaType>();//dodawanie paczek

            // One ordinary parcel; its fresh guid is what the label is fetched by after the add.
            paczkaPocztowaType o = new paczkaPocztowaType();
            o.guid = System.Guid.NewGuid().ToString();
            o.adres = new adresType();
            o.adres.nazwa = odbiorca.nazwa;
            o.adres.ulica = odbiorca.ulica;
            o.adres.numerDomu = odbiorca.nrdomu;
            o.adres.numerLokalu = odbiorca.nrlokalu;
            o.adres.miejscowosc = odbiorca.miasto;
            // Dashes are removed, e.g. 12-345 becomes 12345.
            o.adres.kodPocztowy = odbiorca.kodpocztowy.Replace("-", string.Empty);
            o.adres.telefon = odbiorca.telefon;
            // true selects priority, false economy.
            if (kategoria) { o.kategoria = kategoriaType.PRIORYTETOWA; }
            else { o.kategoria = kategoriaType.EKONOMICZNA; }
            if (potwierdzenieOdbioru) { o.iloscPotwierdzenOdbioru = 1; }
            // Any value other than exactly B, including lower-case b, gives size A.
            if (gabaryt == "B") { o.gabaryt = gabarytType.GABARYT_B; }
            else { o.gabaryt = gabarytType.GABARYT_A; }
            // The amount becomes whole hundredths, rounded, e.g. 19.99 gives 1999;
            // wartoscSpecified makes XmlSerializer send the value.
            if (zadeklarowanaWartosc) { o.wartosc = (int)Math.Round(wartosc * 100); o.wartoscSpecified = true; }
            o.opis = numerDokumentu;

            przesylki.Add(o);

            // Only one shipment is sent, so only the first response item is read.
            addShipmentResponseItemType[] dodanePrzesylki = tEN.addShipment(przesylki.ToArray(), idBufor, idBuforSpec);

            string numerNadania = dodanePrzesylki[0].numerNadania;

            addressLabelContent[] addresLabelContent;

            string[] guidArray = new string[1]; guidArray[0] = dodanePrzesylki[0].guid;
            // A non-null numerNadania marks success; the variable is then reused for the file
            // name, so the number itself is not kept.
            if (numerNadania!=null)
            {
                // Slashes would split the path, so they become underscores, e.g. A/B/1 gives
                // A_B_1.pdf; an existing file of that name is overwritten.
                numerNadania = numerDokumentu.Replace('/', '_');
                // The label is requested by the guid echoed in the response, within the same
                // buffer.
                addresLabelContent = tEN.getAddresLabelByGuid(guidArray, idBufor, idBuforSpec, out errinfo);

                System.IO.File.WriteAllBytes(pathPDF + "\\" + numerNadania + ".pdf", addresLabelContent[0].pdfContent);
                // Printing runs in a separate process started by Print; this method does not wait
                // for it.
                Print(pathPDF + "\\" + numerNadania + ".pdf", drukarka);
            }
            else
            {
                // Every errorDesc of the first item is joined with ## into the message, e.g.
                // Sprawdź: then a newline, then ##first##second.
                throw new Exception("Sprawdź:\n##" + string.Join("##", Array.ConvertAll(dodanePrzesylki[0].error, item => item.errorDesc)));
            }

        }

        /// <summary>
        /// Funkcja generujaca przesyłke pobraniową
        /// </summary>
        /// <param name="odbiorca">Obiekt klasy Odbiorca</param>
        /// <param name="numerDokumentu">Numer dokumentu w Comarch np. HH/FS/14/20000/21</param>
        /// <param name="datanadania">Data nadania np. 29-05-2018 hh:powinna być wysłana tego samego dnia (datę wyciąga się z plikuw Comarch)</param>
        /// <param name="defaultoperator">defaultowy operator np. EN-Komarno</param>
        /// <param name="kategoria">Priorytet</param>
        /// <param name="potwierdzenieOdbioru">czy potwierdzenie odbioru</param>
        /// <param name="gabaryt">gabaryt A/B</param>
        /// <param name="zadeklarowanaWartosc">czy deklarowana wartość</param>
        /// <param name="wartosc">kwota deklarowana</param>
        /// <returns>Tekst z Infomracją co wyszło na errinfo</returns>
        [ComVisible(true)]
        public string wyslijPaczkePobranie(Odbiorca odbiorca, string numerDokumentu, string datanadania = "", string defaultoperator = "", bool kategoria = false, bool potwierdzenieOdbioru = false, string gabaryt = "A",
            bool zadeklarowanaWartosc = false, float wartosc = 0)
        {
            errorType[] errinfo;

            // Same date and operator rules as wyslijPaczke.
            DateTime dataKonwertowanaNaDateTime = string.IsNullOrEmpty(datanadania) ? DateTime.Today : Convert.ToDateTime(datanadania);

            if (defaultoperator == "") { defaultoperator = this.defaultoperator; }

            //pobierz obecny bufor i sprawdź czy nie istnieje taki co by był stworzony danego dnia o podanym operatorze if !exist then create
            idBuforSpec = false;
            // The search and create steps sit outside the try below, so their failures propagate
            // as exceptions rather than being returned as text.
            buforType[] bufor = tEN.getEnvelopeBuforList(out errinfo);

            if (bufor != null)
            {
                foreach (buforType buf in bufor)
                {
                    if (buf.opis.EndsWith("\\"+defaultoperator))
                    {
                        if (buf.dataNadania.Date == dataKonwertowanaNaDateTime.Date)
                        {

                            // The last matching buffer in the list is the one kept.
                            idBufor = buf.idBufor;
                            idBuforSpec = true;
                        }
                    }
                }
            }
            //jezeli nie ma buforow z dana data i defaultoperatorem to utworz nowy
            if (!idBuforSpec)
            {
                buforType[] bufory = new buforType[1];
                bufory[0] = new buforType();
                bufory[0].opis = dataKonwertowanaNaDateTime.ToShortDateString() + "\\" + defaultoperator;
                bufory[0].urzadNadania = urzadNadania;
                bufory[0].urzadNadaniaSpecified = true;
                bufory[0].dataNadania = dataKonwertowanaNaDateTime.AddHours(1);
                bufory[0].dataNadaniaSpecified = true;
                // The first element of the reply supplies the id used for the add below.
                bufory = tEN.createEnvelopeBufor(bufory, out errinfo);
                idBufor = bufory[0].idBufor;
                idBuforSpec = true;
            }

            // From building the shipment to printing, any exception is caught and its message
            // becomes the return value.
            try//dodawanie paczki
            {
                List<przesylkaType> przesylki = new List<przesylkaType>();


                // Cash-on-delivery parcel; service errors come back as the returned string.
                przesylkaPobraniowaType o = new przesylkaPobraniowaType();
                o.guid = System.Guid.NewGuid().ToString();
                o.adres = new adresType();
                o.adres.nazwa = odbiorca.nazwa;
                o.adres.ulica = odbiorca.ulica;
                o.adres.numerDomu = odbiorca.nrdomu;
                o.adres.numerLokalu = odbiorca.nrlokalu;
                o.adres.miejscowosc = odbiorca.miasto;
                o.adres.kodPocztowy = odbiorca.kodpocztowy.Replace("-", string.Empty);
                o.adres.telefon = odbiorca.telefon;
                if (kategoria) { o.kategoria = kategoriaType.PRIORYTETOWA; }
                else { o.kategoria = kategoriaType.EKONOMICZNA; }
                if (potwierdzenieOdbioru) { o.iloscPotwierdzenOdbioru = 1; }
                if (gabaryt == "B") { o.gabaryt = gabarytType.GABARYT_B; }
                else { o.gabaryt = gabarytType.GABARYT_A; }
                if (zadeklarowanaWartosc) { o.wartosc = (int)Math.Round(wartosc * 100); }
                o.pobranie = new pobranieType();
                // The amount to collect always comes from wartosc, whatever zadeklarowanaWartosc
                // is, so wartosc 0 gives a collection of 0.
                o.pobranie.kwotaPobrania = (int)Math.Round(wartosc * 100); o.pobranie.kwotaPobraniaSpecified = true;
                o.pobranie.sposobPobrania = sposobPobraniaType.RACHUNEK_BANKOWY; o.pobranie.sposobPobraniaSpecified = true;
                // The account comes only from the settings file; callers cannot override it.
                o.pobranie.nrb = rachunek;
                o.opis = numerDokumentu;

                przesylki.Add(o);

                addShipmentResponseItemType[] dodanePrzesylki = tEN.addShipment(przesylki.ToArray(), idBufor, idBuforSpec);

                // Errors are checked before the number and returned as Sprawdź: plus a newline,
                // then ##desc for each entry.
                if (dodanePrzesylki[0].error != null && dodanePrzesylki[0].error.Length != 0)
                {
                    string error = "Sprawdź:\n";
                    foreach (errorType item in dodanePrzesylki[0].error)
                    {
                        error += "##" + item.errorDesc;
                    }
                    return error;
                }
                
                string numerNadania = dodanePrzesylki[0].numerNadania;

                addressLabelContent[] addresLabelContent;

                string[] guidArray = new string[1]; guidArray[0] = dodanePrzesylki[0].guid;
                // If the service returns neither errors nor a number, no label is made and the
                // method still reports success.
                if (numerNadania != null)
                {
                    numerNadania = numerDokumentu.Replace('/', '_');
                    addresLabelContent = tEN.getAddresLabelByGuid(guidArray, idBufor, idBuforSpec, out errinfo);

                    System.IO.File.WriteAllBytes(pathPDF + "\\" + numerNadania + ".pdf", addresLabelContent[0].pdfContent);
                    Print(pathPDF + "\\" + numerNadania + ".pdf", drukarka);
                }
            }
            catch (Exception ex)
            {
                // Covers label, file write and print-start failures as well as service-call
                // failures inside the try.
                return ex.Message;
            }
            // Reached after a successful add, or when no number and no errors came back.
            return "Dodano paczkę";

        }

        /// <summary>
        /// Sends one globalExpresType shipment through the same buffer, label and exception flow as
        /// wyslijPaczke, with no size, value or confirmation options.
        /// </summary>
        [ComVisible(true)]
        public void wyslijGlobalexpress(Odbiorca odbiorca, string numerDokumentu, string datanadania = "", string defaultoperator = "")
        {
            errorType[] errinfo;

            DateTime dataKonwertowanaNaDateTime = string.IsNullOrEmpty(datanadania) ? DateTime.Today : Convert.ToDateTime(datanadania);

            if (defaultoperator == "") { defaultoperator = this.defaultoperator; }

            //pobierz obecny bufor i sprawdź czy nie istnieje taki co by był stworzony danego dnia o podanym operatorze if !exist then create
            idBuforSpec = false;
            // A null list skips the search and forces a new buffer.
            buforType[] bufor = tEN.getEnvelopeBuforList(out errinfo);
            if (bufor != null)
            {
                foreach (buforType buf in bufor)
                {
                    if (buf.opis.EndsWith("\\"+defaultoperator))
                    {
                        if (buf.dataNadania.Date == dataKonwertowanaNaDateTime.Date)
                        {

                            idBufor = buf.idBufor;
                            idBuforSpec = true;
                        }
                    }
                }
            }
            //jezeli nie ma buforow z dana data i defaultoperatorem to utworz nowy
            if (!idBuforSpec)
            {
                buforType[] bufory = new buforType[1];
                bufory[0] = new buforType();
                bufory[0].opis = dataKonwertowanaNaDateTime.ToShortDateString() + "\\" + defaultoperator;
                bufory[0].urzadNadania = urzadNadania;
                bufory[0].urzadNadaniaSpecified = true;
                bufory[0].dataNadania = dataKonwertowanaNaDateTime.AddHours(1);
                bufory[0].dataNadaniaSpecified = true;
                bufory = tEN.createEnvelopeBufor(bufory, out errinfo);
                idBufor = bufory[0].idBufor;
                idBuforSpec = true;
            }

            List<przesylkaType> przesylki = new List<przesylkaType>();//dodawanie paczek

            globalExpresType o = new globalExpresType();
            o.guid = System.Guid.NewGuid().ToString();
            o.adres = new adresType();
            o.adres.nazwa = odbiorca.nazwa;
            o.adres.ulica = odbiorca.ulica;
            o.adres.numerDomu = odbiorca.nrdomu;
            o.adres.numerLokalu = odbiorca.nrlokalu;
            o.adres.miejscowosc = odbiorca.miasto;
            o.adres.kodPocztowy = odbiorca.kodpocztowy.Replace("-", string.Empty);
            o.adres.telefon = odbiorca.telefon;
            // Country is passed as given, with no conversion.
            o.adres.kraj = odbiorca.kraj;
            // Category is fixed at priority; no parameter controls it.
            o.kategoria = kategoriaType.PRIORYTETOWA;
            
            // The contents description is the same fixed text for every shipment.
            o.zawartosc = "Pozostałe";

            o.opis = numerDokumentu;

            przesylki.Add(o);

            addShipmentResponseItemType[] dodanePrzesylki = tEN.addShipment(przesylki.ToArray(),idBufor, idBuforSpec);

            string numerNadania = dodanePrzesylki[0].numerNadania;

            addressLabelContent[] addresLabelContent;

            string[] guidArray = new string[1]; guidArray[0] = dodanePrzesylki[0].guid;
            if (numerNadania != null)
            {
                numerNadania = numerDokumentu.Replace('/', '_');
                addresLabelContent = tEN.getAddresLabelByGuid(guidArray, idBufor, idBuforSpec, out errinfo);

                System.IO.File.WriteAllBytes(pathPDF + "\\" + numerNadania + ".pdf", addresLabelContent[0].pdfContent);
                Print(pathPDF + "\\" + numerNadania + ".pdf", drukarka);
            }
            else
            {
                // Reached when no number came back; the error descriptions become the exception
                // text.
                throw new Exception("Sprawdź:\n##" + string.Join("##", Array.ConvertAll(dodanePrzesylki[0].error, item => item.errorDesc)));
            }
        }

        /// <summary>
        /// Sends one przesylkaBiznesowaType shipment, optionally careful handling and cash on
        /// delivery, through the same buffer, label and exception flow as wyslijPaczke.
        /// </summary>
        [ComVisible(true)]
        public void wyslijPocztex48(Odbiorca odbiorca, string numerDokumentu, string datanadania = "", string defaultoperator = "", bool pobranie=false, bool ostroznie = false, string gabaryt = "M",
            bool zadeklarowanaWartosc = false, float wartosc = 0, int masa = 0)
        {
            errorType[] errinfo;

            DateTime dataKonwertowanaNaDateTime = string.IsNullOrEmpty(datanadania) ? DateTime.Today : Convert.ToDateTime(datanadania);

            if (defaultoperator == "") { defaultoperator = this.defaultoperator; }

            //pobierz obecny bufor i sprawdź czy nie istnieje taki co by był stworzony danego dnia o podanym operatorze if !exist then create
            idBuforSpec = false;
            buforType[] bufor = tEN.getEnvelopeBuforList(out errinfo);

            if (bufor != null)
            {
                foreach (buforType buf in bufor)
                {
                    if (buf.opis.EndsWith("\\" + defaultoperator))
                    {
                        if (buf.dataNadania.Date == dataKonwertowanaNaDateTime.Date)
                        {

                            idBufor = buf.idBufor;
                            idBuforSpec = true;
                        }
                    }
                }
            }
            //jezeli nie ma buforow z dana data i defaultoperatorem to utworz nowy
            if (!idBuforSpec)
            {
                buforType[] bufory = new buforType[1];
                bufory[0] = new buforType();
                bufory[0].opis = dataKonwertowanaNaDateTime.ToShortDateString() + "\\" + defaultoperator;
                bufory[0].urzadNadania = urzadNadania;
                bufory[0].urzadNadaniaSpecified = true;
                bufory[0].dataNadania = dataKonwertowanaNaDateTime.AddHours(1);
                bufory[0].dataNadaniaSpecified = true;
                bufory = tEN.createEnvelopeBufor(bufory, out errinfo);
                idBufor = bufory[0].idBufor;
                idBuforSpec = true;
            }


            List<przesylkaType> przesylki = new List<przesylkaType>();//dodawanie paczek

            przesylkaBiznesowaType o = new przesylkaBiznesowaType();
            o.guid = System.Guid.NewGuid().ToString();
            o.adres = new adresType();
            o.adres.nazwa = odbiorca.nazwa;
            o.adres.ulica = odbiorca.ulica;
            o.adres.numerDomu = odbiorca.nrdomu;
            o.adres.numerLokalu = odbiorca.nrlokalu;
            o.adres.miejscowosc = odbiorca.miasto;
            o.adres.kodPocztowy = odbiorca.kodpocztowy.Replace("-", string.Empty);
            o.adres.telefon = odbiorca.telefon;
            o.adres.kraj = odbiorca.kraj;
            
            //gabaryty wagowe
            o.gabarytSpecified = true;
            // gabaryt is marked specified before this switch, so an unknown or lower-case code
            // leaves the enum at its default value and that value is still sent.
            switch (gabaryt)
            {
                case "XS":
                    o.gabaryt = gabarytBiznesowaType.XS;
                    break;
                case "S":
                    o.gabaryt = gabarytBiznesowaType.S;
                    break;
                case "M":
                    o.gabaryt = gabarytBiznesowaType.M;
                    break;
                case "L":
                    o.gabaryt = gabarytBiznesowaType.L;
                    break;
                case "XL":
                    o.gabaryt = gabarytBiznesowaType.XL;
                    break;
                case "XXL":
                    o.gabaryt = gabarytBiznesowaType.XXL;
                    break;
                default:
                    break;
            }
            // Careful handling is sent only when true; false leaves the field unspecified.
            if (ostroznie) { o.ostroznie = true;
            o.ostroznieSpecified=true;}
            // Mass is sent only together with a declared value, as masa times 1000, e.g. 2 gives
            // 2000.
            if (zadeklarowanaWartosc) { o.wartosc = (int)Math.Round(wartosc * 100); o.wartoscSpecified = true; o.masa = masa * 1000;o.masaSpecified = true; }
            o.opis = numerDokumentu;

            // The collection amount reuses wartosc, so it equals the declared value whenever both
            // are set.
            if (pobranie)
            {
                o.pobranie = new pobranieType();
                o.pobranie.kwotaPobrania = (int)Math.Round(wartosc * 100);o.pobranie.kwotaPobraniaSpecified = true; 
                o.pobranie.sposobPobrania = sposobPobraniaType.RACHUNEK_BANKOWY; o.pobranie.sposobPobraniaSpecified = true;
                o.pobranie.nrb = rachunek;
            }

            przesylki.Add(o);

            addShipmentResponseItemType[] dodanePrzesylki = tEN.addShipment(przesylki.ToArray(), idBufor, idBuforSpec);

            // Non-null means the service accepted the shipment.
            string numerNadania = dodanePrzesylki[0].numerNadania;

            addressLabelContent[] addresLabelContent;

            string[] guidArray = new string[1]; guidArray[0] = dodanePrzesylki[0].guid;
            if (numerNadania != null)
            {
                numerNadania = numerDokumentu.Replace('/', '_');
                addresLabelContent = tEN.getAddresLabelByGuid(guidArray, idBufor, idBuforSpec, out errinfo);
                
                System.IO.File.WriteAllBytes(pathPDF + "\\" + numerNadania + ".pdf", addresLabelContent[0].pdfContent);
                Print(pathPDF + "\\" + numerNadania + ".pdf", drukarka);
            }
            else
            {
                // Without a number, the first item's error descriptions become the exception text.
                throw new Exception("Sprawdź:\n##" + string.Join("##", Array.ConvertAll(dodanePrzesylki[0].error, item => item.errorDesc)));
            }

        }

        /// <summary>
        /// Funkcja do odczytu danych z pliku XML
        /// </summary>
        /// <typeparam name="T">Wczytanie do obiektu klasy</typeparam>
        /// <param name="filePath">Ścieżka pliku do odczytu</param>
        /// <returns></returns>
        private static T ReadFromXmlFile<T>(string filePath) where T : new()
        {
            // The reader is closed in finally, so a deserialization error still releases the file
            // before the exception reaches the caller.
            TextReader reader = null;
            try
            {
                // XmlSerializer needs a public parameterless constructor, which the new()
                // constraint guarantees; elements absent from the file leave fields at their
                // defaults, e.g. a missing urzadNadania gives 0.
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
        /// Funkcja wydrukująca plik na drukarce
        /// </summary>
        /// <param name="file">Ścieżka do pliku</param>
        /// <param name="printer">Nazwa drukarki</param>
        /// <returns></returns>
        public static bool Print(string file, string printer)
        {
            // Finds the program registered under App Paths for AcroRd32.exe in HKLM and starts it
            // with /h /t, then the quoted file and printer name.
            try
            {
                // If the key is absent, OpenSubKey returns null; that exception, like any failure
                // to start the process, is caught and turned into false.
                System.Diagnostics.Process.Start(Registry.LocalMachine.OpenSubKey(
                  @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\AcroRd32.exe")
                                                .GetValue("").ToString(), string.Format("/h /t \"{0}\" \"{1}\"", file, printer));

                // true means the process started, not that the page was printed.
                return true;
            }
            catch
            {
            }
            return false;
        }

    }
}
