/*
 * Runs a tray-resident window that relays text commands from a socket server to the POS devices
 * held by a Manager, and logs all traffic in a list box. On first Shown it builds the Manager and
 * Server, wires their events, and runs Listen on a background thread. Each received message is
 * marshalled to the UI thread, turned into a device call by Execute, and the framed reply is
 * written back to the client stream. A server error triggers a stop and restart unless the static
 * ThreadStop flag marks a requested stop. Command-line arguments pick the port and whether the
 * window starts visible.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

namespace MgScaleConnector
{
    public partial class Main : Form
    {
        /// <summary>
        /// Set by ServerStop and cleared by StartServer. The error handler and the closing prompt
        /// read it so that errors raised during a requested shutdown are ignored.
        /// </summary>
        internal static bool ThreadStop;
        private readonly object _serverStopLock = new object();
        /// <summary>
        /// Default listening port, replaced by any integer command-line argument.
        /// </summary>
        private int _port = 8520;
        private Manager _manager;
        private Thread _serverThread;
        private bool _mustStop;
        /// <summary>
        /// Window state applied on first Shown; the argument "show" makes it Normal.
        /// </summary>
        private FormWindowState _windowState = FormWindowState.Minimized;
        private bool _showed;
        private System.Timers.Timer _serverTimer;
        /// <summary>
        /// Counts StartServer calls since the last received message. Once it is above 5, the error
        /// handler pauses before each restart.
        /// </summary>
        private int _startError;
        private Server _server;

        public Main()
        {
            InitializeComponent();

            #region arguments

            // Element 0 is the executable path, which matches neither test. When several integers
            // are given the last one wins, so "show 9000" starts visible on port 9000.
            var arguments = Environment.GetCommandLineArgs();

            foreach (var argument in arguments)
            {
                if (argument.ToLower() == "show")
                {
                    _windowState = FormWindowState.Normal;
                }

                int port;
                if (int.TryParse(argument, out port))
                {
                    _port = port;
                }
            }
            #endregion

        }

        private void Form1_Shown(object sender, EventArgs e)
        {
            // Guard keeps the setup below, including event wiring and server start, from running
            // twice.
            if (_showed) return;

            Text += " " + Assembly.GetEntryAssembly().GetName().Version;
            // The probe looks for a .NET 4 type, so on an older framework the title gets the
            // suffix.
            if (!IsNet4OrNewer())
            {
                Text += " pour Windows XP";
            }

            // The designer starts the form minimized, and Form1_Resize sends a minimized form to
            // the tray. Applying the chosen state here decides whether the window appears.
            WindowState = _windowState;
            _manager = new Manager();

            _server = new Server();
            // Manager messages can arrive from any thread, so each log line goes through Invoke.
            // Selecting the newest entry scrolls it into view and also triggers the 1000-entry
            // trim.
            _manager.OnStateMessage += message =>
            {
                if (message != null)
                {
                    lstMessage.Invoke((MethodInvoker)(() =>
                    {
                        lstMessage.Items.Add(DateTime.Now.ToString("g") + " Info => " + message);
                        lstMessage.SetSelected(lstMessage.Items.Count - 1, true);
                    }));
                }
            };

            // The whole request runs inside Invoke, so the server thread waits until the command
            // has executed and the reply is written. Device calls and list updates therefore all
            // happen on the UI thread. Any received message resets the restart counter.
            _server.OnReceiveMessage += (stream, message) =>
            {
                lstMessage.Invoke((MethodInvoker)(() =>
                {
                    _startError = 0;
                    lstMessage.Items.Add(DateTime.Now.ToString("g") + " Reçu => " + message);
                    lstMessage.SetSelected(lstMessage.Items.Count - 1, true);

                    // Execute catches its own exceptions, so every outcome, errors included, comes
                    // back framed as #...#\r\n.
                    var response = Execute(message);

                    lstMessage.Items.Add(DateTime.Now.ToString("g") + " Reponse => " + response);
                    lstMessage.SetSelected(lstMessage.Items.Count - 1, true);

                    var bytes = Encoding.UTF8.GetBytes(response);
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Flush();
                }));
            };

            // Restarts listening after a server error unless a stop was requested. Trace: the
            // first start sets the counter to 1 and each restart adds 1. The first five errors
            // restart at once, and from the sixth error without a message in between, Thread.Sleep
            // pauses 3 s on the UI thread first.
            _server.OnErrorMessage += message =>
            {
                if (!ThreadStop)
                {
                    lstMessage.Invoke((MethodInvoker) (() =>
                    {
                        lstMessage.Items.Add(DateTime.Now.ToString("g") + " ERROR SERVER : " + message);
                        lstMessage.SetSelected(lstMessage.Items.Count - 1, true);
                        if (_startError > 5) Thread.Sleep(3000);
                        ServerStop();
                        StartServer();
                    }));
                }
            };

            // Invoke throws once the form's handle is gone, for example while the application
            // exits. Such state messages are dropped.
            _server.OnStateMessage += message =>
            {
                try
                {
                    lstMessage.Invoke((MethodInvoker)(() =>
                    {
                        lstMessage.Items.Add(DateTime.Now.ToString("g") + " Info => " + message);
                        lstMessage.SetSelected(lstMessage.Items.Count - 1, true);
                    }));
                }
                catch
                {
                }
            };

            // Comes after the event wiring so the server's first messages already have handlers.
            StartServer();

            _showed = true;
            // Only with the "show" argument; otherwise the form stays minimized and hidden in the
            // tray.
            if (_windowState == FormWindowState.Normal) Show();
        }

        private void Form1_Resize(object sender, EventArgs e)
        {
            // Minimizing hides the window so only the tray icon remains; clicking the icon
            // restores it.
            if (WindowState == FormWindowState.Minimized)
            {
                Hide();
                notifyIcon.Visible = true;
            }
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // Asks for confirmation only while the server reports a busy connection and no
                // stop has been requested. Answering No cancels the close and skips all cleanup.
                if (_server.IsBusy && !ThreadStop && MessageBox.Show("Voulez-vous vraiment couper la connexion en cours ?", "Quitter", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.No)
                {
                    e.Cancel = true;
                    return;
                }
                // Devices are closed and the tray icon removed before the listener is stopped.
                _manager.Close();
                notifyIcon.Dispose();
                ServerStop();
            }
            finally
            {
                // Runs even if cleanup threw. Application.Exit is skipped when the close was
                // cancelled or already came from Application.Exit.
                if (!e.Cancel && e.CloseReason != CloseReason.ApplicationExitCall) Application.Exit();
            }
        }

        private void StartServer()
        {
            // Incremented before the attempt, so every start, successful or not, raises the
            // counter the error handler checks.
            _startError++;
            try
            {
                // Cleared first so errors from the new listener trigger restarts again.
                ThreadStop = false;
                // Exceptions thrown inside Listen are not caught by this try, which covers only
                // thread creation and start. They can reach the form only through the server's
                // events.
                _serverThread = new Thread(() => { _server.Listen(_port); });
                _serverThread.Start();

                // StartServer already runs on the UI thread here, where Invoke runs the delegate
                // directly.
                lstMessage.Invoke((MethodInvoker)(() =>
                {
                    lstMessage.Items.Add(DateTime.Now.ToString("g") + " Info => Le serveur démarre sur le port " + _port.ToString());
                    lstMessage.SetSelected(lstMessage.Items.Count - 1, true);
                }));
            }
            catch (Exception ex)
            {
                lstMessage.Invoke((MethodInvoker)(() =>
                {
                    lstMessage.Items.Add(DateTime.Now.ToString("g") + " ERROR : " + ex.ToString());
                    lstMessage.SetSelected(lstMessage.Items.Count - 1, true);
                }));

                if (_serverTimer != null)
                {
                    _server = null;
                    _serverTimer.Stop();
                    _serverTimer = null;
                }
            }
        }

        private void ServerStop()
        {
            // The flag is raised first so the error produced by stopping the listener is ignored
            // instead of starting another restart. Devices are closed as well as the server.
            ThreadStop = true;
            _manager.Close();
            _server.Stop();
            // Interrupt wakes the listener thread if it is blocked in a wait, sleep or join.
            _serverThread.Interrupt();
        }

        private string Response(string data)
        {
            // Frames a reply; for example Response("Ok#1") yields "#Ok#1#\r\n".
            return "#" + data + "#\r\n";
        }

        /// <summary>
        /// Turns one #-delimited command into a call on a Manager device and returns the framed
        /// reply. Any exception, such as a failed number conversion or a device error, becomes an
        /// "ERROR : message" reply.
        /// </summary>
        private string Execute(string command)
        {
            try
            {
                var response = string.Empty;
                var directIoData1 = string.Empty;
                var directIoData2 = string.Empty;
                command = command.Trim();

                // The trimmed command must start and end with #, for example
                // "#scale.getweight#3#". Otherwise the reply echoes it with its length.
                if (!command.StartsWith("#") || !command.EndsWith("#"))
                {
                    return Response("Commande incorrecte : " + command + " " + command.Length);
                }
                // Splitting "#scale.getweight#3#" gives "", "scale.getweight", "3", "": element 0
                // and the last element are empty, element 1 is the command name, and arguments
                // start at element 2.
                var parameters = command.Split('#');

                // An argument is taken only when another element follows it, so the trailing empty
                // element is never read as an argument. With 4 elements only arg2 is set and the
                // others stay empty.
                var arg2 = (parameters.Length > 3 ? parameters[2] : string.Empty);
                var arg3 = (parameters.Length > 4 ? parameters[3] : string.Empty);
                var arg4 = (parameters.Length > 5 ? parameters[4] : string.Empty);
                var arg5 = (parameters.Length > 6 ? parameters[5] : string.Empty);
                var arg6 = (parameters.Length > 7 ? parameters[6] : string.Empty);
                var arg7 = (parameters.Length > 8 ? parameters[7] : string.Empty);

                var result = string.Empty;

                // Command names match case-insensitively after trimming.
                switch (parameters[1].ToLower().Trim())
                {
                    #region scale

                    case "scale.config":
                        long fileSize = 0;
                        // Reports only the byte size of this configuration file, or 0 when the
                        // file is absent.
                        var filePath = @"C:\DibalTestAjuste\CurrentConfig\scaleConfig.xml";
                        if (File.Exists(filePath))
                        {
                            fileSize = new FileInfo(filePath).Length;
                        }
                        return Response("Ok#" + fileSize);

                    case "scale.ispresent":
                        return Response("Ok#" + _manager.Scale.IsPresent);

                    // With no argument, returns the stored name. With one, it stores the name and
                    // runs OpenDevice in test mode, which only marks the device present. The reply
                    // is Ok# whatever OpenDevice returned.
                    case "scale.name":
                        if (arg2 == String.Empty)
                        {
                            return Response("Ok#" + _manager.Scale.Name);
                        }
                        _manager.Scale.Name = arg2;
                        _manager.OpenDevice(Manager.DeviceTypes.Scale, arg2, true);
                        return Response("Ok#");

                    // An open scale answers Ok without reopening. A given name replaces the stored
                    // one before OpenDevice searches for it.
                    case "scale.open":
                        if (_manager.Scale.IsOpen) return Response("Ok");
                        if (arg2 != String.Empty)
                        {
                            _manager.Scale.Name = arg2;
                        }
                        // Execute runs on the UI thread, so the list is updated directly. DoEvents
                        // lets the line paint before the open call holds the thread.
                        lstMessage.Items.Add(DateTime.Now.ToString("g") + " Info => Ouverture en cours ...");
                        Application.DoEvents();
                        return Response(_manager.OpenDevice(Manager.DeviceTypes.Scale, _manager.Scale.Name));

                    case "scale.close":
                        return Response(_manager.Scale.Close());

                    case "scale.isopen":
                        return Response(_manager.Scale.IsOpen.ToString());

                    case "scale.ioevent":
                        return Response(_manager.Scale.IoEvent);

                    case "scale.sendzero":
                        return Response(_manager.Scale.SendZero());

                    case "scale.sendtare":
                        // Convert.ToInt32 throws on an empty or non-numeric argument, and the
                        // catch turns that into an ERROR reply.
                        return Response(_manager.Scale.SendTare(Convert.ToInt32(arg2), Convert.ToInt32(arg3)));

                    case "scale.getweight":
                        return Response(_manager.Scale.GetWeight(Convert.ToInt32(arg2)));

                    case "scale.getliveweight":
                        return Response(_manager.Scale.GetLiveWeight());

                    case "scale.gettare":
                        return Response(_manager.Scale.GetTare());

                    case "scale.gettotalprice":
                        return Response(_manager.Scale.GetTotalPrice());

                    case "scale.sendweighteditem":
                        return Response(_manager.Scale.SendWeightedItem(arg2, arg3, Convert.ToInt32(arg4)));

                    case "scale.sendarticle":
                        return Response(_manager.Scale.SendArticle(arg2));

                    case "scale.sendprice":
                        return Response(_manager.Scale.SendPrice(arg2));

                    case "scale.sendnonweighteditem":
                        return Response(_manager.Scale.SendNonWeightedItem(arg2, arg3, arg4));

                    case "scale.showmessagebluedisplay":
                        return Response(_manager.Scale.ShowMessageBlueDisplay(arg2, Convert.ToInt32(arg3), Convert.ToInt32(arg4), Convert.ToInt32(arg5), Convert.ToInt32(arg6)));

                    case "scale.clearbluedisplay":
                        return Response(_manager.Scale.ClearBlueDisplay());

                    case "scale.clearpcdisplay":
                        return Response(_manager.Scale.ClearPcDisplay());

                    case "scale.showdisplaypc":
                        return Response(_manager.Scale.ShowDisplayPC(Convert.ToBoolean(arg2)));

                    case "scale.showmessagepcdisplay":
                        return Response(_manager.Scale.ShowMessagePCDisplay(arg2, Convert.ToInt32(arg3)));

                    case "scale.hidepcdisplay":
                        return Response(_manager.Scale.HidePCDisplay());

                    case "scale.showweightdisplay":
                        return Response(_manager.Scale.ShowWeightDisplay());

                    case "scale.directio":
                        directIoData1 = string.Empty;
                        directIoData2 = string.Empty;

                        // DirectIo returns a status and fills both ref strings. The reply joins
                        // all three, so status S with data A and B gives "#S#A#B#\r\n".
                        result = _manager.Scale.DirectIo(Convert.ToInt32(arg2), Convert.ToInt32(arg3), ref directIoData1,
                            ref directIoData2);

                        return Response(result + "#" + directIoData1 + "#" + directIoData2);

                    #endregion

                    #region cashdrawer

                    // The cash drawer and both printer sections follow the same
                    // ispresent/name/open/close pattern as the scale.
                    case "cashdrawer.ispresent":
                        return Response("Ok#" + _manager.CashDrawer.IsPresent);

                    case "cashdrawer.name":
                        if (arg2 == String.Empty)
                        {
                            return Response("Ok#" + _manager.CashDrawer.Name);
                        }
                        _manager.CashDrawer.Name = arg2;
                        _manager.OpenDevice(Manager.DeviceTypes.CashDrawer, arg2, true);
                        // Unlike the scale's "Ok#", this reply is "Ok" after a name is set.
                        return Response("Ok");

                    case "cashdrawer.open":
                        if (_manager.CashDrawer.IsOpen) return Response("Ok");
                        if (arg2 != String.Empty)
                        {
                            _manager.CashDrawer.Name = arg2;
                        }
                        return Response(_manager.OpenDevice(Manager.DeviceTypes.CashDrawer, _manager.CashDrawer.Name));

                    case "cashdrawer.isopen":
                        return Response(_manager.CashDrawer.IsOpen.ToString());

                    case "cashdrawer.close":
                        return Response(_manager.CashDrawer.Close());

                    // Wraps the drawer's Ok#0, Ok#1 or Ok#2 code.
                    case "cashdrawer.getcashdrawerstate":
                        return Response(_manager.CashDrawer.GetCashDrawerState());

                    case "cashdrawer.opencashdrawer":
                        return Response(_manager.CashDrawer.OpenCashDrawer());

                    #endregion

                    #region printer 1

                    case "printer1.ispresent":
                        return Response("Ok#" + _manager.Printer1.IsPresent);

                    case "printer1.name":
                        if (arg2 == String.Empty)
                        {
                            return Response("Ok#" + _manager.Printer1.Name);
                        }
                        _manager.Printer1.Name = arg2;
                        _manager.OpenDevice(Manager.DeviceTypes.Printer1, arg2, true);
                        return Response("Ok");

                    case "printer1.open":
                        if (_manager.Printer1.IsOpen) return Response("Ok");
                        if (arg2 != String.Empty)
                        {
                            _manager.Printer1.Name = arg2;
                        }
                        return Response(_manager.OpenDevice(Manager.DeviceTypes.Printer1, _manager.Printer1.Name));

                    case "printer1.close":
                        return Response(_manager.Printer1.Close());

                    case "printer1.isopen":
                        return Response(_manager.Printer1.IsOpen.ToString());

                    case "printer1.writeticket":
                        return Response(_manager.Printer1.WriteTicket(arg2, Convert.ToInt32(arg3)));

                    case "printer1.cutpaper":
                        return Response(_manager.Printer1.CutPaper(Convert.ToInt32(arg2)));

                    case "printer1.feedpaper":
                        return Response(_manager.Printer1.FeedPaper());

                    case "printer1.generateticket":
                        return Response(_manager.Printer1.GenerateTicket(arg2, arg3, arg4, arg5, arg6, arg7));

                    case "printer1.generatexml":
                        return Response(_manager.Printer1.GenerateXML(arg2, arg3));

                    case "printer1.directio":

                        directIoData1 = string.Empty;
                        directIoData2 = string.Empty;

                        result = _manager.Printer1.DirectIo(Convert.ToInt32(arg2), Convert.ToInt32(arg3), ref directIoData1, ref directIoData2);

                        return Response(result + "#" + directIoData1 + "#" + directIoData2);

                    // Each element holding a comma after its first character runs one DirectIo
                    // call. For example, "#printer1.multiio#1,2#3,4#" makes two calls. Other
                    // elements are skipped, the individual results are discarded, and the reply is
                    // Ok once all calls have run.
                    case "printer1.multiio":
                        for (var i = 2; i < parameters.Length; i++)
                        {
                            if (parameters[i].IndexOf(",") > 0)
                            {
                                var data = parameters[i].Split(',');
                                var directIoData01 = "";
                                var directIoData02 = "";
                                _manager.Printer1.DirectIo(Convert.ToInt32(data[0]), Convert.ToInt32(data[1]), ref directIoData01, ref directIoData02);
                            }
                        }
                        return Response("Ok");

                    #endregion

                    #region printer 2

                    case "printer2.ispresent":
                        return Response("Ok#" + _manager.Printer2.IsPresent);

                    case "printer2.name":
                        if (arg2 == String.Empty)
                        {
                            return Response("Ok#" + _manager.Printer2.Name);
                        }
                        _manager.Printer2.Name = arg2;
                        _manager.OpenDevice(Manager.DeviceTypes.Printer2, arg2, true);
                        return Response("Ok");

                    case "printer2.open":
                        if (_manager.Printer2.IsOpen) return Response("Ok");
                        if (arg2 != String.Empty)
                        {
                            _manager.Printer2.Name = arg2;
                        }
                        return Response(_manager.OpenDevice(Manager.DeviceTypes.Printer2, _manager.Printer2.Name));

                    case "printer2.close":
                        return Response(_manager.Printer2.Close());

                    case "printer2.isopen":
                        return Response(_manager.Printer2.IsOpen.ToString());

                    case "printer2.writeticket":
                        return Response(_manager.Printer2.WriteTicket(arg2, Convert.ToInt32(arg3)));

                    case "printer2.cutpaper":
                        return Response(_manager.Printer2.CutPaper(Convert.ToInt32(arg2)));

                    case "printer2.feedpaper":
                        return Response(_manager.Printer2.FeedPaper());

                    case "printer2.generateticket":
                        return Response(_manager.Printer2.GenerateTicket(arg2, arg3, arg4, arg5, arg6, arg7));

                    case "printer2.generatexml":
                        return Response(_manager.Printer2.GenerateXML(arg2, arg3));

                    case "printer2.directio":

                        directIoData1 = String.Empty;
                        directIoData2 = String.Empty;

                        result = _manager.Printer2.DirectIo(Convert.ToInt32(arg2), Convert.ToInt32(arg3), ref directIoData1,
                            ref directIoData2);

                        return Response(result + "#" + directIoData1 + "#" + directIoData2);

                    // Same batch handling as printer1.multiio, on the second printer.
                    case "printer2.multiio":
                        for (var i = 2; i < parameters.Length; i++)
                        {
                            if (parameters[i].IndexOf(",") > 0)
                            {
                                var data = parameters[i].Split(',');
                                var directIoData01 = "";
                                var directIoData02 = "";
                                _manager.Printer2.DirectIo(Convert.ToInt32(data[0]), Convert.ToInt32(data[1]), ref directIoData01, ref directIoData02);
                            }
                        }
                        return Response("Ok");

                    #endregion

                    // Any name not matched above, including an empty one from "##", lands here.
                    default:
                        return Response("ERREUR - Commande non reconnue");
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is returned, not its stack trace.
                return Response("ERROR : " + ex.Message);
            }
        }

        private void lstMessage_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Runs on each selection change, which every new log entry triggers. It keeps the list
            // at 1000 entries by dropping the oldest ones.
            while (lstMessage.Items.Count > 1000)
            {
                lstMessage.Items.RemoveAt(0);
            }
        }

        /// <summary>
        /// Restores the window from the tray and hides the icon until the next minimize.
        /// </summary>
        private void notifyIcon_DoubleClick(object sender, EventArgs e)
        {
            Show();
            WindowState = FormWindowState.Normal;
            Visible = true;
            notifyIcon.Visible = false;
        }

        /// <summary>
        /// A single click restores the window just like a double click.
        /// </summary>
        private void notifyIcon_Click(object sender, EventArgs e)
        {
            Show();
            Visible = true;
            WindowState = FormWindowState.Normal;
            notifyIcon.Visible = false;
        }

        /// <summary>
        /// Toggles the scale: closes it if open, otherwise logs and opens it under a fixed service
        /// object name. The OpenDevice result is not shown.
        /// </summary>
        private void btnSettings_Click_1(object sender, EventArgs e)
        {
            if (_manager.Scale.IsOpen)
            {
                _manager.Scale.Close();
                return;
            }

            lstMessage.Items.Add(DateTime.Now.ToString("g") + " Info => Ouverture en cours ...");
            Application.DoEvents();

            _manager.OpenDevice(Manager.DeviceTypes.Scale, "DIBAL SCALE");
        }

        public static bool IsNet4OrNewer()
        {
            // Detects .NET 4 or later by probing for CancellationToken, a type added in that
            // version. Passing false returns null instead of throwing when the type is missing.
            return Type.GetType("System.Threading.CancellationToken", false) != null;
        }

        private void Main_Load(object sender, EventArgs e)
        {

        }
    }
}
