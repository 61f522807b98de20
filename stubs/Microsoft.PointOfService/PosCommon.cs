// Stand-in for Microsoft POS for .NET's PosDevice and PosCommon: each device is played by a file,
// and every DirectIO call is appended as a line to that file's name plus ".log".
using System;
using System.IO;

namespace Microsoft.PointOfService
{
    public abstract class PosDevice
    {
    }

    public abstract class PosCommon : PosDevice
    {
        protected readonly string FilePath;

        protected PosCommon(string filePath)
        {
            FilePath = filePath;
        }

        public event DirectIOEventHandler DirectIOEvent;

        public bool DeviceEnabled { get; set; }

        public void Open()
        {
        }

        /// <summary>
        /// Claim is empty here, while POS for .NET's Claim takes exclusive access and throws when
        /// it cannot.
        /// </summary>
        public void Claim(int timeout)
        {
        }

        public void Close()
        {
            DeviceEnabled = false;
        }

        public DirectIOData DirectIO(int command, int data, object obj)
        {
            File.AppendAllText(FilePath + ".log", command + " " + data + " " + obj + Environment.NewLine);
            // Here every DirectIO call raises DirectIOEvent; in POS for .NET the service object
            // decides when to raise it.
            DirectIOEvent?.Invoke(this, new DirectIOEventArgs(command, data, obj));
            return new DirectIOData(data, obj);
        }
    }

    public struct DirectIOData
    {
        public DirectIOData(int data, object obj)
        {
            Data = data;
            Object = obj;
        }

        public int Data { get; }
        public object Object { get; }
    }

    public delegate void DirectIOEventHandler(object sender, DirectIOEventArgs e);

    public class DirectIOEventArgs : EventArgs
    {
        public DirectIOEventArgs(int eventNumber, int data, object obj)
        {
            EventNumber = eventNumber;
            Data = data;
            Object = obj;
        }

        public int EventNumber { get; }
        public int Data { get; }
        public object Object { get; }
    }

    public enum ErrorCode
    {
        NoService,
        Timeout
    }

    public class PosControlException : Exception
    {
        public PosControlException(string message, ErrorCode errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }

        public ErrorCode ErrorCode { get; }
    }
}
