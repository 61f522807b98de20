// Stand-in for Microsoft POS for .NET's PosPrinter: its file is the paper, to which it prints.
using System;
using System.IO;

namespace Microsoft.PointOfService
{
    public enum PrinterStation
    {
        None = 0,
        Journal = 1,
        Receipt = 2,
        Slip = 4
    }

    public class PosPrinter : PosCommon
    {
        internal PosPrinter(string filePath) : base(filePath)
        {
        }

        public int RecLinesToPaperCut
        {
            get { return 4; }
        }

        public void PrintNormal(PrinterStation station, string data)
        {
            File.AppendAllText(FilePath, data);
        }

        public void CutPaper(int percentage)
        {
            File.AppendAllText(FilePath, "---- cut " + percentage + "% ----" + Environment.NewLine);
        }
    }
}
