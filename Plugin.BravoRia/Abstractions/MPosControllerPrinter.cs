/*
 * Declares the receipt printer's commands over the shared MPosControllerDevices set. The example
 * calls printText, print1DBarcode, printQRCode and checkPrinterStatus between openService and
 * closeService.
 */
using System.Threading.Tasks;

namespace Plugin.BravoRia.Abstractions
{
    /// <summary>
    /// The receipt printer, as MPosDeviceFactoryImplementation.createDevice(ReceiptPrinter) gives
    /// it.
    /// </summary>
    public interface MPosControllerPrinter : MPosControllerDevices
    {
        int asbEnable(bool enable);

        /// <summary>
        /// This status is a uint, the same type that statusUpdateEvent carries, unlike the label
        /// printer's int.
        /// </summary>
        Task<uint> checkPrinterStatus();

        Task<int> printText(string data, MPosFontAttribute attribute);

        Task<int> printText(byte[] data, MPosFontAttribute attribute);

        Task<int> print1DBarcode(string data, int symbology, int width, int height, int alignment, int textPosition);

        Task<int> printQRCode(string data, int model, int alignment, int moduleSize, int eccLevel);

        Task<int> printPDF417(string data, int symbology, int alignment, int columnNumber, int rowNumber, int moduleWidth, int moduleHeight, int eccLevel);

        Task<int> printDataMatrix(string data, int alignment, int moduleSize);

        Task<int> printBitmapFile(string filePath, int width, int alignment, int brightness, bool isDithering, bool isCompress);

        Task<int> setCharacterset(int characterset);

        Task<int> setInternationalCharacterset(int internationalCharacterset);

        /// <summary>
        /// pageMode takes MPosPageMode, 0 out and 1 in; the area, direction and position setters
        /// below return their int at once rather than a task.
        /// </summary>
        Task<int> setPagemode(int pageMode);

        int setPagemodePrintArea(int x, int y, int width, int height);

        int setPagemodeDirection(int direction);

        int setPagemodePosition(int x, int y);

        Task<int> setTransaction(int transactionMode);
    }
}
