// Stand-in for the Kactus application server: serves IKBiSeaumWCF on 127.0.0.1 at the port given.
using System;
using System.Threading;

namespace KactusServer
{
    public class Program
    {
        public static void Main(string[] args)
        {
            new KactusHost(int.Parse(args[0])).Start();
            Console.WriteLine("Kactus (stand-in) listening on net.tcp://127.0.0.1:" + args[0] + "/IKBiSeaumWCF");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
