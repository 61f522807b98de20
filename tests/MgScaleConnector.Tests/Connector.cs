/*
 * Test fixture that runs the built MgScaleConnector.exe under mono as a separate process and talks
 * to it over TCP. The constructor writes a device list and initial scale and drawer files into a
 * fresh temporary folder, points the program at them through POS_DEVICES, and usually connects.
 * Tests then Send commands, and Read or Write the device files to check or change what the stub
 * devices see. Dispose closes the socket, kills the process if it is still running, and deletes
 * the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MgScaleConnector.Tests
{
    // Starts the built program as a user does, on a free port, with a device list in a temporary folder.
    internal sealed class Connector : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly Process _process;
        private readonly int _port;
        private TcpClient _client;

        /// <summary>
        /// arguments is appended right after the port, so it must start with a space, as " show"
        /// does. When taken is given, that listener keeps its port and no connection is made, so
        /// the test must free the port and call Connect itself.
        /// </summary>
        public Connector(string arguments = "", TcpListener taken = null)
        {
            Directory.CreateDirectory(Folder);
            Write("devices.txt", "Scale;DIBAL SCALE;scale\nCashDrawer;DRAWER;drawer\nPosPrinter;PRINTER1;paper1\nPosPrinter;PRINTER2;paper2\n");
            Write("scale", "0");
            Write("drawer", "closed");
            // Port 0 lets the OS pick a free port. The listener is stopped before the program
            // starts so the program can bind that port.
            var listener = taken ?? new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _port = ((IPEndPoint)listener.LocalEndpoint).Port;
            if (taken == null) listener.Stop();
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // The build configuration is taken as the name of the base directory's parent folder.
            var configuration = new DirectoryInfo(baseDirectory).Parent.Name;
            var exe = Path.GetFullPath(Path.Combine(baseDirectory, "../../../../../src/bin", configuration, "net48/MgScaleConnector.exe"));
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + _port + arguments) { UseShellExecute = false };
            start.EnvironmentVariables["POS_DEVICES"] = Path.Combine(Folder, "devices.txt");
            // LANG=C makes numbers format with '.', as the expected answers assume.
            start.EnvironmentVariables["LANG"] = "C";
            _process = Process.Start(start);
            if (taken == null) Connect();
        }

        public Process Process => _process;

        public void Connect()
        {
            _client?.Close();
            // Retries every 100 ms while the program starts, and rethrows after about 300 failures
            // or once the process has exited. ReceiveTimeout makes a silent server fail a read
            // after 30 s instead of hanging.
            for (var tries = 0; ; tries++)
            {
                try
                {
                    _client = new TcpClient("127.0.0.1", _port) { ReceiveTimeout = 30000 };
                    return;
                }
                catch (SocketException)
                {
                    if (tries > 300 || _process.HasExited) throw;
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Reads until the answer ends with CRLF. If the server closes the connection, it returns
        /// what arrived so far, which may be empty.
        /// </summary>
        public string Send(string command)
        {
            var stream = _client.GetStream();
            var bytes = Encoding.UTF8.GetBytes(command);
            stream.Write(bytes, 0, bytes.Length);
            var answer = new StringBuilder();
            var buffer = new byte[4096];
            while (!answer.ToString().EndsWith("\r\n"))
            {
                var read = stream.Read(buffer, 0, buffer.Length);
                if (read == 0) break;
                answer.Append(Encoding.UTF8.GetString(buffer, 0, read));
            }
            return answer.ToString();
        }

        public string Read(string name)
        {
            var path = Path.Combine(Folder, name);
            // A missing file gives null, so tests can check that a device never wrote.
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public void Write(string name, string text)
        {
            File.WriteAllText(Path.Combine(Folder, name), text);
        }

        public void Dispose()
        {
            _client?.Close();
            // Waiting for exit after Kill lets the process let go of the folder before it is
            // deleted.
            if (!_process.HasExited) _process.Kill();
            _process.WaitForExit();
            Directory.Delete(Folder, true);
        }
    }
}
