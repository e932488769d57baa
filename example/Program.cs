/*
 * Reads a method name and name=value pairs from the command line, fills a new Odbiorca's public
 * fields by reflection, then calls the named enclass method with matching arguments and prints its
 * result.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using enmarkor;

namespace example
{
    /// <summary>
    /// Część ERP: buduje Odbiorcę z argumentów nazwa=wartość i woła wybraną metodę enclass, np.
    /// example.exe wyslijPaczke numerDokumentu=FS/1/2026 datanadania=2026-12-11 nazwa="Jan Kowalski" miasto=Komarno kodpocztowy=11-222
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("użycie: example.exe wyslijPaczke|wyslijPaczkePobranie|wyslijGlobalexpress|wyslijPocztex48 nazwa=wartość ...");
                return 1;
            }
            // The split limit of 2 keeps any later '=' in the value, so a=b=c gives key a and
            // value b=c. A key with no '=' maps to an empty string, and a repeated key makes
            // ToDictionary throw.
            var wartosci = args.Skip(1).Select(a => a.Split(new[] { '=' }, 2)).ToDictionary(a => a[0], a => a.Length > 1 ? a[1] : "");

            Odbiorca odbiorca = new Odbiorca();
            foreach (FieldInfo pole in typeof(Odbiorca).GetFields())
                if (wartosci.ContainsKey(pole.Name)) pole.SetValue(odbiorca, wartosci[pole.Name]);

            MethodInfo metoda = typeof(enclass).GetMethod(args[0]);
            // An Odbiorca parameter gets the filled object. Other parameters are converted by name
            // using the invariant culture, or else take their declared default.
            object[] parametry = metoda.GetParameters().Select(p =>
                p.ParameterType == typeof(Odbiorca) ? odbiorca
                : wartosci.ContainsKey(p.Name) ? Convert.ChangeType(wartosci[p.Name], p.ParameterType, CultureInfo.InvariantCulture)
                : p.DefaultValue).ToArray();

            object wynik = metoda.Invoke(new enclass(), parametry);
            Console.WriteLine(wynik ?? "wykonano " + args[0]);
            return 0;
        }
    }
}
