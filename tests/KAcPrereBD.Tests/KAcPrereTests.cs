using KAcPrereWCF;
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KAcPrereBD.Tests
{
    /// <summary>
    /// Each test opens the stand-in server on a loopback port and calls KAcPrere as the COM client does.
    /// </summary>
    public class KAcPrereTests : IDisposable
    {
        /// <summary>
        /// Every test and DropSession use this one port, and two hosts cannot hold it at once,
        /// which is why test parallelization is disabled for the assembly.
        /// </summary>
        const int Port = 18765;
        const string User = "ana";
        const string Password = "clave";
        const string Inactividad = "El tiempo de inactividad ha sido superado";

        /// <summary>
        /// Runs before the constructor, so the service is listening when Connect logs in; Dispose
        /// must close it or the next test cannot open the same port.
        /// </summary>
        ServiceHost host = ServidorKAcPrere.Open(Port, User, Password);
        readonly KAcPrere acPrere = new KAcPrere();
        object owner = "dueño";
        object output;
        string error;

        public KAcPrereTests()
        {
            Connect();
        }

        /// <summary>
        /// Builds a new channel and logs in, as the COM client does.
        /// </summary>
        void Connect()
        {
            acPrere.Set_Appserver("localhost", Port.ToString());
            Assert.Equal(0, acPrere.ProgramLogin(new object[] { User, Password }, out output, out error));
        }

        public void Dispose()
        {
            host.Close();
        }

        /// <summary>
        /// Runs SQL through EjecutarSQL and returns its rows.
        /// </summary>
        object[] Sql(string sql, params object[] values)
        {
            Assert.Equal(0, acPrere.EjecutarSQL(new object[] { sql }.Concat(values).ToArray(), out output, out error));
            return (object[])output;
        }

        /// <summary>
        /// Reads the whole provider with AS_GetRecords.
        /// </summary>
        object ReadProvider(string ProviderName)
        {
            int recs;
            object parameters = DBNull.Value;
            return acPrere.AS_GetRecords(ProviderName, -1, out recs, 0, null, ref parameters, ref owner);
        }

        /// <summary>
        /// Drops the session: the host is closed and opened again on the same port.
        /// </summary>
        void DropSession(string password = Password)
        {
            host.Close();
            // Open keeps the existing database and only replaces the accepted login, so tables
            // survive while the client's session on the closed host is lost.
            host = ServidorKAcPrere.Open(Port, User, password);
        }

        /// <summary>
        /// Makes the server slow: a view that takes seconds to read, and the current channel
        /// timing out after half a second.
        /// </summary>
        void SlowServer()
        {
            // Counting to 10,000,000 makes any read of LENTO take seconds, longer than the
            // half-second timeout set below; IF NOT EXISTS is needed because the view stays in the
            // shared database once a test creates it.
            Sql("CREATE VIEW IF NOT EXISTS LENTO AS WITH RECURSIVE c(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM c WHERE x < 10000000) SELECT count(*) FROM c");
            // Reads KAcPrere's private field com by name, so renaming that field breaks these
            // tests.
            var channel = (IContextChannel)typeof(KAcPrere).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(acPrere);
            channel.OperationTimeout = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// Counts a table's records in the stand-in's database, once the call that timed out has ended
        /// there, without a call: Mono's server shares one encoder among sessions and can garble two
        /// replies sent at once.
        /// </summary>
        long Count(string table)
        {
            var db = (IDbConnection)typeof(ServidorKAcPrere).GetField("db", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            using (var command = db.CreateCommand())
            {
                command.CommandText = "SELECT count(*) FROM " + table;
                return (long)command.ExecuteScalar();
            }
        }

        #region Jobs

        [Fact]
        public void ProgramLogin_ReturnsUser_OrLoginError()
        {
            Assert.Equal(0, acPrere.ProgramLogin(new object[] { User, Password }, out output, out error));
            Assert.Equal(new object[] { User }, output);
            Assert.Equal(1, acPrere.ProgramLogin(new object[] { User, "mala" }, out output, out error));
            Assert.Equal("Usuario o clave no válidos", error);
        }

        [Fact]
        public void AS_GetProviderNames_ListsTables()
        {
            Sql("CREATE TABLE PROVEEDORES (id)");
            Assert.Contains("PROVEEDORES", ((string)acPrere.AS_GetProviderNames()).Split('\n'));
        }

        [Fact]
        public void AS_GetRecords_SendsParams_AndReadsWholeProvider()
        {
            Sql("CREATE TABLE LECTURA (id, nombre)");
            Sql("INSERT INTO LECTURA VALUES (1, 'uno'), (2, 'dos')");
            int recs;
            object parameters = 2;
            Assert.Equal("dos", acPrere.AS_GetRecords("LECTURA", -1, out recs, 0, "SELECT nombre FROM LECTURA WHERE id = ?", ref parameters, ref owner));
            Assert.Equal(1, recs);
            // After the call the ref parameters value is expected to come back as an empty string.
            Assert.Equal("", parameters);
            parameters = DBNull.Value;
            Assert.Equal("1\tuno\n2\tdos", acPrere.AS_GetRecords("LECTURA", -1, out recs, 0, null, ref parameters, ref owner));
            Assert.Equal(2, recs);
        }

        [Fact]
        public void AS_ApplyUpdates_ReturnsDBNull_WhenAllApplied()
        {
            Sql("CREATE TABLE APLICAR (id, nombre)");
            int errors;
            Assert.Equal(DBNull.Value, acPrere.AS_ApplyUpdates("APLICAR", "1\tuno\n2\tdos", -1, out errors, ref owner));
            Assert.Equal(0, errors);
            Assert.Equal(new object[] { "1\tuno", "2\tdos" }, Sql("SELECT * FROM APLICAR"));
            SlowServer();
            Sql("CREATE TRIGGER APLICAR_LENTO AFTER INSERT ON APLICAR BEGIN SELECT * FROM LENTO; END");
            // The trigger reads LENTO on every insert, so this update outlasts the half-second
            // timeout.
            var e = Assert.Throws<COMException>(() => acPrere.AS_ApplyUpdates("APLICAR", "3\ttres", -1, out errors, ref owner));
            Assert.StartsWith("System.TimeoutException" + Inactividad, e.Message);
            // Two earlier rows plus this one: the insert still ran once on the server although the
            // client timed out.
            Assert.Equal(3, Count("APLICAR"));
        }

        [Fact]
        public void AS_DataRequest_SendsDBNullAsEmptyString()
        {
            Sql("CREATE TABLE PEDIDOS (codigo)");
            Sql("INSERT INTO PEDIDOS VALUES ('x'), (''), ('')");
            Assert.Equal(1, acPrere.AS_DataRequest("PEDIDOS", new object[] { "x" }));
            // DBNull.Value matches only the two empty-string rows, so it must arrive as "" in
            // Data[0]; "x" matches one.
            Assert.Equal(2, acPrere.AS_DataRequest("PEDIDOS", DBNull.Value));
        }

        [Fact]
        public void AS_GetParams_GivesColumnNames()
        {
            Sql("CREATE TABLE COLUMNAS (id, nombre)");
            Assert.Equal("id\tnombre", acPrere.AS_GetParams("COLUMNAS", ref owner));
        }

        [Fact]
        public void AS_RowRequest_GivesMatchingRecord()
        {
            Sql("CREATE TABLE FILAS (id, nombre)");
            Sql("INSERT INTO FILAS VALUES (1, 'uno'), (2, 'dos')");
            Assert.Equal("2\tdos", acPrere.AS_RowRequest("FILAS", 2, 0, ref owner));
        }

        [Fact]
        public void AS_Execute_RunsCommand()
        {
            Sql("CREATE TABLE EJECUTAR (nombre)");
            object parameters = "uno";
            acPrere.AS_Execute("EJECUTAR", "INSERT INTO EJECUTAR VALUES (?)", ref parameters, ref owner);
            Assert.Equal(new object[] { "uno" }, Sql("SELECT * FROM EJECUTAR"));
        }

        [Fact]
        public void Generic_ReturnsUserAndCompany_AndSendsDBNullAsEmptyString()
        {
            acPrere.AsignaEmpresa(new object[] { "EMP01" });
            Assert.Equal(0, acPrere.Generic(new object[] { "a", 1 }, out output));
            Assert.Equal(new object[] { User, "EMP01", "a", 1 }, output);
            acPrere.Generic(DBNull.Value, out output);
            Assert.Equal(new object[] { User, "EMP01", "" }, output);
        }

        [Fact]
        public void BuscarFechaServidor_GivesNow()
        {
            Assert.InRange(acPrere.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_RecordsProgramExit()
        {
            acPrere.ActualizarSalidas("PRG01");
            // SALIDAS is shared by all tests, so the query filters on this program code and leaves
            // out the date, which varies.
            Assert.Equal(new object[] { User + "\tPRG01" }, Sql("SELECT usuario, programa FROM SALIDAS WHERE programa = ?", "PRG01"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_GivesOnePathPerProgram()
        {
            acPrere.BuscarPathProgramaArreglo(new object[] { "NOM01", "NOM02" }, "-p 1", "A", User, out output);
            var paths = (object[])output;
            Assert.Equal(2, paths.Length);
            Assert.EndsWith("NOM01.exe -p 1", (string)paths[0]);
            Assert.EndsWith("NOM02.exe -p 1", (string)paths[1]);
        }

        [Fact]
        public void GenerarRMT_ReturnsGrowingCount()
        {
            int count = acPrere.GenerarRMT(new object[] { "a", 1 });
            // RMT is shared too, so the test compares with the count the first call returned
            // instead of expecting fixed numbers.
            Assert.Equal(count + 1, acPrere.GenerarRMT(new object[] { "b" }));
        }

        [Fact]
        public void EjecutarSQL_ReturnsRows_OrDatabaseError()
        {
            Assert.Equal(new object[] { "3\tx" }, Sql("SELECT ? + 1, ?", 2, "x"));
            Assert.Equal(1, acPrere.EjecutarSQL(new object[] { "SELEC 1" }, out output, out error));
            Assert.Contains("syntax error", error);
            Sql("CREATE TABLE UNA_VEZ (id)");
            SlowServer();
            var e = Assert.Throws<COMException>(() => acPrere.EjecutarSQL(new object[] { "INSERT INTO UNA_VEZ VALUES (1); SELECT * FROM LENTO" }, out output, out error));
            // The expected prefix here has two spaces after the exception name, unlike the
            // AS_ApplyUpdates case.
            Assert.StartsWith("System.TimeoutException  " + Inactividad, e.Message);
            // One row shows the statement ran once on the server despite the timeout and was not
            // repeated.
            Assert.Equal(1, Count("UNA_VEZ"));
        }

        [Fact]
        public void Dispose_ThenCallThrows()
        {
            acPrere.Dispose();
            Assert.Throws<COMException>(() => acPrere.BuscarFechaServidor());
        }

        #endregion

        #region Rules

        [Fact]
        public void ServerFault_BecomesCOMException()
        {
            var e = Assert.Throws<COMException>(() => ReadProvider("NO_EXISTE"));
            Assert.Contains("no such table", e.Message);
        }

        [Fact]
        public void CallBeforeSet_Appserver_NamesNullReference()
        {
            var e = Assert.Throws<COMException>(() => new KAcPrere().BuscarFechaServidor());
            Assert.Contains("NullReferenceException", e.Message);
        }

        [Fact]
        public void DroppedSession_ReconnectsAndRetries()
        {
            Sql("CREATE TABLE RECONECTAR (id)");
            Sql("INSERT INTO RECONECTAR VALUES (1)");
            DropSession();
            // RECONECTAR survives the restart because the database is static; the read succeeding
            // means the library logged in again and repeated the call.
            Assert.Equal("1", ReadProvider("RECONECTAR"));
        }

        [Fact]
        public void DroppedSession_ReportedWithoutReconnect()
        {
            DropSession();
            // Unlike AS_GetRecords, these calls are expected to report the dropped session as an
            // inactivity timeout instead of reconnecting; Connect before each DropSession restores
            // a working session.
            var e = Assert.Throws<COMException>(() => acPrere.Generic(new object[] { "a" }, out output));
            Assert.StartsWith("System.TimeoutException" + Inactividad, e.Message);
            Connect();
            DropSession();
            e = Assert.Throws<COMException>(() => acPrere.BuscarFechaServidor());
            Assert.StartsWith("System.TimeoutException  " + Inactividad, e.Message);
            Connect();
            DropSession();
            e = Assert.Throws<COMException>(() => acPrere.AS_DataRequest("SALIDAS", DBNull.Value));
            Assert.Contains(Inactividad, e.Message);
            Assert.Throws<COMException>(() => acPrere.BuscarFechaServidor());
            Connect();
            DropSession();
            // After a drop, ProgramLogin is expected to return 0 with output 0 and a non-empty
            // error text rather than throw.
            Assert.Equal(0, acPrere.ProgramLogin(new object[] { User, Password }, out output, out error));
            Assert.Equal(0, output);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void Reconnect_WithRefusedLogin_ThrowsLoginError()
        {
            DropSession("otra");
            var e = Assert.Throws<COMException>(() => ReadProvider("SALIDAS"));
            Assert.Equal("Usuario o clave no válidos", e.Message);
        }

        [Fact]
        public void NonArrayInput_FailsCast()
        {
            var e = Assert.Throws<COMException>(() => acPrere.BuscarPathProgramaArreglo("NOM01", "", "A", User, out output));
            Assert.Contains("InvalidCastException", e.Message);
            // Here the InvalidCastException is expected to reach the test unwrapped, while
            // BuscarPathProgramaArreglo wraps it in a COMException.
            Assert.Throws<InvalidCastException>(() => acPrere.AS_DataRequest("SALIDAS", "x"));
        }

        #endregion
    }
}
