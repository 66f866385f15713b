using KNmPrtsoBD;
using System;

namespace Cliente
{
    /// <summary>
    /// Programa cliente de ejemplo: se conecta al AppServer y muestra su fecha, sus proveedores y los registros de uno
    /// </summary>
    class Program
    {
        /// <summary>
        /// Uso: Cliente servidor puerto usuario clave
        /// </summary>
        static int Main(string[] args)
        {
            KNmPrtso l_com = new KNmPrtso();
            l_com.Set_Appserver(args[0], args[1]);

            object l_dataOut;
            string l_error;
            if (l_com.ProgramLogin(new object[] { args[2], args[3] }, out l_dataOut, out l_error) != 0)
            {
                Console.WriteLine("Error de login: " + l_error);
                l_com.Dispose();
                return 1;
            }

            Console.WriteLine("Fecha del servidor: " + l_com.BuscarFechaServidor());

            string l_proveedores = (string)l_com.AS_GetProviderNames();
            Console.WriteLine("Proveedores:\n" + l_proveedores);

            string l_proveedor = l_proveedores.Split('\n')[0];
            int l_registros;
            object l_params = DBNull.Value;
            object l_ownerData = "";
            object l_paquete = l_com.AS_GetRecords(l_proveedor, -1, out l_registros, 0, "", ref l_params, ref l_ownerData);
            Console.WriteLine("Registros de " + l_proveedor + " (" + l_registros + "):\n" + l_paquete);

            l_com.Dispose();
            return 0;
        }
    }
}
