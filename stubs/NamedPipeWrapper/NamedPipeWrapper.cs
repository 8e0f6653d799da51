// Stand-in for the NamedPipeWrapper package, which no registry here serves: the client side of a
// named pipe that carries strings, with the members that Norlavik.Gp.Api.Com calls. Each message
// travels as a 4-byte length followed by its UTF-8 text, over System.IO.Pipes.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace NamedPipeWrapper
{
    public delegate void ConnectionEventHandler<TRead, TWrite>(NamedPipeConnection<TRead, TWrite> connection)
        where TRead : class where TWrite : class;

    public delegate void ConnectionMessageEventHandler<TRead, TWrite>(NamedPipeConnection<TRead, TWrite> connection, TRead message)
        where TRead : class where TWrite : class;

    public delegate void PipeExceptionEventHandler(Exception exception);

    public class NamedPipeConnection<TRead, TWrite> where TRead : class where TWrite : class
    {
        private readonly Stream stream;
        private readonly object writeLock = new object();

        public NamedPipeConnection(string name, Stream stream)
        {
            this.Name = name;
            this.stream = stream;
        }

        public string Name { get; private set; }

        /// <summary>
        /// Returns null when the other side closed the pipe.
        /// </summary>
        public TRead Read()
        {
            var header = this.ReadExactly(4);
            if (header == null)
            {
                return null;
            }

            var body = this.ReadExactly(BitConverter.ToInt32(header, 0));
            // Only string payloads work here, because the text is cast to TRead after a 4-byte
            // length and UTF-8 body. The NamedPipeWrapper library instead serializes any
            // [Serializable] object with BinaryFormatter.
            return body == null ? null : (TRead)(object)Encoding.UTF8.GetString(body);
        }

        public void Write(TWrite message)
        {
            var body = Encoding.UTF8.GetBytes(Convert.ToString(message));
            lock (this.writeLock)
            {
                this.stream.Write(BitConverter.GetBytes(body.Length), 0, 4);
                this.stream.Write(body, 0, body.Length);
                this.stream.Flush();
            }
        }

        public void Close()
        {
            this.stream.Dispose();
        }

        private byte[] ReadExactly(int count)
        {
            var buffer = new byte[count];
            var read = 0;
            while (read < count)
            {
                var n = this.stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    return null;
                }
                read += n;
            }
            return buffer;
        }
    }

    /// <summary>
    /// Connects in the background and connects again after the server closes the pipe. Messages
    /// pushed while no server is connected are sent once one is. The connection counts as made
    /// when the server's first message has been handed to ServerMessage.
    /// </summary>
    public class NamedPipeClient<TReadWrite> where TReadWrite : class
    {
        private readonly string pipeName;
        private readonly ManualResetEvent connected = new ManualResetEvent(false);
        private readonly Queue<TReadWrite> pending = new Queue<TReadWrite>();
        private NamedPipeConnection<TReadWrite, TReadWrite> connection;
        private volatile bool stopped;

        public event ConnectionMessageEventHandler<TReadWrite, TReadWrite> ServerMessage;
        public event ConnectionEventHandler<TReadWrite, TReadWrite> Disconnected;
        public event PipeExceptionEventHandler Error;

        public NamedPipeClient(string pipeName)
        {
            this.pipeName = pipeName;
        }

        public void Start(bool waitForConnection)
        {
            this.stopped = false;
            new Thread(this.Run) { IsBackground = true, Name = "NamedPipeClient " + this.pipeName }.Start();
            if (waitForConnection)
            {
                this.connected.WaitOne();
            }
        }

        public void Stop()
        {
            this.stopped = true;
            this.connection?.Close();
        }

        public void WaitForConnection(int millisecondsTimeout)
        {
            this.connected.WaitOne(millisecondsTimeout);
        }

        public void PushMessage(TReadWrite message)
        {
            NamedPipeConnection<TReadWrite, TReadWrite> current;
            lock (this.pending)
            {
                current = this.connection;
                if (current == null)
                {
                    this.pending.Enqueue(message);
                    return;
                }
            }

            try
            {
                current.Write(message);
            }
            catch (Exception ex)
            {
                this.Error?.Invoke(ex);
            }
        }

        private void Run()
        {
            while (!this.stopped)
            {
                var stream = new NamedPipeClientStream(".", this.pipeName, PipeDirection.InOut);
                try
                {
                    stream.Connect(1000);
                }
                catch (Exception)
                {
                    stream.Dispose();
                    continue;
                }

                var current = new NamedPipeConnection<TReadWrite, TReadWrite>(this.pipeName, stream);
                try
                {
                    this.Serve(current);
                }
                catch (Exception ex) when (!(ex is ThreadAbortException))
                {
                    if (!this.stopped)
                    {
                        this.Error?.Invoke(ex);
                        return;
                    }
                }
                finally
                {
                    this.connected.Reset();
                    lock (this.pending)
                    {
                        this.connection = null;
                    }
                    current.Close();
                }

                if (!this.stopped)
                {
                    this.Disconnected?.Invoke(current);
                }
            }
        }

        private void Serve(NamedPipeConnection<TReadWrite, TReadWrite> current)
        {
            lock (this.pending)
            {
                this.connection = current;
                while (this.pending.Count > 0)
                {
                    current.Write(this.pending.Dequeue());
                }
            }

            TReadWrite message;
            while (!this.stopped && (message = current.Read()) != null)
            {
                this.ServerMessage?.Invoke(current, message);
                this.connected.Set();
            }
        }
    }
}
