/*
 * Runs the KNmPrtso client against the AppServer process that AppServerFixture starts once and
 * shares with every test in the class. Data written by one test, such as RMT rows, SALIDAS
 * counters or new users, stays in the server's in-memory database for the later tests until
 * Restart. Most tests open their own session with Conectar and read results back with Consulta.
 * Results arrive as text packets: a header line of column names, then one line per row with its
 * fields joined by |.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using Xunit;

namespace KNmPrtsoBD.Tests
{
    /// <summary>
    /// Cada prueba usa KNmPrtso como un programa cliente: Set_Appserver, ProgramLogin y luego la llamada
    /// </summary>
    public class KNmPrtsoTests : IClassFixture<AppServerFixture>
    {
        /// <summary>
        /// Shared by all tests through IClassFixture. Restart in the last test replaces the
        /// process, and with it the database.
        /// </summary>
        readonly AppServerFixture g_server;

        public KNmPrtsoTests(AppServerFixture server)
        {
            g_server = server;
        }

        /// <summary>
        /// Each call opens a new session logged in as ADMIN of company 001, and fails the test at
        /// once if the login does not return 0.
        /// </summary>
        KNmPrtso Conectar()
        {
            KNmPrtso l_com = new KNmPrtso();
            l_com.Set_Appserver("127.0.0.1", g_server.Port);
            object l_out;
            string l_error;
            Assert.Equal(0, l_com.ProgramLogin(new object[] { "ADMIN", "clave" }, out l_out, out l_error));
            return l_com;
        }

        /// <summary>
        /// Paquete de una consulta, leído por Generic
        /// </summary>
        static string Consulta(KNmPrtso pCom, string pStSQL)
        {
            object l_out;
            // Generic takes the name of a public static server method first and its arguments
            // after. The server wraps the return value in a one-element array, hence the [0].
            Assert.Equal(0, pCom.Generic(new object[] { "Consulta", pStSQL }, out l_out));
            return (string)((object[])l_out)[0];
        }

        /// <summary>
        /// Un script que tarda unos segundos en el servidor
        /// </summary>
        const string LENTO = "WITH RECURSIVE c(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM c WHERE x < 10000000) SELECT count(*) FROM c";

        /// <summary>
        /// Acorta a 300 ms el tiempo que el canal actual de pCom espera cada respuesta
        /// </summary>
        static void Acortar(KNmPrtso pCom)
        {
            // Reads KNmPrtso's private field com and treats it as a WCF channel. If the field is
            // renamed, GetField returns null and the GetValue call throws.
            object l_canal = typeof(KNmPrtso).GetField("com", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(pCom);
            ((IContextChannel)l_canal).OperationTimeout = TimeSpan.FromMilliseconds(300);
        }

        /// <summary>
        /// Espera un segundo: mientras el AppServer de reemplazo no logra responder a un canal que el
        /// cliente abortó, Mono pierde la conexión que se abra en ese momento
        /// </summary>
        static void Calmar()
        {
            Thread.Sleep(1000);
        }

        [Fact]
        public void SetAppserver_ConnectsToTheGivenServer_AndAnUnreachableOneGivesTheLoginError()
        {
            KNmPrtso l_com = new KNmPrtso();
            object l_out;
            string l_error;
            // PuertoLibre gives a port where nothing listens, so the test expects the login to
            // give 1, an out value of 0 and an error naming host and port.
            string l_muerto = AppServerFixture.PuertoLibre();
            l_com.Set_Appserver("127.0.0.1", l_muerto);
            Assert.Equal(1, l_com.ProgramLogin(new object[] { "ADMIN", "clave" }, out l_out, out l_error));
            Assert.Equal(0, l_out);
            Assert.Contains("127.0.0.1:" + l_muerto, l_error);
            // La reconexión tampoco llega al servidor
            Assert.Contains("127.0.0.1:" + l_muerto, Assert.Throws<COMException>(() => l_com.AS_GetProviderNames()).Message);

            l_com.Set_Appserver("127.0.0.1", g_server.Port);
            Assert.Equal(0, l_com.ProgramLogin(new object[] { "ADMIN", "clave" }, out l_out, out l_error));
            Assert.Equal(new object[] { "ADMIN", "001" }, l_out);
        }

        [Fact]
        public void ProgramLogin_ReturnsTheUserAndCompany_OrOneWithTheMessage()
        {
            KNmPrtso l_com = new KNmPrtso();
            l_com.Set_Appserver("127.0.0.1", g_server.Port);
            object l_out;
            string l_error;
            // In the server's data, JPEREZ with key secreto belongs to company 002.
            Assert.Equal(0, l_com.ProgramLogin(new object[] { "JPEREZ", "secreto" }, out l_out, out l_error));
            Assert.Equal(new object[] { "JPEREZ", "002" }, l_out);

            // A wrong key finds no USUARIOS row, so the server returns 1, an empty array and a
            // message that ends with the user name.
            Assert.Equal(1, l_com.ProgramLogin(new object[] { "JPEREZ", "mala" }, out l_out, out l_error));
            Assert.Empty((object[])l_out);
            Assert.Contains("JPEREZ", l_error);
        }

        [Fact]
        public void Generic_RunsTheNamedServerMethod()
        {
            // The query yields one column c holding xy, so the packet is the header c, a newline
            // and xy.
            Assert.Equal("c\nxy", Consulta(Conectar(), "SELECT 'x' || 'y' AS c"));
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServerDate()
        {
            // Client and server run on the same machine, so the one-minute margin only has to
            // cover the call's delay.
            Assert.True(Math.Abs((Conectar().BuscarFechaServidor() - DateTime.Now).TotalMinutes) < 1);
        }

        [Fact]
        public void ActualizarSalidas_CountsOneExit()
        {
            KNmPrtso l_com = Conectar();
            string l_sql = "SELECT SALIDAS FROM PROGRAMAS WHERE COD_PROG = 'PERSONAL'";
            // Reads the counter before and after, because the shared database keeps increments
            // from earlier calls. Index 1 is the first row after the header.
            int l_antes = int.Parse(Consulta(l_com, l_sql).Split('\n')[1]);
            l_com.ActualizarSalidas("PERSONAL");
            Assert.Equal(l_antes + 1, int.Parse(Consulta(l_com, l_sql).Split('\n')[1]));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsEachPathWithTheParameters()
        {
            object l_out;
            // The test expects one result per code, in input order: the path plus a space plus the
            // parameters, or an empty string for a code without a row.
            Conectar().BuscarPathProgramaArreglo(new object[] { "NOMINA", "NOEXISTE" }, "-p 1", "U", "ADMIN", out l_out);
            Assert.Equal(new object[] { "/kactus/nomina.exe -p 1", "" }, l_out);
        }

        [Fact]
        public void GenerarRMT_RecordsTheEntryUnderTheSessionUser()
        {
            KNmPrtso l_com = Conectar();
            // The server stores the arguments joined by |, so { "consola", 7 } becomes DATO
            // consola|7. The packet does no escaping, so in the expected row DATO reads as two
            // fields.
            int l_id = l_com.GenerarRMT(new object[] { "consola", 7 });
            Assert.Equal("COD_USUA|COD_EMPR|DATO\nADMIN|001|consola|7", Consulta(l_com, "SELECT COD_USUA, COD_EMPR, DATO FROM RMT WHERE ID = " + l_id));
        }

        [Fact]
        public void AsignaEmpresa_ChangesTheSessionUserAndCompany()
        {
            KNmPrtso l_com = Conectar();
            // Changes only the user and company held by this session. GenerarRMT then records them
            // without a new login.
            l_com.AsignaEmpresa(new object[] { "JPEREZ", "099" });
            int l_id = l_com.GenerarRMT(new object[] { "x" });
            Assert.Equal("COD_USUA|COD_EMPR\nJPEREZ|099", Consulta(l_com, "SELECT COD_USUA, COD_EMPR FROM RMT WHERE ID = " + l_id));
        }

        [Fact]
        public void EjecutarSQL_ReturnsTheRowsAndChanges_OrOneWithTheError()
        {
            KNmPrtso l_com = Conectar();
            object l_out;
            string l_error;
            // The UPDATE touches both USUARIOS rows, so the expected change count is 2. The packet
            // holds only the SELECT's rows.
            Assert.Equal(0, l_com.EjecutarSQL(new object[] { "UPDATE USUARIOS SET CLAVE = CLAVE; SELECT COD_USUA FROM USUARIOS WHERE COD_EMPR = '002'" }, out l_out, out l_error));
            Assert.Equal(new object[] { "COD_USUA\nJPEREZ", 2 }, l_out);

            // The server catches the SqliteException and returns 1 with its message instead of a
            // fault.
            Assert.Equal(1, l_com.EjecutarSQL(new object[] { "SELEC 1" }, out l_out, out l_error));
            Assert.Empty((object[])l_out);
            Assert.Contains("syntax error", l_error);

            // Un script que pasa el tiempo de espera del cliente corre una sola vez
            KNmPrtso l_otro = Conectar();
            // A new GUID makes this DATO unique in the shared database, so the count can only come
            // from this call.
            string l_dato = Guid.NewGuid().ToString("N");
            Acortar(l_com);
            // LENTO keeps the server busy past the 300 ms wait, so the client gives up with a
            // COMException. The INSERT before it has already run.
            Assert.Throws<COMException>(() => l_com.EjecutarSQL(new object[] { "INSERT INTO RMT (DATO) VALUES ('" + l_dato + "'); " + LENTO }, out l_out, out l_error));
            Assert.Equal("n\n1", Consulta(l_otro, "SELECT count(*) AS n FROM RMT WHERE DATO = '" + l_dato + "'"));
            Calmar();
        }

        [Fact]
        public void AS_GetRecords_RunsTheCommandWithItsParams()
        {
            int l_recs;
            // The single value binds to @p0. The test expects Params to come back as an empty
            // string and OwnerData to be unchanged.
            object l_params = new object[] { "002" };
            object l_owner = "dueño";
            object l_result = Conectar().AS_GetRecords("USUARIOS", -1, out l_recs, 0, "SELECT COD_USUA FROM USUARIOS WHERE COD_EMPR = @p0", ref l_params, ref l_owner);
            Assert.Equal("COD_USUA\nJPEREZ", l_result);
            Assert.Equal(1, l_recs);
            Assert.Equal("", l_params);
            Assert.Equal("dueño", l_owner);
        }

        [Fact]
        public void AS_ApplyUpdates_InsertsTheDeltaAndReturnsNullWithoutErrors()
        {
            KNmPrtso l_com = Conectar();
            string l_codigo = Guid.NewGuid().ToString("N");
            int l_errores;
            object l_owner = "dueño";
            // With no failed rows the server returns null, which the test expects to arrive as
            // DBNull.Value, and ErrorCount is 0.
            Assert.Equal(DBNull.Value, l_com.AS_ApplyUpdates("PROGRAMAS", "COD_PROG|PATH\n" + l_codigo + "|/a.exe", -1, out l_errores, ref l_owner));
            Assert.Equal(0, l_errores);
            Assert.Equal("PATH\n/a.exe", Consulta(l_com, "SELECT PATH FROM PROGRAMAS WHERE COD_PROG = '" + l_codigo + "'"));

            // Con el servidor ocupado pasa el tiempo de espera del cliente, y el delta no se aplica otra vez
            KNmPrtso l_otro = Conectar();
            object l_out;
            string l_error;
            // Another session runs LENTO and holds the server's database lock. The 200 ms sleep
            // lets it start before the update is sent.
            Thread l_ocupado = new Thread(() => l_otro.EjecutarSQL(new object[] { LENTO }, out l_out, out l_error));
            l_ocupado.Start();
            Thread.Sleep(200);
            l_codigo = Guid.NewGuid().ToString("N");
            Acortar(l_com);
            // The insert waits for that lock longer than 300 ms, so the client fails. The final
            // query expects exactly one row for the new code.
            Assert.Throws<COMException>(() => l_com.AS_ApplyUpdates("PROGRAMAS", "COD_PROG|PATH\n" + l_codigo + "|/a.exe", -1, out l_errores, ref l_owner));
            l_ocupado.Join();
            Calmar();
            Assert.Equal("PATH\n/a.exe", Consulta(l_otro, "SELECT PATH FROM PROGRAMAS WHERE COD_PROG = '" + l_codigo + "'"));
        }

        [Fact]
        public void AS_DataRequest_ReturnsTheRowsOfTheRequest()
        {
            // Data is a column and a value, and the server returns the rows where that column
            // equals the value.
            Assert.Equal("COD_USUA|CLAVE|COD_EMPR\nADMIN|clave|001", Conectar().AS_DataRequest("USUARIOS", new object[] { "COD_EMPR", "001" }));
        }

        [Fact]
        public void AS_GetProviderNames_ListsTheProviders()
        {
            Assert.Equal("PROGRAMAS\nRMT\nUSUARIOS", Conectar().AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetParams_ReturnsTheProviderColumns()
        {
            object l_owner = "dueño";
            Assert.Equal("COD_PROG|PATH|SALIDAS", Conectar().AS_GetParams("PROGRAMAS", ref l_owner));
        }

        [Fact]
        public void AS_RowRequest_ReturnsTheRequestedRow()
        {
            object l_owner = "dueño";
            // The row is looked up by the table's first column. StartsWith skips SALIDAS, which
            // other tests change.
            Assert.StartsWith("COD_PROG|PATH|SALIDAS\nNOMINA|/kactus/nomina.exe|", (string)Conectar().AS_RowRequest("PROGRAMAS", "NOMINA", 0, ref l_owner));
        }

        [Fact]
        public void AS_Execute_RunsTheCommandAndReturnsTheChangesInOwnerData()
        {
            object l_params = "REPORTES";
            object l_owner = "dueño";
            // The value in Params binds to @p0, and the changed-row count, 1 for REPORTES, comes
            // back in OwnerData.
            Conectar().AS_Execute("PROGRAMAS", "UPDATE PROGRAMAS SET PATH = PATH WHERE COD_PROG = @p0", ref l_params, ref l_owner);
            Assert.Equal(1, l_owner);
        }

        [Fact]
        public void Dispose_ReleasesTheConnection()
        {
            KNmPrtso l_com = Conectar();
            l_com.Dispose();
            // After Dispose the test expects calls to fail with a COMException rather than
            // reconnect.
            Assert.Throws<COMException>(() => l_com.BuscarFechaServidor());
        }

        [Fact]
        public void ServerFaults_ReachTheCallerAsComExceptionsWithTheServerMessage()
        {
            KNmPrtso l_com = Conectar();
            object l_out;
            object l_owner = "";
            // Each server exception becomes a fault carrying its message, which the client raises
            // as a COMException. The SQLite error is wrapped in longer text, hence Contains.
            Assert.Equal("Programa desconocido: NOEXISTE", Assert.Throws<COMException>(() => l_com.ActualizarSalidas("NOEXISTE")).Message);
            Assert.Equal("Método desconocido: NoExiste", Assert.Throws<COMException>(() => l_com.Generic(new object[] { "NoExiste" }, out l_out)).Message);
            Assert.Contains("no such table: NADA", Assert.Throws<COMException>(() => l_com.AS_GetParams("NADA", ref l_owner)).Message);
        }

        [Fact]
        public void ACallBeforeSetAppserver_RaisesComException()
        {
            Assert.Throws<COMException>(() => new KNmPrtso().AS_GetProviderNames());
        }

        [Fact]
        public void NullDataAndParams_GoOutAsOneEmptyString()
        {
            KNmPrtso l_com = Conectar();
            int l_recs;
            // DBNull.Value is expected to go out as one empty string, which the server reads as no
            // parameters in AS_GetRecords and as no filter in AS_DataRequest.
            object l_params = DBNull.Value;
            object l_owner = "dueño";
            Assert.Equal("COD_USUA\nADMIN\nJPEREZ", l_com.AS_GetRecords("USUARIOS", -1, out l_recs, 0, "SELECT COD_USUA FROM USUARIOS ORDER BY 1", ref l_params, ref l_owner));
            Assert.Equal("COD_USUA|CLAVE|COD_EMPR\nADMIN|clave|001\nJPEREZ|secreto|002", l_com.AS_DataRequest("USUARIOS", DBNull.Value));
        }

        [Fact]
        public void AfterTheServerRestarts_ARetryingCallReconnectsAndLogsInAgain()
        {
            KNmPrtso l_admin = Conectar();
            KNmPrtso l_nuevo = Conectar();
            object l_out;
            string l_error;
            // NUEVO exists only in this process's database, so it can log in now but not after the
            // restart.
            l_nuevo.EjecutarSQL(new object[] { "INSERT INTO USUARIOS VALUES ('NUEVO', 'n', '003')" }, out l_out, out l_error);
            Assert.Equal(0, l_nuevo.ProgramLogin(new object[] { "NUEVO", "n" }, out l_out, out l_error));

            // Kills the server and starts it again on the same port, dropping every session and
            // rebuilding the database from its script.
            g_server.Restart();

            // l_admin is expected to reconnect and log in again as ADMIN by itself. The RMT row
            // recorded under ADMIN confirms this.
            Assert.Equal("PROGRAMAS\nRMT\nUSUARIOS", l_admin.AS_GetProviderNames());
            int l_id = l_admin.GenerarRMT(new object[] { "otra vez" });
            Assert.Equal("COD_USUA\nADMIN", Consulta(l_admin, "SELECT COD_USUA FROM RMT WHERE ID = " + l_id));
            // La base se crea de nuevo al arrancar, así que el usuario agregado ya no existe
            Assert.Contains("NUEVO", Assert.Throws<COMException>(() => l_nuevo.AS_GetProviderNames()).Message);
        }
    }
}
