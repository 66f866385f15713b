using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace KNmPrtsoBD.Tests
{
    /// <summary>
    /// Arranca el AppServer de reemplazo con mono en un puerto libre de 127.0.0.1 y lo termina al final
    /// </summary>
    public class AppServerFixture : IDisposable
    {
        public readonly string Port;
        Process g_proceso;

        public AppServerFixture()
        {
            Port = PuertoLibre();
            Start();
        }

        /// <summary>
        /// Un puerto de 127.0.0.1 donde nada escucha
        /// </summary>
        public static string PuertoLibre()
        {
            TcpListener l_libre = new TcpListener(IPAddress.Loopback, 0);
            l_libre.Start();
            string l_puerto = ((IPEndPoint)l_libre.LocalEndpoint).Port.ToString();
            l_libre.Stop();
            return l_puerto;
        }

        /// <summary>
        /// Arranca el proceso y espera la línea que dice que escucha
        /// </summary>
        void Start()
        {
            string l_exe = typeof(AppServerFixture).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "AppServer").Value;
            ProcessStartInfo l_info = new ProcessStartInfo("mono", "\"" + l_exe + "\" " + Port);
            l_info.RedirectStandardOutput = true;
            g_proceso = Process.Start(l_info);
            if (g_proceso.StandardOutput.ReadLine() == null)
                throw new InvalidOperationException("El AppServer no arrancó: " + l_exe);
        }

        /// <summary>
        /// Detiene el AppServer y lo arranca de nuevo en el mismo puerto
        /// </summary>
        public void Restart()
        {
            Dispose();
            Start();
        }

        public void Dispose()
        {
            g_proceso.Kill();
            g_proceso.WaitForExit();
        }
    }
}
