// Stand-in for a PayBay card terminal (the device that SdlUtils.PayBayInterface and SuhPayBayInterface drive): a TCP
// listener on loopback that takes "SALE|amount|reference" lines, approves amounts up to its card limit with a card
// reference of its own ("APPROVED|ref|amount|0"), declines the rest, and keeps every transaction it approved.
// Run alone: mono PayBayStandIn.exe <port>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PayBayStandIn
{
    public class PayBayDevice : IDisposable
    {
        public readonly List<string> Approved = new List<string>();
        public decimal CardLimit = 10000;
        readonly TcpListener mListener;

        public int Port { get { return ((IPEndPoint)mListener.LocalEndpoint).Port; } }

        public PayBayDevice(int pPort = 0)
        {
            mListener = new TcpListener(IPAddress.Loopback, pPort);
            mListener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        static void Main(string[] args)
        {
            using (PayBayDevice lDevice = new PayBayDevice(Int32.Parse(args[0])))
            {
                Console.WriteLine("PayBay card terminal stand-in on 127.0.0.1:" + lDevice.Port + ", card limit " + lDevice.CardLimit);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        void serve()
        {
            while (true)
            {
                Socket lSocket;
                try
                {
                    lSocket = mListener.AcceptSocket();
                }
                catch (Exception)
                {
                    return;
                }
                new Thread(() => talk(lSocket)) { IsBackground = true }.Start();
            }
        }

        void talk(Socket pSocket)
        {
            using (pSocket)
            {
                StringBuilder lLine = new StringBuilder();
                byte[] lByte = new byte[1];
                while (pSocket.Receive(lByte) == 1)
                {
                    if (lByte[0] != (byte)'\n')
                    {
                        lLine.Append((char)lByte[0]);
                        continue;
                    }
                    string[] lParts = lLine.ToString().Split('|');
                    lLine.Clear();
                    decimal lAmount = Decimal.Parse(lParts[1], CultureInfo.InvariantCulture);
                    string lAnswer;
                    lock (Approved)
                    {
                        if (lAmount > 0 && lAmount <= CardLimit)
                        {
                            string lRef = "PB" + (Approved.Count + 1).ToString("000000");
                            Approved.Add(lRef + "|" + lParts[0] + "|" + lParts[1]);
                            lAnswer = "APPROVED|" + lRef + "|" + lParts[1] + "|0";
                        }
                        else
                        {
                            lAnswer = "DECLINED|Amount not allowed";
                        }
                    }
                    pSocket.Send(Encoding.ASCII.GetBytes(lAnswer + "\n"));
                }
            }
        }

        public void Dispose()
        {
            mListener.Stop();
        }
    }
}
