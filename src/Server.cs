/*
 * Runs a blocking TCP server that serves one client at a time. Listen accepts a connection, passes
 * it to Serve, and accepts the next one only after that client disconnects. Serve decodes each
 * read chunk as UTF-8 and raises OnReceiveMessage with the stream, so the handler writes its
 * answer directly. A command split across reads, or several commands in one read, reach the
 * handler as they arrived. Both loops test Main.ThreadStop between iterations, and Stop closes the
 * listener and the current client to unblock a pending Accept or Read.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace MgScaleConnector
{
    internal class Server
    {
        public delegate void ReceiveMessage(Stream stream, string message);
        public delegate void Message(string message);
        public event ReceiveMessage OnReceiveMessage;
        public event Message OnErrorMessage;
        public event Message OnStateMessage;

        /// <summary>
        /// True only while Serve runs for an accepted client.
        /// </summary>
        public bool IsBusy { get; private set; }

        private TcpListener _listener;
        private TcpClient _client;

        public void Listen(int port)
        {
            var listener = new TcpListener(IPAddress.Any, port);
            _listener = listener;
            try
            {
                listener.Start();
                while (!Main.ThreadStop)
                {
                    using (var client = listener.AcceptTcpClient())
                    {
                        _client = client;
                        IsBusy = true;
                        OnStateMessage?.Invoke("Client connecté : " + client.Client.RemoteEndPoint);
                        Serve(client);
                        IsBusy = false;
                    }
                }
            }
            catch (Exception ex)
            {
                IsBusy = false;
                try
                {
                    // An exception from the error handler is ignored so that it does not escape
                    // Listen; the finally block still stops the listener.
                    OnErrorMessage?.Invoke(ex.Message);
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                var stream = client.GetStream();
                var buffer = new byte[4096];
                int read;
                // A read of 0 bytes means the client closed its side.
                while (!Main.ThreadStop && (read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    OnReceiveMessage?.Invoke(stream, Encoding.UTF8.GetString(buffer, 0, read));
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            // This runs after a normal end and after IO or dispose exceptions, for example when
            // Stop closes the client. Other exceptions propagate to Listen and end it.
            OnStateMessage?.Invoke("Client déconnecté");
        }

        public void Stop()
        {
            _listener?.Stop();
            _client?.Close();
        }
    }
}
