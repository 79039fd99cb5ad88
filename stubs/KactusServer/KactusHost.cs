// Stand-in for the Kactus application server: a small net.tcp host (.NET Message Framing, binary session
// encoding, no security) that gives each connection its own KactusService and dispatches by Action.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using System.Xml;
using KBiSeaumBD.ServiceReference;

namespace KactusServer
{
    public class KactusHost
    {
        private const string Ns = "http://kactus";
        private readonly TcpListener listener;
        private readonly List<TcpClient> clients = new List<TcpClient>();
        public readonly List<KactusService> Sessions = new List<KactusService>();

        public KactusHost(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public void Start()
        {
            listener.Start();
            Task.Run(Accept);
        }

        public void Stop()
        {
            listener.Stop();
            lock (clients) foreach (TcpClient client in clients) client.Close();
        }

        private async Task Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = await listener.AcceptTcpClientAsync();
                    lock (clients) clients.Add(client);
                    _ = Task.Run(() => Serve(client));
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Serve(TcpClient client)
        {
            KactusService service = new KactusService();
            lock (Sessions) Sessions.Add(service);
            MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            try
            {
                using (client)
                {
                    Stream stream = client.GetStream();
                    int record;
                    // A WCF net.tcp service checks the version, mode, via and encoding records and
                    // answers a mismatch with a fault record; this stub reads past every preamble
                    // record without checking it and always sends the acknowledgement.
                    while ((record = stream.ReadByte()) != 0x0C)
                    {
                        if (record == 0x00) Read(stream, 2);
                        else if (record == 0x01 || record == 0x03) Read(stream, 1);
                        else Read(stream, ReadSize(stream));
                    }
                    stream.WriteByte(0x0B);
                    while ((record = stream.ReadByte()) == 0x06)
                    {
                        Message request = encoder.ReadMessage(new ArraySegment<byte>(Read(stream, ReadSize(stream))), buffers);
                        ArraySegment<byte> reply = encoder.WriteMessage(Dispatch(service, request), int.MaxValue, buffers);
                        stream.WriteByte(0x06);
                        int size = reply.Count;
                        for (; size >= 0x80; size >>= 7) stream.WriteByte((byte)(size | 0x80));
                        stream.WriteByte((byte)size);
                        stream.Write(reply.Array, reply.Offset, reply.Count);
                    }
                    if (record == 0x07) stream.WriteByte(0x07);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            lock (clients) clients.Remove(client);
            service.Ended = true;
        }

        private static byte[] Read(Stream stream, int count)
        {
            byte[] bytes = new byte[count];
            stream.ReadExactly(bytes);
            return bytes;
        }

        private static int ReadSize(Stream stream)
        {
            int size = 0;
            for (int shift = 0; ; shift += 7)
            {
                byte b = Read(stream, 1)[0];
                size |= (b & 0x7F) << shift;
                if (b < 0x80) return size;
            }
        }

        private static Message Dispatch(KactusService service, Message request)
        {
            string action = request.Headers.Action;
            string operation = action.Substring(action.LastIndexOf('/') + 1);
            MethodInfo method = typeof(IKBiSeaumWCF).GetMethod(operation);
            ParameterInfo[] parameters = method.GetParameters();
            object[] args = new object[parameters.Length];
            using (XmlDictionaryReader reader = request.GetReaderAtBodyContents())
            {
                reader.ReadStartElement(operation, Ns);
                foreach (ParameterInfo p in parameters)
                    if (!p.IsOut) args[p.Position] = Serializer(p.ParameterType, p.Name).ReadObject(reader, false);
            }
            Message reply;
            try
            {
                object result = method.Invoke(service, args);
                reply = Message.CreateMessage(request.Version, action + "Response", new Body(writer =>
                {
                    writer.WriteStartElement(operation + "Response", Ns);
                    if (method.ReturnType != typeof(void)) Serializer(method.ReturnType, operation + "Result").WriteObject(writer, result);
                    foreach (ParameterInfo p in parameters)
                        if (p.ParameterType.IsByRef) Serializer(p.ParameterType, p.Name).WriteObject(writer, args[p.Position]);
                    writer.WriteEndElement();
                }));
            }
            catch (TargetInvocationException e) when (e.InnerException is FaultException)
            {
                FaultException fault = (FaultException)e.InnerException;
                reply = Message.CreateMessage(request.Version, fault.Code, fault.Message, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        private static DataContractSerializer Serializer(Type type, string name)
        {
            return new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, Ns, new[] { typeof(object[]) });
        }

        private class Body : BodyWriter
        {
            private readonly Action<XmlDictionaryWriter> write;

            public Body(Action<XmlDictionaryWriter> write) : base(true)
            {
                this.write = write;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                write(writer);
            }
        }
    }
}
