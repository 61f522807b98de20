/*
 * Wraps one claimed POS scale and answers every operation with a status string: "Ok", "Ok#"
 * followed by '#'-separated values, or "ERREUR - " and error text. The constructor claims and
 * enables the scale and records each DirectIOEvent in IoEvent. Commands then pass through Run,
 * which checks IsOpen and turns exceptions into text. Display and article commands go through
 * Send, which joins their arguments with ';' into one DirectIO call under a fixed command number.
 * SendWeightedItem chains SendArticle, SendPrice and a weight read, stopping at the first answer
 * that is not "Ok".
 */
using System;
using System.Globalization;
using Microsoft.PointOfService;

namespace MgScaleConnector
{
    internal class ScaleItem
    {
        /// <summary>
        /// These are the command numbers that Send passes as DirectIO's first argument, one per
        /// display or article method below.
        /// </summary>
        private const int DirectIoSendArticle = 1;
        private const int DirectIoSendNonWeightedItem = 2;
        private const int DirectIoShowMessageBlueDisplay = 3;
        private const int DirectIoClearBlueDisplay = 4;
        private const int DirectIoShowDisplayPC = 5;
        private const int DirectIoShowMessagePCDisplay = 6;
        private const int DirectIoHidePCDisplay = 7;
        private const int DirectIoClearPcDisplay = 8;
        private const int DirectIoShowWeightDisplay = 9;

        public string Name { get; set; }
        public Boolean IsOpen { get; set; }
        public Boolean IsPresent { get; set; }
        /// <summary>
        /// Holds the latest event as "Ok#number#data#object" and is empty until one arrives. Each
        /// event overwrites it, and reading it does not clear it.
        /// </summary>
        public string IoEvent { get; private set; } = string.Empty;

        private Scale _scale;

        public ScaleItem(Scale scale = null)
        {
            if (scale != null)
            {
                _scale = scale;

                _scale.Claim(1000);
                _scale.DeviceEnabled = true;
                // For example, event 6 with data 0 and object "HELLO;5" stores "Ok#6#0#HELLO;5".
                _scale.DirectIOEvent += (sender, e) => IoEvent = "Ok#" + e.EventNumber + "#" + e.Data + "#" + e.Object;
                IsOpen = true;
            }
        }
        #region Commandes

        /// <summary>
        /// The command builds the whole answer, so reads can append their values to "Ok#";
        /// exceptions and the not-open case still become error strings.
        /// </summary>
        private string Run(Func<string> command)
        {
            if (!IsOpen) return "ERREUR - Non ouvert";
            try
            {
                return command();
            }
            catch (Exception ex)
            {
                return "ERREUR - " + ex.ToString();
            }
        }

        private string Send(int command, params object[] arguments)
        {
            return Run(() =>
            {
                // Each argument uses its default ToString: ("HELLO", 5) sends "HELLO;5", and a
                // bool sends "True" or "False". Data is 0 here and the device's reply is
                // discarded.
                _scale.DirectIO(command, 0, string.Join(";", arguments));
                return "Ok";
            });
        }

        public string SendZero()
        {
            return Run(() =>
            {
                _scale.ZeroScale();
                return "Ok";
            });
        }

        public string SendTare(int tare, int decimals)
        {
            return Run(() =>
            {
                // tare counts units of 10^-decimals: 150 with decimals 3 gives 150 / 1000 = 0.15.
                // Math.Pow returns a double, which is cast to decimal before dividing.
                _scale.TareWeight = tare / (decimal)Math.Pow(10, decimals);
                return "Ok";
            });
        }

        public string GetTare()
        {
            return Run(() => "Ok#" + _scale.TareWeight);
        }

        public string GetWeight(int timeout)
        {
            // ReadWeight waits up to timeout milliseconds for a weight and throws if none comes,
            // which Run reports as an error. The decimal is formatted with the current culture, so
            // the decimal separator depends on the machine.
            return Run(() => "Ok#" + _scale.ReadWeight(timeout));
        }

        public string GetLiveWeight()
        {
            return Run(() => "Ok#" + _scale.ScaleLiveWeight);
        }

        public string SendPrice(string price)
        {
            return Run(() =>
            {
                // Parsing uses the invariant culture, so "3.25" means 3.25 on any machine; a
                // malformed price throws inside Run and comes back as an error.
                _scale.UnitPrice = decimal.Parse(price, CultureInfo.InvariantCulture);
                return "Ok";
            });
        }

        public string GetTotalPrice()
        {
            // SalesPrice is set by the device after a weight read; nothing is computed here.
            return Run(() => "Ok#" + _scale.SalesPrice);
        }

        public string SendWeightedItem(string article, string price, int timeout)
        {
            // Each step is compared with exactly "Ok", and the first failure is returned as is. A
            // bad price therefore leaves the article already sent. On success the answer is
            // "Ok#weight#salesPrice", for example "Ok#0.500#2.00000" for 0.5 kg at 4.00.
            var result = SendArticle(article);
            if (result != "Ok") return result;
            result = SendPrice(price);
            if (result != "Ok") return result;
            return Run(() => "Ok#" + _scale.ReadWeight(timeout) + "#" + _scale.SalesPrice);
        }

        public string DirectIo(int command, int data, ref string data1, ref string data2)
        {
            if (!IsOpen) return "ERREUR - Non ouvert";
            try
            {
                // This is the same exchange as PrinterItem.DirectIo: data1 goes out as the object
                // argument and comes back replaced by the reply's Data.
                var result = _scale.DirectIO(command, data, data1);
                data1 = result.Data.ToString();
                data2 = Convert.ToString(result.Object);
                return "Ok";
            }
            catch (Exception ex)
            {
                return "ERREUR - " + ex.ToString();
            }
        }

        public string SendArticle(string article)
        {
            return Send(DirectIoSendArticle, article);
        }

        public string SendNonWeightedItem(string article, string price, string quantity)
        {
            return Send(DirectIoSendNonWeightedItem, article, price, quantity);
        }

        public string ShowMessageBlueDisplay(string message, int value1, int value2, int value3, int value4)
        {
            return Send(DirectIoShowMessageBlueDisplay, message, value1, value2, value3, value4);
        }

        public string ClearBlueDisplay()
        {
            // With no arguments, string.Join gives an empty string, so only the command number
            // reaches the device.
            return Send(DirectIoClearBlueDisplay);
        }

        public string ShowDisplayPC(bool show)
        {
            return Send(DirectIoShowDisplayPC, show);
        }

        public string ShowMessagePCDisplay(string message, int value)
        {
            return Send(DirectIoShowMessagePCDisplay, message, value);
        }

        public string HidePCDisplay()
        {
            return Send(DirectIoHidePCDisplay);
        }

        public string ClearPcDisplay()
        {
            return Send(DirectIoClearPcDisplay);
        }

        public string ShowWeightDisplay()
        {
            return Send(DirectIoShowWeightDisplay);
        }

        #endregion

        /// <summary>
        /// After Close, IsOpen is false, so later commands answer the not-open error.
        /// </summary>
        public string Close()
        {
            if (_scale != null)
            {
                _scale.Close();
                _scale = null;
                IsOpen = false;
            }
            return "Ok";
        }
    }
}
