// Stand-in for the Kactus app server: a net.tcp listener on the loopback address that speaks the .NET
// Message Framing protocol (duplex mode, binary session encoding) and dispatches each envelope to
// ServicioAppServer by its Action. One ServicioAppServer per connection, as the contract is per session.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;

namespace AppServer
{
    public class ServidorAppServer
    {
        private const string Ns = "http://kactus";
        private TcpListener listener;
        private readonly List<TcpClient> conexiones = new List<TcpClient>();
        private readonly Dictionary<string, object> almacen = new Dictionary<string, object>();

        public int Puerto { get; private set; }

        public List<string> Llamadas { get; } = new List<string>();

        public TimeSpan Retardo { get; set; }

        public void Start(int pPuerto)
        {
            listener = new TcpListener(IPAddress.Loopback, pPuerto);
            listener.Start();
            Puerto = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Acepta) { IsBackground = true }.Start(listener);
        }

        public void Stop()
        {
            listener.Stop();
            lock (conexiones)
            {
                conexiones.ForEach(c => c.Close());
                conexiones.Clear();
            }
        }

        private void Acepta(object pListener)
        {
            try
            {
                while (true)
                {
                    TcpClient cliente = ((TcpListener)pListener).AcceptTcpClient();
                    lock (conexiones)
                    {
                        conexiones.Add(cliente);
                    }
                    new Thread(() => Atiende(cliente)) { IsBackground = true }.Start();
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is InvalidOperationException)
            {
            }
        }

        private void Atiende(TcpClient pCliente)
        {
            MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            ServicioAppServer servicio = new ServicioAppServer(almacen);
            try
            {
                using (pCliente)
                {
                    NetworkStream stream = pCliente.GetStream();
                    BinaryReader lector = new BinaryReader(stream);
                    while (true)
                    {
                        byte registro = lector.ReadByte();
                        // The version, mode and known-encoding records are read and thrown away,
                        // and the via record's address is skipped. So any framing version and any
                        // address are accepted, whereas a WCF net.tcp listener checks them and
                        // answers an unknown via with an EndpointNotFound fault record.
                        if (registro == 0x00) lector.ReadBytes(2);
                        else if (registro == 0x01 || registro == 0x03) lector.ReadByte();
                        else if (registro == 0x02) lector.ReadBytes(lector.Read7BitEncodedInt());
                        else if (registro == 0x0C) stream.WriteByte(0x0B);
                        else if (registro == 0x07)
                        {
                            stream.WriteByte(0x07);
                            return;
                        }
                        else if (registro == 0x06)
                        {
                            byte[] datos = lector.ReadBytes(lector.Read7BitEncodedInt());
                            Message respuesta = Despacha(servicio, encoder.ReadMessage(new ArraySegment<byte>(datos), buffers));
                            ArraySegment<byte> salida = encoder.WriteMessage(respuesta, int.MaxValue, buffers);
                            MemoryStream envio = new MemoryStream();
                            envio.WriteByte(0x06);
                            new BinaryWriter(envio).Write7BitEncodedInt(salida.Count);
                            envio.Write(salida.Array, salida.Offset, salida.Count);
                            stream.Write(envio.ToArray());
                        }
                        else return;
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
            }
        }

        private Message Despacha(ServicioAppServer pServicio, Message pPeticion)
        {
            MessageVersion version = pPeticion.Version;
            UniqueId idPeticion = pPeticion.Headers.MessageId;
            MethodInfo metodo = typeof(IAppServerService).GetMethods().First(m => m.GetCustomAttribute<OperationContractAttribute>().Action == pPeticion.Headers.Action);
            ParameterInfo[] parametros = metodo.GetParameters();
            object[] args = new object[parametros.Length];
            Message respuesta;
            using (XmlDictionaryReader lector = pPeticion.GetReaderAtBodyContents())
            {
                lector.ReadStartElement(metodo.Name, Ns);
                foreach (ParameterInfo p in parametros.Where(p => !p.IsOut))
                {
                    args[p.Position] = Serializador(Tipo(p), p.Name).ReadObject(lector);
                }
            }
            pPeticion.Close();
            try
            {
                Registra(metodo.Name + "(" + string.Join(", ", parametros.Where(p => !p.IsOut).Select(p => Texto(args[p.Position]))) + ")");
                Thread.Sleep(Retardo);
                object resultado = pServicio.Invoca(metodo, args);
                respuesta = Message.CreateMessage(version, metodo.GetCustomAttribute<OperationContractAttribute>().ReplyAction, new Cuerpo(w =>
                {
                    w.WriteStartElement(metodo.Name + "Response", Ns);
                    if (metodo.ReturnType != typeof(void))
                    {
                        Serializador(metodo.ReturnType, metodo.Name + "Result").WriteObject(w, resultado);
                    }
                    foreach (ParameterInfo p in parametros.Where(p => p.ParameterType.IsByRef))
                    {
                        Serializador(Tipo(p), p.Name).WriteObject(w, args[p.Position]);
                    }
                    w.WriteEndElement();
                }));
            }
            catch (Exception ex)
            {
                // The fault carries the exception's own message. A WCF service with default
                // settings hides this behind a generic internal-error text.
                respuesta = Message.CreateMessage(version, new FaultCode("Receiver"), ex.Message, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            respuesta.Headers.RelatesTo = idPeticion;
            return respuesta;
        }

        private void Registra(string pLinea)
        {
            lock (Llamadas)
            {
                Llamadas.Add(pLinea);
            }
            Console.WriteLine(pLinea);
        }

        private static Type Tipo(ParameterInfo p)
        {
            return p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType;
        }

        private static DataContractSerializer Serializador(Type pTipo, string pNombre)
        {
            return new DataContractSerializer(pTipo, pNombre, Ns, new[] { typeof(object[]) });
        }

        private static string Texto(object pValor)
        {
            if (pValor is object[] arreglo) return "[" + string.Join(", ", arreglo.Select(Texto)) + "]";
            if (pValor is byte[] bytes) return Convert.ToHexString(bytes);
            return pValor == null ? "null" : pValor.ToString();
        }

        private class Cuerpo : BodyWriter
        {
            private readonly Action<XmlDictionaryWriter> escribe;

            public Cuerpo(Action<XmlDictionaryWriter> pEscribe) : base(true)
            {
                escribe = pEscribe;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                escribe(writer);
            }
        }
    }
}
