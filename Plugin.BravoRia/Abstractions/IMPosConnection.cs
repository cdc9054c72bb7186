using System.Threading.Tasks;

namespace Plugin.BravoRia.Abstractions
{
    /// <summary>
    /// One link to a printer (or to the hub it sits behind), as MPosConnectionImplementation
    /// offers it to the printers. Timeouts are in seconds.
    /// </summary>
    public interface IMPosConnection
    {
        MPosCommandMode CommandMode { get; set; }

        /// <summary>
        /// While true, writes are kept in the stored buffer instead of being sent.
        /// </summary>
        bool PageModeInOut { get; set; }

        /// <summary>
        /// While true, writes are kept in the stored buffer instead of being sent.
        /// </summary>
        bool TransactionModeInOut { get; set; }

        Task<bool> openAsync(uint timeout = 3);

        Task<bool> closeAsync(uint timeout = 3);

        Task<byte[]> readAsync(uint timeout = 3);

        Task<int> writeAsync(byte[] data, uint timeout = 3, bool isStatusCmd = false);

        void setBufferStored(byte[] data, bool addHeader = true);

        byte[] getBufferStored();

        void clearBufferStored();

        byte[] dataCombine(byte[] src1, byte[] src2, byte[] src3 = null);
    }

    public interface IMPosConnectionBuilder
    {
        IMPosConnection Build(MPosInterfaceType connectionType, string connectionString, int deviceId = -1);
    }

    public interface IMPosDeviceFactory
    {
        MPosControllerDevices createDevice(MPosDeviceType deviceType);
    }
}
