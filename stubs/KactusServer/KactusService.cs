// Stand-in for the Kactus application server: a plain IKBiSeaumWCF service, one instance per session,
// answering from what it receives and writing one console line per call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KBiSeaumBD.ServiceReference;

namespace KactusServer
{
    public class KactusService : IKBiSeaumWCF
    {
        public string User;
        public string Company;
        public bool Ended;
        private readonly List<string> providers = new List<string>();

        private void Log(string operation)
        {
            Console.WriteLine("user={0} company={1} {2}", User, Company, operation);
        }

        private void Check(string operation)
        {
            Log(operation);
            if (User == null) throw new FaultException("Sesión no iniciada");
        }

        private void Name(string operation, string provider)
        {
            Check(operation);
            if (!providers.Contains(provider)) providers.Add(provider);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Name("AS_ApplyUpdates", ProviderName);
            ErrorCount = 0;
            OwnerData = Delta;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Name("AS_GetRecords", ProviderName);
            RecsOut = Params.Length;
            return new object[] { ProviderName, CommandText, Params };
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Name("AS_DataRequest", ProviderName);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Check("AS_GetProviderNames");
            return string.Join(",", providers);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Name("AS_GetParams", ProviderName);
            return ProviderName;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Name("AS_RowRequest", ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Name("AS_Execute", ProviderName);
            Params = CommandText;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = (string)pDataIN[0];
            bool valid = !string.IsNullOrEmpty(user) && !string.IsNullOrEmpty((string)pDataIN[1]);
            if (valid) User = user;
            Log("ProgramLogin " + user);
            pDataOUT = valid ? new object[] { user } : new object[0];
            pStError = valid ? "" : "Usuario o contraseña no válidos";
            return valid ? 0 : 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Check("Generic");
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Check("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Check("ActualizarSalidas " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Check("BuscarPathProgramaArreglo");
            pDataOUT = pArrPrograma.Concat(new object[] { pStParams, pStTipUsua, pStCodUsua }).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Check("GenerarRMT");
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Check("AsignaEmpresa");
            Company = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Check("EjecutarSQL");
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }
    }
}
