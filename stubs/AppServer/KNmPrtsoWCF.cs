// Stand-in AppServer: a plain WCF service for the contract IKNmPrtsoWCF, so that the library's calls
// reach a server. It answers from its input and from a small SQLite database in memory.
using KNmPrtsoBD.ServiceReference;
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel;
using System.Text;

namespace AppServer
{
    /// <summary>
    /// Servicio de reemplazo del AppServer. Cada sesión guarda su usuario y empresa.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KNmPrtsoWCF : IKNmPrtsoWCF
    {
        /// <summary>
        /// Conexión única del proceso, usada bajo bloqueo
        /// </summary>
        public static SqliteConnection g_db;

        string g_usuario, g_empresa;

        /// <summary>
        /// Ejecuta un SQL con los valores como @p0, @p1, ... y arma el paquete de las filas que devuelve:
        /// la primera línea lleva los nombres de las columnas, luego una línea por fila con los campos unidos por |
        /// </summary>
        /// <param name="pStSQL">SQL a ejecutar</param>
        /// <param name="pValores">Valores de los parámetros</param>
        /// <param name="pCount">Máximo de filas (menor que 0: todas)</param>
        /// <param name="pFilas">Filas del paquete</param>
        /// <param name="pCambios">Filas modificadas</param>
        /// <returns>Paquete</returns>
        static string Paquete(string pStSQL, object[] pValores, int pCount, out int pFilas, out int pCambios)
        {
            lock (g_db)
            {
                using (SqliteCommand l_cmd = new SqliteCommand(pStSQL, g_db))
                {
                    for (int i = 0; pValores != null && i < pValores.Length; i++)
                        l_cmd.Parameters.AddWithValue("@p" + i, pValores[i]);

                    using (SqliteDataReader l_reader = l_cmd.ExecuteReader())
                    {
                        string[] l_nombres = new string[l_reader.FieldCount];
                        for (int i = 0; i < l_nombres.Length; i++)
                            l_nombres[i] = l_reader.GetName(i);
                        StringBuilder l_paquete = new StringBuilder(String.Join("|", l_nombres));

                        pFilas = 0;
                        while ((pCount < 0 || pFilas < pCount) && l_reader.Read())
                        {
                            object[] l_campos = new object[l_reader.FieldCount];
                            l_reader.GetValues(l_campos);
                            l_paquete.Append("\n").Append(String.Join("|", l_campos));
                            pFilas++;
                        }
                        // Ejecuta el resto del script
                        while (l_reader.NextResult()) { }
                        pCambios = l_reader.RecordsAffected;
                        return l_paquete.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Ejecuta una consulta y devuelve su paquete
        /// </summary>
        /// <param name="pStSQL">Consulta</param>
        /// <returns>Paquete de todas las filas</returns>
        public static string Consulta(string pStSQL)
        {
            int l_filas, l_cambios;
            return Paquete(pStSQL, null, -1, out l_filas, out l_cambios);
        }

        /// <summary>
        /// Nombre de un proveedor (tabla) o columna como identificador de SQL
        /// </summary>
        static string Identificador(object pNombre)
        {
            return "\"" + Convert.ToString(pNombre).Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Columnas de la tabla del proveedor; una tabla desconocida es un error
        /// </summary>
        static string[] Columnas(string ProviderName)
        {
            return Consulta("SELECT * FROM " + Identificador(ProviderName) + " LIMIT 0").Split('|');
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            int l_filas, l_cambios;
            string[] l_lineas = Paquete("SELECT COD_USUA, COD_EMPR FROM USUARIOS WHERE COD_USUA = @p0 AND CLAVE = @p1",
                                        pDataIN, -1, out l_filas, out l_cambios).Split('\n');
            if (l_filas == 0)
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave no válidos: " + pDataIN[0];
                return 1;
            }
            string[] l_campos = l_lineas[1].Split('|');
            g_usuario = l_campos[0];
            g_empresa = l_campos[1];
            pDataOUT = new object[] { g_usuario, g_empresa };
            pStError = "";
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            g_usuario = Convert.ToString(pDataIN[0]);
            g_empresa = Convert.ToString(pDataIN[1]);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            MethodInfo l_metodo = typeof(KNmPrtsoWCF).GetMethod(Convert.ToString(pDataIN[0]), BindingFlags.Public | BindingFlags.Static);
            if (l_metodo == null)
                throw new Exception("Método desconocido: " + pDataIN[0]);

            ParameterInfo[] l_parametros = l_metodo.GetParameters();
            object[] l_args = new object[l_parametros.Length];
            for (int i = 0; i < l_args.Length; i++)
                l_args[i] = Convert.ChangeType(pDataIN[i + 1], l_parametros[i].ParameterType);
            try
            {
                pDataOUT = new object[] { l_metodo.Invoke(null, l_args) };
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            int l_filas, l_cambios;
            Paquete("UPDATE PROGRAMAS SET SALIDAS = SALIDAS + 1 WHERE COD_PROG = @p0", new object[] { pStCodProg }, -1, out l_filas, out l_cambios);
            if (l_cambios == 0)
                throw new Exception("Programa desconocido: " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
            {
                int l_filas, l_cambios;
                string[] l_lineas = Paquete("SELECT PATH FROM PROGRAMAS WHERE COD_PROG = @p0", new object[] { pArrPrograma[i] }, -1, out l_filas, out l_cambios).Split('\n');
                pDataOUT[i] = l_filas == 0 ? "" : l_lineas[1] + " " + pStParams;
            }
        }

        public int GenerarRMT(object[] pDataIN)
        {
            int l_filas, l_cambios;
            string[] l_lineas = Paquete("INSERT INTO RMT (COD_USUA, COD_EMPR, DATO) VALUES (@p0, @p1, @p2); SELECT last_insert_rowid()",
                                        new object[] { g_usuario, g_empresa, String.Join("|", pDataIN) }, -1, out l_filas, out l_cambios).Split('\n');
            return Convert.ToInt32(l_lineas[1]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                int l_filas, l_cambios;
                string l_paquete = Paquete(Convert.ToString(pDataIN[0]), null, -1, out l_filas, out l_cambios);
                pDataOUT = new object[] { l_paquete, l_cambios };
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            return Consulta("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name").Substring("name\n".Length);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return String.Join("|", Columnas(ProviderName));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            int l_cambios;
            if (CommandText == "")
                CommandText = "SELECT * FROM " + Identificador(ProviderName);
            object[] l_valores = Params.Length == 1 && "".Equals(Params[0]) ? null : Params;
            return Paquete(CommandText, l_valores, Count, out RecsOut, out l_cambios);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return AS_DataRequest(ProviderName, new object[] { Columnas(ProviderName)[0], Row });
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            int l_filas, l_cambios;
            string l_sql = "SELECT * FROM " + Identificador(ProviderName);
            if (Data.Length == 1 && "".Equals(Data[0]))
                return Paquete(l_sql, null, -1, out l_filas, out l_cambios);
            return Paquete(l_sql + " WHERE " + Identificador(Data[0]) + " = @p0", new object[] { Data[1] }, -1, out l_filas, out l_cambios);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            string[] l_lineas = Convert.ToString(Delta).Split('\n');
            string[] l_columnas = l_lineas[0].Split('|');
            string[] l_valores = new string[l_columnas.Length];
            for (int i = 0; i < l_columnas.Length; i++)
            {
                l_valores[i] = "@p" + i;
                l_columnas[i] = Identificador(l_columnas[i]);
            }
            string l_sql = "INSERT INTO " + Identificador(ProviderName) + " (" + String.Join(", ", l_columnas) + ") VALUES (" + String.Join(", ", l_valores) + ")";

            List<string> l_errores = new List<string>();
            for (int i = 1; i < l_lineas.Length; i++)
            {
                try
                {
                    int l_filas, l_cambios;
                    Paquete(l_sql, l_lineas[i].Split('|'), -1, out l_filas, out l_cambios);
                }
                catch (Exception ex)
                {
                    l_errores.Add(ex.Message.Replace("\n", " "));
                }
            }
            ErrorCount = l_errores.Count;
            return ErrorCount == 0 ? null : String.Join("\n", l_errores);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            int l_filas, l_cambios;
            Paquete(CommandText, new object[] { Params }, -1, out l_filas, out l_cambios);
            OwnerData = l_cambios;
        }
    }
}
