using System;
using System.Runtime.InteropServices;

namespace KNmPrtsoBD
{
    // Interface para exponer las funcionalidades de los componentes de C#
    // a VB6.
    [GuidAttribute("260F5454-18AC-4D4D-A4D0-2DE581FBE50D"),ComVisibleAttribute(true)]
    public interface IKNmPrtso
    {
        /// <summary>
        /// Envía el servidor y puerto donde se encuentra el servicio
        /// </summary>
        /// <param name="valueA">Servidor</param>
        /// <param name="valueB">Puerto</param>
        void Set_Appserver(string valueA, string valueB);
        /// <summary>
        /// Realiza el login del servidor
        /// </summary>
        /// <param name="p_data_in">Datos a loguear</param>
        /// <param name="p_data_out">Respuesta del login</param>
        /// <param name="p_txtError">Mensaje de error del login</param>
        /// <returns>Código de resultado del login</returns>
        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
        /// <summary>
        /// Ejecuta un método genérico de los métodos estáticos del servidor
        /// </summary>
        /// <param name="pDataIN">Datos</param>
        /// <param name="pDataOUT">Salida</param>
        Int32 Generic(Object pDataIN, out Object pDataOUT);
        /// <summary>
        /// Busca la fecha del servidor
        /// </summary>
        /// <returns>Fecha del servidor</returns>
        System.DateTime BuscarFechaServidor();
        /// <summary>
        /// Actualiza la cantidad de entradas en la tabla de prgrama
        /// </summary>
        /// <param name="pStCodProg">Programa a actualizar</param>
        void ActualizarSalidas(string pStCodProg);
        /// <summary>
        /// Busca el accesso al programa (path) en una arreglo de programas
        /// </summary>
        /// <param name="pArrPrograma">Arreglo de programas</param>
        /// <param name="pStParams">Parámetros</param>
        /// <param name="pStTipUsua">Tipo de usuario</param>
        /// <param name="pStCodUsua">Usuario</param>
        /// <param name="pDataOUT">Datos de salida</param>
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        /// <summary>
        /// Genera el registro para entradas en consola
        /// </summary>
        /// <param name="pDataIN">Datos</param>
        /// <returns>Resultado de la generación</returns>
        Int32 GenerarRMT(Object pDataIN);
        /// <summary>
        /// Asigna el usuario y empresa
        /// </summary>
        /// <param name="pDataIN">Datos de entrada</param>
        void AsignaEmpresa(Object pDataIN);
        /// <summary>
        /// Ejecuta un Script
        /// </summary>
        /// <param name="pDataIN">Datos de entrada</param>
        /// <param name="pDataOUT">Datos de salida</param>
        /// <param name="pStError">Error</param>
        Int32 EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);
    }
}
