using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;

namespace PS_PagoCuenta
{
    /// <summary>
    /// Hospeda Service1 (IPedidosRestPS) con el endpoint y los ajustes de App.config hasta que se detiene el proceso.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            using (ServiceHost host = new ServiceHost(typeof(Service1)))
            {
                host.Open();
                foreach (ServiceEndpoint endpoint in host.Description.Endpoints)
                {
                    Console.WriteLine("Service1 escuchando en " + endpoint.Address);
                }
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
