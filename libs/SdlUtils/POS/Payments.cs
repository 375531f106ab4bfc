using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using SBase;
using SdlUtils.Enums;

namespace SdlUtils
{
    /// <summary>
    /// A PayBay device that the program keeps a socket open to (SdlPaymentDevices of DeviceType Socket).
    /// The device speaks lines: "SALE|amount|reference" is answered "APPROVED|card reference|amount|gratuity" or "DECLINED|reason".
    /// </summary>
    public partial class SocketConnection
    {
        public int DeviceID;
        public string IPAddress;
        public int IPPort;
        public Socket Handler;

        /// <summary>Opens a connection to each socket device (a device that does not answer keeps an unconnected socket).</summary>
        public static List<SocketConnection> ConnectAll()
        {
            List<SocketConnection> lList = new List<SocketConnection>();
            foreach (SdlPaymentDevices lDevice in SdlCache.PaymentDevices.Where(D => D.DeviceType == (int)PayBayDeviceType.Socket))
            {
                SocketConnection lConnection = new SocketConnection() { DeviceID = lDevice.PaymentDeviceID, IPAddress = lDevice.IPAddress, IPPort = lDevice.IPPort };
                lConnection.Restart();
                lList.Add(lConnection);
            }
            return lList;
        }

        /// <summary>Closes the socket and connects again.</summary>
        public void Restart()
        {
            if (Handler != null)
            {
                Handler.Close();
            }
            Handler = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                IAsyncResult lConnect = Handler.BeginConnect(IPAddress, IPPort, null, null);
                if (lConnect.AsyncWaitHandle.WaitOne(3000))
                {
                    Handler.EndConnect(lConnect);
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.E_REMOTESOCKET);
            }
        }

        /// <summary>Sends one line to the device and reads its answer line.</summary>
        public static string Exchange(Socket pHandler, string pLine)
        {
            pHandler.ReceiveTimeout = 60000;
            pHandler.Send(Encoding.ASCII.GetBytes(pLine + "\n"));
            StringBuilder lAnswer = new StringBuilder();
            byte[] lByte = new byte[1];
            while (pHandler.Receive(lByte) == 1 && lByte[0] != (byte)'\n')
            {
                lAnswer.Append((char)lByte[0]);
            }
            return lAnswer.ToString().TrimEnd('\r');
        }
    }

    /// <summary>Runs a card transaction on a PayBay device over its open socket.</summary>
    public partial class SuhPayBayInterface
    {
        public Socket Handler;

        public SuhPayBayInterface(Socket pHandler)
        {
            Handler = pHandler;
        }

        /// <summary>
        /// Connects to the device of the ID on pPort of its address (SdlPaymentDevices.IPAddress): Handler holds the open socket,
        /// or null where the device does not answer (written to the log).
        /// </summary>
        public SuhPayBayInterface(int pPaymentDeviceID, int pPort)
        {
            string lAddress = PosDb.Rows("SELECT IPAddress FROM SdlPaymentDevices WITH (NOLOCK) WHERE PaymentDeviceID=" + pPaymentDeviceID, (D, R) => D.SQLGetString(R, 0)).FirstOrDefault() ?? "";
            Socket lSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                IAsyncResult lConnect = lSocket.BeginConnect(lAddress, pPort, null, null);
                if (!lConnect.AsyncWaitHandle.WaitOne(3000))
                {
                    throw new TimeoutException("No answer from " + lAddress + ":" + pPort);
                }
                lSocket.EndConnect(lConnect);
                Handler = lSocket;
                Utils.WriteLog("PayBay device " + pPaymentDeviceID + " connected on " + lAddress + ":" + pPort, Utils.LogType.Message);
            }
            catch (Exception ex)
            {
                lSocket.Close();
                Utils.WriteLog("PayBay device " + pPaymentDeviceID + " not reached on " + lAddress + ":" + pPort + ": " + ex.Message, Utils.LogType.E_REMOTESOCKET);
            }
        }

        /// <summary>Asks the device for the line's amount; false where it declines or does not answer.</summary>
        public bool startTransaction(PayBayTransactionType pType, SdhTransaction pTran, out string pCardReference, out decimal pAmount, out decimal pGratuity)
        {
            pCardReference = "";
            pAmount = pTran.Amount;
            pGratuity = 0;
            try
            {
                string[] lAnswer = SocketConnection.Exchange(Handler, (pType == PayBayTransactionType.ePayment ? "SALE|" : "REFUND|") +
                                                                      Math.Abs(pTran.Amount).ToString("0.00", CultureInfo.InvariantCulture) + "|" + pTran.PosTabID).Split('|');
                if (lAnswer[0] != "APPROVED")
                {
                    return false;
                }
                pCardReference = lAnswer[1];
                pAmount = -Math.Abs(Decimal.Parse(lAnswer[2], CultureInfo.InvariantCulture));
                pGratuity = Decimal.Parse(lAnswer[3], CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.E_REMOTESOCKET);
                return false;
            }
        }
    }
}

namespace SdlUtils.Services
{
    /// <summary>The payment device chosen for a payment (-1 for none).</summary>
    public partial class PaymentDevice
    {
        public int DeviceID = -1;
    }

    /// <summary>Card transactions on a PayBay device reached by a connection of its own (SdlPaymentDevices.IPAddress, IPPort).</summary>
    public partial class PayBayInterface
    {
        public static int GetPaymentDeviceType(int pPaymentDeviceID)
        {
            return SdlCache.GetPaymentDeviceType(pPaymentDeviceID);
        }

        /// <summary>Runs the transaction; the card reference, or empty where the device declines or does not answer.</summary>
        public static string StartTransaction(int pPaymentDeviceID, PayBayTransactionType pType, decimal pAmount, int pActiveUserID)
        {
            SdlPaymentDevices lDevice = SdlCache.PaymentDevices.FirstOrDefault(D => D.PaymentDeviceID == pPaymentDeviceID);
            if (lDevice == null)
            {
                return "";
            }
            try
            {
                using (Socket lSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    lSocket.Connect(lDevice.IPAddress, lDevice.IPPort);
                    string[] lAnswer = SocketConnection.Exchange(lSocket, (pType == PayBayTransactionType.ePayment ? "SALE|" : "REFUND|") +
                                                                          Math.Abs(pAmount).ToString("0.00", CultureInfo.InvariantCulture) + "|" + pActiveUserID).Split('|');
                    return lAnswer[0] == "APPROVED" ? lAnswer[1] : "";
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex, Utils.LogType.E_REMOTESOCKET);
                return "";
            }
        }
    }
}
