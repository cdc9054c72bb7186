/*
 * Declares the label printer's commands on top of the shared open, close and directIO set of
 * MPosControllerDevices. The setters fix media and print settings, the draw methods place text,
 * shapes, images and barcodes, and print and printBuffer take a number of copies. In the example
 * the printer gets an interface and the Native command mode before openService, and its settings
 * and draw calls all come before print(1) and closeService.
 */
using System.Threading.Tasks;

namespace Plugin.BravoRia.Abstractions
{
    /// <summary>
    /// The label printer, as MPosDeviceFactoryImplementation.createDevice(LabelPrinter) gives it.
    /// Commands are lines of text ending in CRLF.
    /// </summary>
    public interface MPosControllerLabelPrinter : MPosControllerDevices
    {
        Task<string> getModelName();

        Task<string> getFirmwareVersion();

        /// <summary>
        /// The status comes back as an int, unlike the receipt printer's uint, though
        /// statusUpdateEvent carries a uint.
        /// </summary>
        Task<int> checkPrinterStatus();

        Task<int> print(int numberOfCopies);

        Task<int> printBuffer(int numberOfCopies);

        Task<int> printRawData(byte[] data);

        Task<int> setTransactionMode(int transactionMode);

        /// <summary>
        /// textEncoding is a Windows code page number, as the MPosLabelCodePage members hold, e.g.
        /// 1252.
        /// </summary>
        Task<int> setTextEncoding(int textEncoding);

        Task<int> setBackFeedOption(bool bEnable, int stepQuantity);

        /// <summary>
        /// mediaType is an MPosLabelMediaType letter: 'G' gap, 'C' continuous, 'B' black mark.
        /// </summary>
        Task<int> setLength(char mediaType, int labelLength, int gapLength, int offsetLength);

        Task<int> setWidth(int labelWidth);

        Task<int> setBufferMode(bool doubleBufferEnable);

        Task<int> setSpeed(int speed);

        Task<int> setDensity(int density);

        /// <summary>
        /// orientation is 'T' or 'B' of MPosLabelOrientation; setPrintingType below takes 'd' for
        /// direct thermal or 't' for thermal transfer.
        /// </summary>
        Task<int> setOrientation(char orientation);

        Task<int> setOffset(int offset);

        Task<int> setCuttingPosition(int cuttingPosition);

        Task<int> setAutoCutter(bool enable, int period);

        Task<int> setPrintingType(char printingType);

        Task<int> setMargin(int horizontalMargin, int verticalMargin);

        Task<int> moveStopPosition(bool bEnable, int stepQuantity);

        /// <summary>
        /// sizeSelection is 1 to 6, the MPosLabelCircle sizes.
        /// </summary>
        Task<int> drawCircle(int startPosX, int startPosY, int sizeSelection, int multiplier);

        /// <summary>
        /// option is an MPosLabelBlock letter; thickness belongs to 'B' and 'S', while 'D', 'E' and
        /// 'O' draw without one and 'C' clears.
        /// </summary>
        Task<int> drawBlock(char option, int startPosX, int startPosY, int endPosX, int endPosY, int thickness);

        Task<int> drawTextVectorFont(string data, int xPos, int yPos, char fontSelection, int fontWidth, int fontHeight, int rightSpace, int rotation, bool reverse, bool bold, bool italic, bool rightToLeft, int alignment);

        Task<int> drawTextDeviceFont(string data, int xPos, int yPos, char fontSelection, int fontWidth, int fontHeight, int rightSpace, int rotation, bool reverse, bool bold, bool rightToLeft, int alignment);

        Task<int> drawImage(object bitmapSrc, int startPosX, int startPosY, int width, bool isCompress, bool isDithering, int brightness);

        /// <summary>
        /// Takes the same values as the bitmap overload but reads a file; drawImageFile takes the
        /// same values with brightness moved ahead of the position.
        /// </summary>
        Task<int> drawImage(string filePath, int startPosX, int startPosY, int width, bool isCompress, bool isDithering, int brightness);

        Task<int> drawImageFile(string filePath, int brightness, int startPosX, int startPosY, int width, bool isCompress, bool isDithering);

        Task<int> drawBarcodeAztec(string data, int xPos, int yPos, int size, bool extendedChannel, int errorCorrectionLevel, bool menuSymbol, int numberOfSymbols, int optionalID, int rotation);

        /// <summary>
        /// Both CodaBlock overloads take the same values and differ only in where mode goes: first
        /// here, ninth in the other. mode is 'A', 'E' or 'F'.
        /// </summary>
        Task<int> drawBarcodeCodaBlock(char mode, string data, int xPos, int yPos, int widthNarrow, int widthWide, int height, bool securityLevel, int numberOfCharactersPerRow, int numberOfRowToEncode);

        Task<int> drawBarcodeCodaBlock(string data, int xPos, int yPos, int widthNarrow, int widthWide, int height, bool securityLevel, int numberOfCharactersPerRow, char mode, int numberOfRowToEncode);

        Task<int> drawBarcodeMicroPDF(string data, int xPos, int yPos, int moduleWidth, int moduleHeight, int mode, int rotation);

        Task<int> drawBarcodeIMB(string data, int xPos, int yPos, bool hri, int rotation);

        /// <summary>
        /// checkDigitSelection is 0 to 3 of MPosLabelCheckDigitSelection and hri is 0 to 8 of
        /// MPosLabelHRI; rotation 0 to 3 stands for 0, 90, 180 and 270 degrees.
        /// </summary>
        Task<int> drawBarcodeITF(bool printCheckDigit, int checkDigitSelection, string data, int xPos, int yPos, int narrowWidth, int wideWidth, int height, int hri, int rotation);

        Task<int> drawBarcodeCode49(string data, int xPos, int yPos, int widthNarrow, int widthWide, int height, int hri, int startingMode, int rotation);

        Task<int> drawBarcodeMSI(string data, int xPos, int yPos, int narrowWidth, int wideWidth, int height, int checkDigitSelection, bool printCheckDigit, int hri, int rotation);

        Task<int> drawBarcodePlessey(string data, int xPos, int yPos, int narrowWidth, int wideWidth, int height, bool printCheckDigit, int hri, int rotation);

        Task<int> drawBarcodeTLC39(string data, int xPos, int yPos, int narrowWidth, int wideWidth, int height, int rowHeightOfMicroPDF417, int narrowWidthOfMicroPDF417, int rotation);

        /// <summary>
        /// barcodeType is 1 to 6 of MPosLabelRSSType, with no 0; drawBarcodeMaxiCode's mode below
        /// is 2, 3 or 4.
        /// </summary>
        Task<int> drawBarcodeRSS(string data, int xPos, int yPos, int barcodeType, int magnification, int separatorHeight, int barcodeHeight, int segmentWidth, int rotation);

        Task<int> drawBarcodeMaxiCode(int mode, string data, int xPos, int yPos);

        Task<int> drawBarcodeDataMatrix(int rotation, string data, int xPos, int yPos, int size, bool reverse);
    }
}
