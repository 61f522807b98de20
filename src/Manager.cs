/*
 * Holds one wrapper per POS device role: a scale, a cash drawer and two printers. It opens a
 * device by matching a requested name against the service object names that PosExplorer
 * enumerates. A new Manager holds device-less wrappers. OpenDevice either only marks a wrapper
 * present, in test mode, or replaces it with one built around the opened device. Progress goes out
 * through OnStateMessage, and Close calls Close on all four wrappers.
 */
using System;
using Microsoft.PointOfService;

namespace MgScaleConnector
{
    internal class Manager
    {
        public enum DeviceTypes
        {
            Scale,
            CashDrawer,
            Printer1,
            Printer2
        }

        /// <summary>
        /// Subscribers receive text such as "Device X trouvé" when a requested device is found.
        /// </summary>
        public delegate void StateMessage(string message);
        public event StateMessage OnStateMessage;

        public ScaleItem Scale;
        public CashDrawerItem CashDrawer;
        public PrinterItem Printer1;
        public PrinterItem Printer2;

        public Manager()
        {
            Scale = new ScaleItem();
            Printer1 = new PrinterItem();
            Printer2 = new PrinterItem();
            CashDrawer = new CashDrawerItem();
        }

        public void Close()
        {
            Scale.Close();
            Printer1.Close();
            Printer2.Close();
            CashDrawer.Close();
        }

        public string OpenDevice(DeviceTypes deviceType, string deviceName, bool justTest = false)
        {
            // Kept outside the try so the catch can close a device that was created but failed
            // later.
            PosCommon device = null;
            try
            {
                var posExplorer = new PosExplorer();

                // Enumerates the POS devices known to the platform; only entries with a hardware
                // path are considered below.
                var devices = posExplorer.GetDevices(DeviceCompatibilities.OposAndCompatibilityLevel1);

                foreach (DeviceInfo deviceInfo in devices)
                {
                    if (deviceInfo.HardwarePath != null)
                    {
                        var name = deviceInfo.ServiceObjectName;
                        // Case-insensitive match. The service object name is upper-cased with
                        // Spanish culture rules and the requested name with the current culture.
                        if (name.ToUpper(new System.Globalization.CultureInfo("ES")) == deviceName.ToUpper())
                        {
                            // Invoked without a null check. With no subscriber it throws, and the
                            // catch returns an ERREUR string.
                            OnStateMessage.Invoke("Device " + name + " trouvé");
                            switch (deviceType)
                            {
                                case DeviceTypes.Scale:
                                    Scale.IsPresent = true;
                                    break;
                                case DeviceTypes.CashDrawer:
                                    CashDrawer.IsPresent = true;
                                    break;
                                case DeviceTypes.Printer1:
                                    Printer1.IsPresent = true;
                                    break;
                                case DeviceTypes.Printer2:
                                    Printer2.IsPresent = true;
                                    break;
                            }

                            // Test mode marks the device present but neither opens it nor replaces
                            // the existing wrapper.
                            if (justTest)
                            {
                                return "Ok";
                            }

                            // The previous wrapper object is replaced, not closed.
                            // CashDrawerItem's constructor claims and enables the device it
                            // receives.
                            device = (PosCommon)posExplorer.CreateInstance(deviceInfo);

                            device.Open();

                            switch (deviceType)
                            {
                                case DeviceTypes.Scale:
                                    Scale = new ScaleItem((Scale)device) { Name = deviceName, IsPresent = true, IsOpen = true };
                                    return "Ok";
                                case DeviceTypes.CashDrawer:
                                    CashDrawer = new CashDrawerItem((CashDrawer)device) { Name = deviceName, IsPresent = true, IsOpen = true };
                                    return "Ok";
                                case DeviceTypes.Printer1:
                                    Printer1 = new PrinterItem((PosPrinter)device) { Name = deviceName, IsPresent = true, IsOpen = true };
                                    return "Ok";
                                case DeviceTypes.Printer2:
                                    Printer2 = new PrinterItem((PosPrinter)device) { Name = deviceName, IsPresent = true, IsOpen = true };
                                    return "Ok";
                            }
                        }
                    }
                }
                // Reached when no enumerated device both has a hardware path and matches the name.
                return "ERROR - Device introuvable";
            }
            catch (Exception ex)
            {
                // If Open or building the wrapper threw after the device was created, the device
                // is closed before the exception text is returned.
                if (device != null)
                {
                    device.Close();
                }
                return "ERREUR - " + ex.ToString();
            }
        }
    }
}
