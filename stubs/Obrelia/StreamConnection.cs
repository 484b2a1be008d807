// Replacement for the maker's library OBRELIA.Obdario.Hybrid: the byte stream to a module,
// over a serial port or over a connected TCP socket.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace OBRELIA.Obdario.Hybrid
{
    public class StreamConnection : IDisposable
    {
        private readonly Socket _socket;

        public StreamConnection(SerialPort serialPort)
        {
            SerialPort = serialPort;
            ReadTimeout = 3000;
        }

        public StreamConnection(Socket socket)
        {
            _socket = socket;
            ReadTimeout = 3000;
        }

        /// <summary>The serial port of the connection, null on a socket.</summary>
        public SerialPort SerialPort { get; private set; }

        /// <summary>Milliseconds a read waits for the module.</summary>
        public int ReadTimeout { get; set; }

        /// <summary>The RTS line of the serial port; a socket has none.</summary>
        public bool RtsEnable
        {
            get { return SerialPort != null && SerialPort.RtsEnable; }
            set
            {
                if (SerialPort != null)
                    SerialPort.RtsEnable = value;
            }
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            if (SerialPort != null)
                SerialPort.Write(buffer, offset, count);
            else
                _socket.Send(buffer, offset, count, SocketFlags.None);
        }

        public void WriteByte(byte value)
        {
            Write(new[] { value }, 0, 1);
        }

        public void WriteString(string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Reads what has arrived, at least one byte; throws a <see cref="ResponseTimeoutException"/>
        /// when nothing came within <see cref="ReadTimeout"/>.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            return Read(buffer, offset, count, ReadTimeout);
        }

        private int Read(byte[] buffer, int offset, int count, int timeout)
        {
            if (SerialPort != null)
            {
                SerialPort.ReadTimeout = Math.Max(timeout, 1);
                try
                {
                    return SerialPort.Read(buffer, offset, count);
                }
                catch (TimeoutException)
                {
                    throw new ResponseTimeoutException(null);
                }
            }

            if (!_socket.Poll(Math.Max(timeout, 0) * 1000, SelectMode.SelectRead))
                throw new ResponseTimeoutException(null);
            int read = _socket.Receive(buffer, offset, count, SocketFlags.None);
            if (read == 0)
                throw new ConnectionClosedException();
            return read;
        }

        /// <summary>Reads exactly <paramref name="count"/> bytes.</summary>
        public void ReadExact(byte[] buffer, int offset, int count)
        {
            int done = 0;
            while (done < count)
            {
                try
                {
                    done += Read(buffer, offset + done, count - done);
                }
                catch (ResponseTimeoutException)
                {
                    throw new ResponseTimeoutException(Received(buffer, offset, done));
                }
            }
        }

        /// <summary>Reads one text line and returns it without its line end.</summary>
        public string ReadLine()
        {
            var line = new byte[256];
            int length = 0;
            while (true)
            {
                if (length == line.Length)
                    Array.Resize(ref line, length * 2);
                try
                {
                    Read(line, length, 1);
                }
                catch (ResponseTimeoutException)
                {
                    throw new ResponseTimeoutException(Received(line, 0, length));
                }
                if (line[length] == '\n')
                    return Encoding.ASCII.GetString(line, 0, length).TrimEnd('\r');
                length++;
            }
        }

        public string ReadNextNonEmptyLine()
        {
            string line;
            do
            {
                line = ReadLine();
            } while (line.Length == 0);
            return line;
        }

        public string WaitFor(string pattern)
        {
            return WaitFor(pattern, ReadTimeout);
        }

        /// <summary>
        /// Reads until the text read so far holds <paramref name="pattern"/> and returns all of it,
        /// with whatever came after the pattern in the same read.
        /// </summary>
        public string WaitFor(string pattern, int timeoutMs)
        {
            var received = new List<byte>();
            var buffer = new byte[4096];
            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                int remaining = timeoutMs - (int)watch.ElapsedMilliseconds;
                int read;
                try
                {
                    if (remaining <= 0)
                        throw new ResponseTimeoutException(null);
                    read = Read(buffer, 0, buffer.Length, remaining);
                }
                catch (ResponseTimeoutException)
                {
                    throw new ResponseTimeoutException(received.Count > 0 ? received.ToArray() : null);
                }
                for (int i = 0; i < read; i++)
                    received.Add(buffer[i]);
                string text = Encoding.ASCII.GetString(received.ToArray());
                if (text.Contains(pattern))
                    return text;
            }
        }

        /// <summary>Drops what has arrived and not been read.</summary>
        public void ClearInBuffer()
        {
            if (SerialPort != null)
            {
                SerialPort.DiscardInBuffer();
                return;
            }
            var scratch = new byte[4096];
            while (_socket.Available > 0)
                _socket.Receive(scratch);
        }

        /// <summary>Resets the module by a pulse on the DTR line of the serial port; a socket has no such line.</summary>
        public void DtrReset()
        {
            if (SerialPort == null)
                return;
            SerialPort.DtrEnable = true;
            Thread.Sleep(100);
            SerialPort.DtrEnable = false;
        }

        public void Dispose()
        {
            if (SerialPort != null)
                SerialPort.Close();
            if (_socket != null)
                _socket.Close();
        }

        private static byte[] Received(byte[] buffer, int offset, int count)
        {
            if (count == 0)
                return null;
            var received = new byte[count];
            Array.Copy(buffer, offset, received, 0, count);
            return received;
        }
    }

    public class ObdarioIOException : IOException
    {
        public ObdarioIOException(string message, byte[] buffer)
            : base(message)
        {
            Buffer = buffer;
        }

        /// <summary>The bytes read before the error, null when none.</summary>
        public byte[] Buffer { get; private set; }
    }

    public class ConnectionClosedException : ObdarioIOException
    {
        public ConnectionClosedException()
            : base("The connection was closed.", null)
        {
        }
    }

    public class ResponseTimeoutException : ObdarioIOException
    {
        public ResponseTimeoutException(byte[] buffer)
            : base("The module did not answer in time.", buffer)
        {
        }
    }

    public enum ObdarioProtocolExceptionType
    {
        Echo,
        Cs2,
        UnrequestedData,
        UnexpectedResponse,
        Nak
    }

    public class ObdarioProtocolException : ObdarioIOException
    {
        public ObdarioProtocolException(ObdarioProtocolExceptionType exceptionType, byte[] buffer)
            : base("Obdario protocol error: " + exceptionType, buffer)
        {
            ExceptionType = exceptionType;
        }

        public ObdarioProtocolExceptionType ExceptionType { get; private set; }
    }
}
