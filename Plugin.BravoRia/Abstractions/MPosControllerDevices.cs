using System;
using System.Threading.Tasks;

namespace Plugin.BravoRia.Abstractions
{
    /// <summary>
    /// What every printer offers: choose the port and command mode, open, close and send raw
    /// bytes. Results are the MPosResultCodes values.
    /// </summary>
    public interface MPosControllerDevices
    {
        /// <summary>
        /// Raised with the printer status read by checkPrinterStatus (and, on the receipt
        /// printer, by the automatic status reports that asbEnable turns on).
        /// </summary>
        event Action<uint> statusUpdateEvent;

        /// <summary>
        /// When subscribed, directIO reads one reply after its write and passes it here.
        /// </summary>
        event Action<byte[]> dataEvent;

        int selectInterface(int interfaceType, string address);

        int selectCommandMode(int commandMode);

        Task<int> openService(uint timeout = 3);

        Task<int> closeService(uint closeTimeout = 0);

        bool isOpen();

        Task<int> directIO(byte[] data);
    }
}
