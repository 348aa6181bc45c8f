// STAND-IN for the docket printer, a device that is not to be had here: what is sent to a printer lands in <printer name>.txt in Folder.
using System.Collections.Generic;
using System.IO;

namespace Printing
{
    public class Printer
    {
        public static string Folder = ".";

        public static void SendRaw(string pPrinterName, byte[] pData)
        {
            using (FileStream _File = new FileStream(Path.Combine(Folder, pPrinterName + ".txt"), FileMode.Append))
            {
                _File.Write(pData, 0, pData.Length);
            }
        }

        public static void PrintDocument(string pPrinterName, IEnumerable<string> pLines)
        {
            File.AppendAllLines(Path.Combine(Folder, pPrinterName + ".txt"), pLines);
        }
    }
}
