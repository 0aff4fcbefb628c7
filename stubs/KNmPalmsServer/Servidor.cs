// Stand-in application server for KNmPalms: serves the session contract IKNmPalmsWCF over WCF
// net.tcp under Mono, on small data in an in-memory SQLite database. Not the real server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using KNmPalmsBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KNmPalmsServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class Servidor : IKNmPalmsWCF
    {
        static SqliteConnection Db;
        string usuario, empresa;

        static void Main(string[] args)
        {
            Db = new SqliteConnection("Data Source=:memory:");
            Db.Open();
            Run(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "datos.sql")));
            var host = new ServiceHost(typeof(Servidor));
            var ep = host.AddServiceEndpoint(typeof(IKNmPalmsWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://127.0.0.1:" + (args.Length > 0 ? args[0] : "8733") + "/IKNmPalmsWCF");
            foreach (var op in ep.Contract.Operations)
            {
                op.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                op.Behaviors.Add(new ConTiposConocidos(op));
            }
            host.Open();
            foreach (ChannelDispatcher despachador in host.ChannelDispatchers) despachador.ErrorHandlers.Add(new ConRelatesTo());
            Console.WriteLine("KNmPalmsServer escuchando en " + ep.Address);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Mono leaves out an operation's ServiceKnownType(object[]); this passes it on.</summary>
        class ConTiposConocidos : DataContractSerializerOperationBehavior
        {
            readonly OperationDescription op;
            public ConTiposConocidos(OperationDescription op) : base(op) { this.op = op; }
            public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
            {
                return base.CreateSerializer(type, name, ns, op.KnownTypes);
            }
        }

        /// <summary>Mono's fault reply leaves out RelatesTo, so the client never matches it to its request.</summary>
        class ConRelatesTo : IErrorHandler
        {
            public bool HandleError(Exception error) => true;

            public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
            {
                var pedido = OperationContext.Current.IncomingMessageHeaders;
                fault = Message.CreateMessage(version, FaultCode.CreateSenderFaultCode(null), error.Message, pedido.Action + "Fault");
                fault.Headers.RelatesTo = pedido.MessageId;
            }
        }

        /// <summary>Runs sql with args bound to its ? placeholders; rows as object[], NULL as null.</summary>
        static object[] Run(string sql, params object[] args)
        {
            return Run(sql, args, out _, out _);
        }

        static object[] Run(string sql, object[] args, out int cambiadas, out string[] columnas)
        {
            lock (Db)
                try
                {
                    using (var cmd = new SqliteCommand(sql, Db))
                    {
                        foreach (var a in args) cmd.Parameters.Add(new SqliteParameter { Value = a });
                        using (var r = cmd.ExecuteReader())
                        {
                            columnas = new string[r.FieldCount];
                            for (int i = 0; i < columnas.Length; i++) columnas[i] = r.GetName(i);
                            var filas = new List<object>();
                            while (r.Read())
                            {
                                var fila = new object[r.FieldCount];
                                r.GetValues(fila);
                                filas.Add(Array.ConvertAll(fila, v => v is DBNull ? null : v));
                            }
                            r.Close();
                            cambiadas = r.RecordsAffected;
                            return filas.ToArray();
                        }
                    }
                }
                catch (SqliteException e)
                {
                    throw new FaultException(e.Message);
                }
        }

        static string Tabla(string proveedor) => "\"" + proveedor.Replace("\"", "\"\"") + "\"";

        static object[] Valores(object valores) => valores == null ? new object[0] : valores as object[] ?? new[] { valores };

        static object[] Resto(object[] datos) => datos.Skip(1).ToArray();

        void Sesion()
        {
            if (usuario == null) throw new FaultException("Sesion no iniciada");
        }

        static object[] PorClave(string proveedor, object[] claves)
        {
            return Array.FindAll(Run("SELECT * FROM " + Tabla(proveedor)),
                f => Array.Exists(claves, c => Convert.ToString(c) == Convert.ToString(((object[])f)[0])));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "Usuario o clave incorrectos";
            if (Run("SELECT 1 FROM USUARIOS WHERE USUARIO = ? AND CLAVE = ?", pDataIN[0], pDataIN[1]).Length == 0) return 1;
            usuario = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion();
            var errores = new List<object>();
            foreach (object[] fila in Valores(Delta))
                try
                {
                    Run("INSERT INTO " + Tabla(ProviderName) + " VALUES (" + string.Join(",", Array.ConvertAll(fila, v => "?")) + ")", fila);
                }
                catch (FaultException e)
                {
                    errores.Add(e.Message);
                }
            ErrorCount = errores.Count;
            return ErrorCount == 0 ? null : errores.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Sesion();
            var filas = string.IsNullOrEmpty(CommandText) ? Run("SELECT * FROM " + Tabla(ProviderName)) : Run(CommandText, Params);
            if (Count >= 0 && Count < filas.Length) Array.Resize(ref filas, Count);
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            return PorClave(ProviderName, Data);
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            return string.Join(",", Array.ConvertAll(Run("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name"), f => ((object[])f)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion();
            Run("SELECT * FROM " + Tabla(ProviderName) + " LIMIT 0", new object[0], out _, out string[] columnas);
            return Array.ConvertAll(columnas, c => (object)c);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Sesion();
            var filas = PorClave(ProviderName, new[] { Row });
            return filas.Length > 0 ? filas[0] : null;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion();
            Run(CommandText, Valores(Params), out int cambiadas, out _);
            Params = cambiadas;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = Run((string)pDataIN[0], Resto(pDataIN));
            return pDataOUT.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            pDataOUT = null;
            try
            {
                pDataOUT = Run((string)pDataIN[0], Resto(pDataIN));
            }
            catch (FaultException e)
            {
                pStError = e.Message;
                return 1;
            }
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            Run("UPDATE PROGRAMAS SET SALIDAS = SALIDAS + 1 WHERE CODIGO = ?", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = Array.ConvertAll<object, object>(pArrPrograma, p =>
            {
                var filas = Run("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = ?", p);
                return filas.Length > 0 ? ((object[])filas[0])[0] + " " + pStParams : null;
            });
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            Run("INSERT INTO RMT VALUES (?, ?, ?)", empresa, usuario, pDataIN[0]);
            return Convert.ToInt32(((object[])Run("SELECT COUNT(*) FROM RMT")[0])[0]);
        }
    }
}
