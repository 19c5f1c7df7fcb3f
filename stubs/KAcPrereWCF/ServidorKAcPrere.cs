// Stand-in for the application server that KAcPrere calls. The real one is a whole business
// application server and is not rebuilt here: this console program implements the WCF contract of
// src/ServiceReference over one in-memory SQLite database, so the library's calls can run.
// A "data packet" is a string: one line per record, values separated by tabs.
using KAcPrereBD.ServiceReference;
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;

namespace KAcPrereWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorKAcPrere : IKAcPrereWCF
    {
        #region Estado

        /// <summary>
        /// One database for all sessions, so it outlives a dropped session.
        /// </summary>
        static SqliteConnection db;
        static string g_user;
        static string g_password;

        string user;
        object company;

        #endregion

        #region Inicio

        /// <summary>
        /// Start: KAcPrereWCF.exe port user password. Runs until it is ended.
        /// </summary>
        public static void Main(string[] args)
        {
            Open(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine("Escuchando en net.tcp://localhost:{0}/IKAcPrereWCF", args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens the service at net.tcp://localhost:{port}/IKAcPrereWCF, accepting the given login.
        /// The database is created by the first call and kept by later ones.
        /// </summary>
        public static ServiceHost Open(int port, string user, string password)
        {
            if (db == null)
            {
                db = new SqliteConnection("Data Source=:memory:");
                db.Open();
                Command("CREATE TABLE SALIDAS (usuario, programa, fecha)").ExecuteNonQuery();
                Command("CREATE TABLE RMT (datos)").ExecuteNonQuery();
            }
            g_user = user;
            g_password = password;
            var host = new ServiceHost(typeof(ServidorKAcPrere));
            host.AddServiceEndpoint(typeof(IKAcPrereWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/IKAcPrereWCF");
            host.Open();
            return host;
        }

        #endregion

        #region Base de datos

        static SqliteCommand Command(string sql, params object[] values)
        {
            var command = new SqliteCommand(sql, db);
            foreach (var value in values)
                command.Parameters.Add(new SqliteParameter { Value = value });
            return command;
        }

        /// <summary>
        /// Reads at most count records (-1 reads all), each as one line of tab-separated values.
        /// </summary>
        static List<string> Read(SqliteCommand command, int count = -1)
        {
            var rows = new List<string>();
            using (var reader = command.ExecuteReader())
            {
                while (rows.Count != count && reader.Read())
                {
                    var values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    rows.Add(string.Join("\t", values));
                }
            }
            return rows;
        }

        static string[] Columns(string ProviderName)
        {
            using (var reader = Command("SELECT * FROM " + ProviderName).ExecuteReader())
                return Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
        }

        /// <summary>
        /// Selects from the provider's records whose first column equals the value.
        /// </summary>
        static SqliteCommand ByFirstColumn(string select, string ProviderName, object value)
        {
            return Command("SELECT " + select + " FROM " + ProviderName + " WHERE " + Columns(ProviderName)[0] + " = ?", value);
        }

        #endregion

        #region IAppServer

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ErrorCount = 0;
            var failed = new List<string>();
            foreach (var record in Convert.ToString(Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var values = record.Split('\t');
                try
                {
                    Command("INSERT INTO " + ProviderName + " VALUES (" + string.Join(", ", values.Select(v => "?")) + ")", values).ExecuteNonQuery();
                }
                catch (SqliteException)
                {
                    failed.Add(record);
                    if (++ErrorCount > MaxErrors && MaxErrors != -1)
                        break;
                }
            }
            return failed.Count == 0 ? null : string.Join("\n", failed);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            var sql = CommandText == "" ? "SELECT * FROM " + ProviderName : CommandText;
            var rows = Read(Command(sql, Params ?? new object[0]), Count);
            RecsOut = rows.Count;
            return string.Join("\n", rows);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Convert.ToInt32(ByFirstColumn("COUNT(*)", ProviderName, Data[0]).ExecuteScalar());
        }

        public object AS_GetProviderNames()
        {
            return string.Join("\n", Read(Command("SELECT name FROM sqlite_master WHERE type = 'table'")));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return string.Join("\t", Columns(ProviderName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return string.Join("\n", Read(ByFirstColumn("*", ProviderName, Row)));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Command(CommandText, Params == null ? new object[0] : new[] { Params }).ExecuteNonQuery();
        }

        #endregion

        #region IKAcPrere

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (Convert.ToString(pDataIN[0]) == g_user && Convert.ToString(pDataIN[1]) == g_password)
            {
                user = g_user;
                pDataOUT = new object[] { user };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o clave no válidos";
            return 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Command("INSERT INTO SALIDAS VALUES (?, ?, ?)", user, pStCodProg, DateTime.Now).ExecuteNonQuery();
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            var folder = Path.GetDirectoryName(typeof(ServidorKAcPrere).Assembly.Location);
            pDataOUT = pArrPrograma.Select(codigo => (object)(Path.Combine(folder, codigo + ".exe") + " " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Command("INSERT INTO RMT VALUES (?)", string.Join("\t", pDataIN)).ExecuteNonQuery();
            return Convert.ToInt32(Command("SELECT COUNT(*) FROM RMT").ExecuteScalar());
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            company = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = Read(Command(Convert.ToString(pDataIN[0]), pDataIN.Skip(1).ToArray())).ToArray<object>();
                pStError = "";
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return 1;
            }
        }

        #endregion
    }
}
