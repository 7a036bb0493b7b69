// Stands in for Google's Measurement Protocol endpoint: serves it on the loopback address:port given on the command line.
using System;
using System.Threading;

namespace MeasurementEndpoint
{
    public static class Program
    {
        /// <summary>
        /// Usage: MeasurementEndpoint [127.0.0.1:8787]. Runs until the process is stopped.
        /// </summary>
        public static int Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "127.0.0.1:8787";
            using var endpoint = new MeasurementEndpointServer($"http://{address}/", Console.Out);
            endpoint.Start();
            Console.WriteLine($"Measurement Protocol stand-in listening on http://{address}/ (POST /mp/collect, /debug/mp/collect)");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
