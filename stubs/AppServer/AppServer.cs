// Stand-in for the application server behind IKBpMztemWCF: it computes each answer from its input,
// with an in-memory SQLite database seeded from datos.sql. Only FaultException leaves it, and
// object-typed values travel as text or numbers (see ../shared/DESIGN.md).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Mono.Data.Sqlite;
using KBpMztemBD.ServiceReference;

namespace AppServer
{
    /// <summary>
    /// Servicio de una sesion: guarda el usuario que inicio sesion y la empresa asignada.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servidor : IKBpMztemWCF
    {
        static readonly object bloqueo = new object();
        static SqliteConnection db;
        string usuario;
        string empresa;

        /// <summary>
        /// Abre el host en net.tcp://localhost:puerto/IKBpMztemWCF, creando antes la base de datos.
        /// </summary>
        public static ServiceHost Abrir(string puerto)
        {
            lock (bloqueo)
            {
                if (db == null)
                {
                    db = new SqliteConnection("Data Source=:memory:");
                    db.Open();
                    Ejecutar(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "datos.sql")));
                }
            }
            ServiceHost host = new ServiceHost(typeof(Servidor));
            host.AddServiceEndpoint(typeof(IKBpMztemWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + puerto + "/IKBpMztemWCF");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            ServiceHost host = Abrir(args[0]);
            Console.WriteLine("Escuchando en net.tcp://localhost:" + args[0] + "/IKBpMztemWCF (Enter termina)");
            Console.ReadLine();
            host.Close();
        }

        #region Base de datos
        /// <summary>
        /// Corre sql con sus valores como @p0, @p1... bajo el candado; un error sale como FaultException.
        /// </summary>
        static T Base<T>(string sql, object[] valores, Func<SqliteCommand, T> uso)
        {
            lock (bloqueo)
            {
                try
                {
                    using (SqliteCommand cmd = new SqliteCommand(sql, db))
                    {
                        for (int i = 0; i < valores.Length; i++)
                        {
                            cmd.Parameters.AddWithValue("@p" + i, valores[i]);
                        }
                        return uso(cmd);
                    }
                }
                catch (Exception ex)
                {
                    throw new FaultException(ex.Message);
                }
            }
        }

        /// <summary>
        /// Lee a lo sumo max filas (todas si es negativo), cada una con sus valores unidos por '|'.
        /// </summary>
        static List<string> Filas(string sql, int max, params object[] valores)
        {
            return Base(sql, valores, cmd =>
            {
                List<string> filas = new List<string>();
                using (SqliteDataReader r = cmd.ExecuteReader())
                {
                    while ((max < 0 || filas.Count < max) && r.Read())
                    {
                        object[] v = new object[r.FieldCount];
                        r.GetValues(v);
                        filas.Add(string.Join("|", v));
                    }
                }
                return filas;
            });
        }

        static int Ejecutar(string sql, params object[] valores)
        {
            return Base(sql, valores, cmd => cmd.ExecuteNonQuery());
        }

        void Sesion()
        {
            if (usuario == null)
            {
                throw new FaultException("Sesion no iniciada");
            }
        }
        #endregion

        #region IKBpMztemWCF
        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            List<string> filas = Filas("SELECT USUARIO, NOMBRE FROM USUARIOS WHERE USUARIO = @p0 AND CLAVE = @p1", 1, pDataIN[0], pDataIN[1]);
            if (filas.Count == 0)
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave incorrectos";
                return 1;
            }
            pDataOUT = filas[0].Split('|').ToArray<object>();
            usuario = (string)pDataOUT[0];
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            Ejecutar("INSERT INTO SALIDAS (PROGRAMA, USUARIO) VALUES (@p0, @p1)", pStCodProg, usuario);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pArrPrograma.Select(p => (object)(Filas("SELECT RUTA FROM PROGRAMAS WHERE CODIGO = @p0", 1, p).FirstOrDefault() ?? "")).ToArray();
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            lock (bloqueo)
            {
                Ejecutar("INSERT INTO RMT (EMPRESA, DATOS) VALUES (@p0, @p1)", empresa, string.Join("|", pDataIN));
                return int.Parse(Filas("SELECT last_insert_rowid()", 1)[0]);
            }
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            try
            {
                pDataOUT = Filas(Convert.ToString(pDataIN[0]), -1).ToArray<object>();
                pStError = "";
                return 0;
            }
            catch (FaultException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }
        #endregion

        #region MIDAS: cada proveedor es una tabla
        public object AS_GetProviderNames()
        {
            Sesion();
            return string.Join(";", Filas("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", -1));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Sesion();
            List<string> filas = Filas(CommandText == "" ? "SELECT * FROM " + ProviderName : CommandText, Count);
            RecsOut = filas.Count;
            return string.Join("\n", filas);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion();
            List<string> errores = new List<string>();
            foreach (string fila in Convert.ToString(Delta).Split('\n'))
            {
                string[] v = fila.Split('|');
                try
                {
                    Ejecutar("INSERT INTO " + ProviderName + " VALUES (" + string.Join(", ", v.Select((x, i) => "@p" + i)) + ")", v);
                }
                catch (FaultException ex)
                {
                    errores.Add(ex.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : string.Join("\n", errores);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion();
            Params = Ejecutar(CommandText);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion();
            return string.Join(";", Filas("PRAGMA table_info(" + ProviderName + ")", -1).Select(f => f.Split('|')[1]));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Sesion();
            return Filas("SELECT * FROM " + ProviderName + " WHERE rowid = @p0", 1, Row).FirstOrDefault() ?? "";
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            return string.Join("|", Data);
        }
        #endregion
    }
}
