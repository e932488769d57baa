/*
 * Prints a text file line by line in Arial 10 to a named printer. The constructor stores the path
 * and printer in static fields and at once calls Printing, which opens the file and runs a
 * PrintDocument. pd_PrintPage draws as many lines as fit on each page and asks for another page
 * while lines remain.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Drawing.Printing;

namespace EN
{
    public class PrintingExample
    {
        private Font printFont;
        private StreamReader streamToPrint;
        /// <summary>
        /// Static, so every instance shares them and each new instance overwrites the previous
        /// values.
        /// </summary>
        private static String filePath;
        private static String printerName;

        public PrintingExample(String filePath, String printerName)
        {
            PrintingExample.filePath = filePath;
            PrintingExample.printerName = printerName;
            Printing();
        }

        private void pd_PrintPage(object sender, PrintPageEventArgs ev)
        {
            float linesPerPage = 0;
            float yPos = 0;
            int count = 0;
            float leftMargin = ev.MarginBounds.Left;
            float topMargin = ev.MarginBounds.Top;
            string line = null;

            // Calculate the number of lines per page.
            linesPerPage = ev.MarginBounds.Height / printFont.GetHeight(ev.Graphics);

            while (count < linesPerPage &&
               ((line = streamToPrint.ReadLine()) != null))
            {
                yPos = topMargin + (count * printFont.GetHeight(ev.Graphics));
                ev.Graphics.DrawString(line, printFont, Brushes.Black,
                   leftMargin, yPos, new StringFormat());
                count++;
            }

            // A non-null line means the loop stopped because the page filled up, not because the
            // file ended.
            if (line != null)
                ev.HasMorePages = true;
            else
                ev.HasMorePages = false;
        }

        public void Printing()
        {
            try
            {
                streamToPrint = new StreamReader(filePath);
                try
                {
                    printFont = new Font("Arial", 10);
                    PrintDocument pd = new PrintDocument();
                    pd.PrinterSettings.PrinterName = printerName; //ustawienie drukarki
                    pd.PrintPage += new PrintPageEventHandler(pd_PrintPage);
                    pd.Print();
                }
                finally
                {
                    // Print raises the PrintPage events before it returns, so the reader can be
                    // closed here.
                    streamToPrint.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a missing file, is shown in a message box and not
                // rethrown.
                MessageBox.Show(ex.Message);
            }

        }
    }
}
