/*
 * Wraps one claimed POS printer and turns each operation into a status string: "Ok" on success,
 * "ERREUR - " plus the exception text on failure, or "ERREUR - Non ouvert" when the item is not
 * open. The constructor claims and enables the device and sets IsOpen. Commands pass through Run,
 * which checks IsOpen and catches exceptions. DirectIo repeats that logic by hand, since a lambda
 * cannot capture its ref parameters. Close releases the device and clears IsOpen, so later
 * commands get the not-open answer.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Microsoft.PointOfService;

namespace MgScaleConnector
{
    internal class PrinterItem
    {
        public string Name { get; set; }
        public Boolean IsOpen { get; set; }
        public Boolean IsPresent { get; set; }

        private PosPrinter _printer;

        /// <summary>
        /// With no printer, _printer stays null and IsOpen false, so every command answers the
        /// not-open error. Claim(1000) waits up to 1000 ms for exclusive access, and an exception
        /// there reaches the caller uncaught.
        /// </summary>
        public PrinterItem(PosPrinter printer = null)
        {
            if (printer != null)
            {
                _printer = printer;

                _printer.Claim(1000);
                _printer.DeviceEnabled = true;
                IsOpen = true;
            }
        }
        #region Commandes

        /// <summary>
        /// Returns "Ok" once command finishes; any exception becomes text instead of propagating,
        /// so callers must inspect the string.
        /// </summary>
        private string Run(Action command)
        {
            if (!IsOpen) return "ERREUR - Non ouvert";
            try
            {
                command();
                return "Ok";
            }
            catch (Exception ex)
            {
                return "ERREUR - " + ex.ToString();
            }
        }

        public string WriteTicket(string text, int station)
        {
            // station is cast without a check; the tests send 2, which is PrinterStation.Receipt.
            return Run(() => _printer.PrintNormal((PrinterStation)station, text));
        }

        public string CutPaper(int percentage)
        {
            return Run(() => _printer.CutPaper(percentage));
        }

        public string FeedPaper()
        {
            // Prints one newline per line the device reports between print head and cutter, so a
            // device reporting 4 gets "\n\n\n\n".
            return Run(() => _printer.PrintNormal(PrinterStation.Receipt, new string('\n', _printer.RecLinesToPaperCut)));
        }

        public string GenerateTicket(string line1, string line2, string line3, string line4, string line5, string line6)
        {
            // Null and empty lines are dropped: ("A", "B", "", "D", null, null) prints
            // "A\nB\nD\n".
            var lines = new[] { line1, line2, line3, line4, line5, line6 }.Where(line => !string.IsNullOrEmpty(line));
            return Run(() => _printer.PrintNormal(PrinterStation.Receipt, string.Concat(lines.Select(line => line + "\n"))));
        }

        public string GenerateXML(string path, string text)
        {
            // Only IsOpen is checked and the printer is not used. Each '\n'-separated part becomes
            // a <line>, with a trailing '\r' removed so CRLF text gives the same lines.
            return Run(() => new XElement("ticket", text.Split('\n').Select(line => new XElement("line", line.TrimEnd('\r')))).Save(path));
        }

        public string DirectIo(int command, int data, ref string data1, ref string data2)
        {
            if (!IsOpen) return "ERREUR - Non ouvert";
            try
            {
                // data1 goes out as the object argument. The reply's Data replaces data1, and its
                // Object becomes data2, with a null Object giving an empty string.
                var result = _printer.DirectIO(command, data, data1);
                data1 = result.Data.ToString();
                data2 = Convert.ToString(result.Object);
                return "Ok";
            }
            catch (Exception ex)
            {
                return "ERREUR - " + ex.ToString();
            }
        }

        #endregion

        /// <summary>
        /// A second call, or a call with no printer, does nothing and still returns "Ok".
        /// </summary>
        public string Close()
        {
            if (_printer != null)
            {
                _printer.Close();
                _printer = null;
                IsOpen = false;
            }
            return "Ok";
        }
    }
}
