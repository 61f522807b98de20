/*
 * Wraps an optional POS for .NET cash drawer so callers get short status strings instead of
 * exceptions. A device passed to the constructor is claimed and enabled at once. The command
 * methods check IsOpen before touching it. Close releases the device and clears the open flag.
 */
using System;
using Microsoft.PointOfService;

namespace MgScaleConnector
{
    internal class CashDrawerItem
    {
        public string Name { get; set; }
        public Boolean IsOpen { get; set; }
        public Boolean IsPresent { get; set; }

        private CashDrawer _cashDrawer;

        /// <summary>
        /// Without a device the wrapper stays closed, and every command answers as if nothing were
        /// connected.
        /// </summary>
        public CashDrawerItem(CashDrawer cashDrawer = null)
        {
            if (cashDrawer != null)
            {
                _cashDrawer = cashDrawer;

                // Claim waits up to 1000 ms for exclusive access. IsOpen is set only on this path.
                _cashDrawer.Claim(1000);
                _cashDrawer.DeviceEnabled = true;
                IsOpen = true;
            }
        }
        #region Commandes

        public string GetCashDrawerState()
        {
            // Status codes: Ok#0 when no device is open or the query throws, Ok#1 when the drawer
            // is closed, Ok#2 when it is opened.
            if (!IsOpen) return "Ok#0";
            try
            {
                return _cashDrawer.DrawerOpened ? "Ok#2" : "Ok#1";

            }
            catch (Exception)
            {
                return "Ok#0";
            }
        }

        public string OpenCashDrawer()
        {
            if (!IsOpen) return "ERREUR - Non ouvert";
            try
            {
                _cashDrawer.OpenDrawer();
                return "Ok";
            }
            catch (Exception ex)
            {
                return "ERREUR - " + ex.ToString();
            }
        }

        #endregion


        public string Close()
        {
            // A second call finds the field null and just returns Ok.
            if (_cashDrawer != null)
            {
                _cashDrawer.Close();
                _cashDrawer = null;
                IsOpen = false;
            }
            return "Ok";
        }
    }
}
