/*
 * Builds printer command strings for five kinds of barcode and sends them to the label printer
 * over MPosConnection. Each method runs the same path: it logs its arguments, returns
 * MPOS_FAIL_OPENED when IsOpen is false, and rejects enum-backed arguments that match no member of
 * their enum with MPOS_FAIL_INVALID_PARAMETER. It then clamps numeric arguments into fixed ranges
 * and joins the fields into one comma-separated string. That string is framed with a single quote,
 * the UTF-8 data, a closing quote and CR LF, and written in one call. The methods share only
 * IsOpen, debugId and the connection, and none of them needs another to run first.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
    internal partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    {
        /// <summary>
        /// Print 2D codes in the label.
        /// </summary>
        /// <param name="data">Data to print</param>
        /// <param name="xPos">X coordinate of the label</param>
        /// <param name="yPos">Y coordinate of the label</param>
        /// <param name="size">Size of the Aztec symbol</param>
        /// <param name="extendedChannel">Extended channel character mode</param>
        /// <param name="errorCorrectionLevel">Error correction level</param>
        /// <param name="menuSymbol">Menu symbol</param>
        /// <param name="numberOfSymbols">Number of the symbols</param>
        /// <param name="optionalID">Optional ID</param>
        /// <param name="rotation">Rotation</param>
        /// <returns>Task.FromResult. Please refer to the "function return value" for information on the value.</returns>
        public async Task<int> drawBarcodeAztec(string data, int xPos, int yPos, int size, bool extendedChannel, int errorCorrectionLevel, bool menuSymbol, int numberOfSymbols, int optionalID, int rotation)
        {
            // Logging runs before any check, so even a rejected call leaves its full argument list
            // in the debug output. A null data string is logged as empty here, because string
            // concatenation treats null as empty.
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : START", debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : data = " + data + ", xPos = " + xPos.ToString() + ", yPos = " + yPos.ToString(), debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : size = " + size.ToString() + ", extendedChannel = " + extendedChannel.ToString(), debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : errorCorrectionLevel = " + errorCorrectionLevel.ToString() + ", menuSymbol = " + menuSymbol.ToString(), debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : numberOfSymbols = " + numberOfSymbols.ToString() + ", optionalID = " + optionalID.ToString(), debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : rotation = " + rotation.ToString(), debugId);

            // The open check comes before the parameter checks, so a closed device reports
            // MPOS_FAIL_OPENED even when the rotation is also invalid.
            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : MPOS_FAIL_OPENED", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : END", debugId);
                return (MposErrors.MPOS_FAIL_OPENED);
            }

            // Rotation is accepted only when it equals the integer value of some MPosLabelRotation
            // member. Unlike the numeric fields below, an unmatched rotation is not clamped; the
            // call returns early instead.
            if (Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : MPOS_FAIL_INVALID_PARAMETER", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : END", debugId);
                return (MposErrors.MPOS_FAIL_INVALID_PARAMETER);
            }

            // Out-of-range numbers are clamped rather than rejected, so the call goes on with
            // adjusted values. For example, size 0 is sent as 1 and size 15 as 10,
            // errorCorrectionLevel -4 becomes 0 and 400 becomes 300, and numberOfSymbols 40
            // becomes 26. Positions have a lower bound of 0 only.
            if (xPos < 0)
            {
                xPos = 0;
            }
            if (yPos < 0)
            {
                yPos = 0;
            }
            if (size < 1)
            {
                size = 1;
            }
            if (size > 10)
            {
                size = 10;
            }
            if (errorCorrectionLevel < 0)
            {
                errorCorrectionLevel = 0;
            }
            if (errorCorrectionLevel > 300)
            {
                errorCorrectionLevel = 300;
            }
            if (numberOfSymbols < 1)
            {
                numberOfSymbols = 1;
            }
            if (numberOfSymbols > 26)
            {
                numberOfSymbols = 26;
            }

            // 2D code
            string printCommand = "B2";
            // The x position follows "B2" with no separator, and every field, the last one
            // included, ends in a comma. With xPos -5, yPos 10, size 12, extendedChannel true,
            // errorCorrectionLevel 23, menuSymbol false, numberOfSymbols 1, optionalID 0 and an
            // accepted rotation r, the string becomes B20,10,A,10,1,23,0,1,0,r, before the quote
            // is added.
            printCommand = printCommand + xPos.ToString() + "," + yPos.ToString() + ",";
            // The letter after the position picks the symbol type inside the B2 command; the other
            // B2 methods below use C, B and D here.
            printCommand = printCommand + "A,";
            printCommand = printCommand + size.ToString() + ",";
            // Each boolean field is written as the digit 1 or 0.
            if (extendedChannel == true)
            {
                printCommand = printCommand + "1,";
            }
            else
            {
                printCommand = printCommand + "0,";
            }
            printCommand = printCommand + errorCorrectionLevel.ToString() + ",";
            if (menuSymbol == true)
            {
                printCommand = printCommand + "1,";
            }
            else
            {
                printCommand = printCommand + "0,";
            }
            printCommand = printCommand + numberOfSymbols.ToString() + ",";
            // optionalID has no range check and is sent as given, negative values included.
            printCommand = printCommand + optionalID.ToString() + ",";
            printCommand = printCommand + rotation.ToString() + ",";

            // The log line is written before the opening quote is appended, so it shows only the
            // parameter fields and not the data.
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : printCommand = " + printCommand, debugId);

            printCommand = printCommand + "'";

            // The command and the trailer are encoded as ASCII, but the data is encoded as UTF-8,
            // so a non-ASCII character in data becomes several bytes between the quotes.
            // Encoding.GetBytes throws ArgumentNullException for a null string, so null data ends
            // in an exception rather than an error code.
            byte[] printData = MPosConnection.dataCombine(Encoding.ASCII.GetBytes(printCommand), Encoding.UTF8.GetBytes(data), Encoding.ASCII.GetBytes("'" + "\r\n"));
            // The method waits for the write and uses only the returned byte count; the arguments
            // 3 and false are passed as they stand.
            int iWrittenBytes = await MPosConnection.writeAsync(printData, 3, false);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeAztec : written bytes = " + iWrittenBytes.ToString(), debugId);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeAztec : END", debugId);

            // Only a count of zero or less maps to MPOS_FAIL_WRITE. Any positive count returns
            // MPOS_SUCCESS and is not compared with printData.Length.
            if (iWrittenBytes <= 0)
            {
                return (MposErrors.MPOS_FAIL_WRITE);
            }

            return (MposErrors.MPOS_SUCCESS);
        }

        /// <summary>
        /// Print 2D codes in the label.
        /// </summary>
        /// <param name="mode">Mode to be selected</param>
        /// <param name="data">Data to print</param>
        /// <param name="xPos">X coordinate of the label</param>
        /// <param name="yPos">Y coordinate of the label</param>
        /// <param name="widthNarrow">Narrow element width</param>
        /// <param name="widthWide">Wide element width</param>
        /// <param name="height">Height of the element</param>
        /// <param name="securityLevel">Coda Block security level</param>
        /// <param name="numberOfCharactersPerRow">Number of characters per row</param>
        /// <param name="numberOfRowToEncode">Number of row to encode</param>
        /// <returns>Task.FromResult. Please refer to the "function return value" for information on the value.</returns>
        public async Task<int> drawBarcodeCodaBlock(char mode, string data, int xPos, int yPos, int widthNarrow, int widthWide, int height, bool securityLevel, int numberOfCharactersPerRow, int numberOfRowToEncode)
        {
            // As in the other methods, all arguments are logged before the open check.
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : START", debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : data = " + data + ", xPos = " + xPos.ToString() + ", yPos = " + yPos.ToString(), debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : widthNarrow = " + widthNarrow.ToString() + ", widthWide = " + widthWide.ToString(), debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : height = " + height.ToString() + ", securityLevel = " + securityLevel.ToString(), debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : numberOfCharactersPerRow = " + numberOfCharactersPerRow.ToString() + ", mode = " + mode.ToString(), debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : numberOfRowToEncode = " + numberOfRowToEncode.ToString(), debugId);

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : MPOS_FAIL_OPENED", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : END", debugId);
                return (MposErrors.MPOS_FAIL_OPENED);
            }

            // Only slot 0 is ever assigned. Slot 1 keeps its initial true, so the loop below can
            // fail only on the mode check.
            bool[] boResult = new bool[] { true, true };
            // mode is a char, so its character code is compared with the integer value of each
            // MPosLabelCodaBlockMode member. For example, 'A' passes only if some member has the
            // value 65.
            boResult[0] = Enum.GetValues(typeof(MPosLabelCodaBlockMode)).Cast<int>().Any(x => x == mode);

            // The first false entry returns at once, and the log does not say which parameter
            // failed.
            foreach (bool item in boResult)
            {
                if (item == false)
                {
                    MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : MPOS_FAIL_INVALID_PARAMETER", debugId);
                    MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : END", debugId);
                    return (MposErrors.MPOS_FAIL_INVALID_PARAMETER);
                }
            }

            if (xPos < 0)
            {
                xPos = 0;
            }
            if (yPos < 0)
            {
                yPos = 0;
            }
            // The bar widths and the height have only a lower bound of 1. widthWide is clamped on
            // its own and is not compared with widthNarrow.
            if (widthNarrow < 1)
            {
                widthNarrow = 1;
            }
            if (widthWide < 1)
            {
                widthWide = 1;
            }
            if (height < 1)
            {
                height = 1;
            }
            // The characters per row are held between 2 and 62, so 1 becomes 2 and 80 becomes 62.
            if (numberOfCharactersPerRow < 2)
            {
                numberOfCharactersPerRow = 2;
            }
            if (numberOfCharactersPerRow > 62)
            {
                numberOfCharactersPerRow = 62;
            }
            // The row limit depends on the mode: 'A' allows 1 to 18, and every other accepted mode
            // allows 2 to 4. For example, 25 rows becomes 18 under 'A' but 4 otherwise, and 0 rows
            // becomes 1 under 'A' but 2 otherwise. The test is case-sensitive, so a lowercase 'a'
            // that passed the enum check takes the second branch.
            if (mode == 'A')
            {
                if (numberOfRowToEncode < 1)
                {
                    numberOfRowToEncode = 1;
                }
                if (numberOfRowToEncode > 18)
                {
                    numberOfRowToEncode = 18;
                }
            }
            else
            {
                if (numberOfRowToEncode < 2)
                {
                    numberOfRowToEncode = 2;
                }
                if (numberOfRowToEncode > 4)
                {
                    numberOfRowToEncode = 4;
                }
            }

            // 2D code
            string printCommand = "B2";
            // The field order is position, type letter C, narrow width, wide width, height,
            // security flag, characters per row, mode, rows, and then a constant field.
            printCommand = printCommand + xPos.ToString() + "," + yPos.ToString() + ",";
            printCommand = printCommand + "C,";
            printCommand = printCommand + widthNarrow.ToString() + ",";
            printCommand = printCommand + widthWide.ToString() + ",";
            printCommand = printCommand + height.ToString() + ",";
            if (securityLevel == true)
            {
                printCommand = printCommand + "1,";
            }
            else
            {
                printCommand = printCommand + "0,";
            }
            printCommand = printCommand + numberOfCharactersPerRow.ToString() + ",";
            // The mode is checked by its numeric code but written as the character itself, so mode
            // 'A' adds A, to the command and not 65.
            printCommand = printCommand + mode.ToString() + ",";
            printCommand = printCommand + numberOfRowToEncode.ToString() + ",";
            // The last field is always 0. This method has no rotation argument, while the methods
            // with a rotation argument send the rotation in the field before the data.
            printCommand = printCommand + "0,";

            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : printCommand = " + printCommand, debugId);

            printCommand = printCommand + "'";

            // Same framing as the other methods: command, opening quote, UTF-8 data, closing quote
            // and CR LF.
            byte[] printData = MPosConnection.dataCombine(Encoding.ASCII.GetBytes(printCommand), Encoding.UTF8.GetBytes(data), Encoding.ASCII.GetBytes("'" + "\r\n"));
            int iWrittenBytes = await MPosConnection.writeAsync(printData, 3, false);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeCodaBlock : written bytes = " + iWrittenBytes.ToString(), debugId);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeCodaBlock : END", debugId);

            // A positive byte count counts as success, as in the other methods.
            if (iWrittenBytes <= 0)
            {
                return (MposErrors.MPOS_FAIL_WRITE);
            }

            return (MposErrors.MPOS_SUCCESS);
        }

        /// <summary>
        /// Print 2D codes in the label.
        /// </summary>
        /// <param name="data">Data to print</param>
        /// <param name="xPos">X coordinate of the label</param>
        /// <param name="yPos">Y coordinate of the label</param>
        /// <param name="moduleWidth">Module width</param>
        /// <param name="moduleHeight">Module height</param>
        /// <param name="mode">Mode</param>
        /// <param name="rotation">Rotation</param>
        /// <returns>Task.FromResult. Please refer to the "function return value" for information on the value.</returns>
        public async Task<int> drawBarcodeMicroPDF(string data, int xPos, int yPos, int moduleWidth, int moduleHeight, int mode, int rotation)
        {
            // All arguments are logged first, including data in full.
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPDF : START", debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPDF : data = " + data + ", xPos = " + xPos.ToString() + ", yPos = " + yPos.ToString(), debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPDF : moduleWidth = " + moduleWidth.ToString() + ", moduleHeight = " + moduleHeight.ToString(), debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPDF : mode = " + mode.ToString() + ", rotation = " + rotation.ToString(), debugId);

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPDF : MPOS_FAIL_OPENED", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPDF : END", debugId);
                return (MposErrors.MPOS_FAIL_OPENED);
            }

            // Rotation is checked against MPosLabelRotation exactly as in drawBarcodeAztec.
            if (Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPDF : MPOS_FAIL_INVALID_PARAMETER", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPDF : END", debugId);
                return (MposErrors.MPOS_FAIL_INVALID_PARAMETER);
            }

            if (xPos < 0)
            {
                xPos = 0;
            }
            if (yPos < 0)
            {
                yPos = 0;
            }
            // moduleWidth is held between 2 and 8, moduleHeight between 1 and 99, and mode between
            // 0 and 33. For example, moduleWidth 1 becomes 2, moduleHeight 150 becomes 99 and mode
            // -1 becomes 0. Here mode is an int kept inside a range, not a char checked against an
            // enum as in drawBarcodeCodaBlock.
            if (moduleWidth < 2)
            {
                moduleWidth = 2;
            }
            if (moduleWidth > 8)
            {
                moduleWidth = 8;
            }
            if (moduleHeight < 1)
            {
                moduleHeight = 1;
            }
            if (moduleHeight > 99)
            {
                moduleHeight = 99;
            }
            if (mode < 0)
            {
                mode = 0;
            }
            if (mode > 33)
            {
                mode = 33;
            }

            // 2D code
            string printCommand = "B2";
            // With xPos 5, yPos 7, moduleWidth 3, moduleHeight 10, mode 12 and an accepted
            // rotation r, the fields become B25,7,B,3,10,12,r, before the quote is added.
            printCommand = printCommand + xPos.ToString() + "," + yPos.ToString() + ",";
            printCommand = printCommand + "B,";
            printCommand = printCommand + moduleWidth.ToString() + ",";
            printCommand = printCommand + moduleHeight.ToString() + ",";
            printCommand = printCommand + mode.ToString() + ",";
            printCommand = printCommand + rotation.ToString() + ",";

            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPDF : printCommand = " + printCommand, debugId);

            printCommand = printCommand + "'";

            // The data is framed in quotes and followed by CR LF, as in the other methods.
            byte[] printData = MPosConnection.dataCombine(Encoding.ASCII.GetBytes(printCommand), Encoding.UTF8.GetBytes(data), Encoding.ASCII.GetBytes("'" + "\r\n"));
            int iWrittenBytes = await MPosConnection.writeAsync(printData, 3, false);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeMicroPDF : written bytes = " + iWrittenBytes.ToString(), debugId);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeMicroPDF : END", debugId);

            // A count of zero or less maps to MPOS_FAIL_WRITE.
            if (iWrittenBytes <= 0)
            {
                return (MposErrors.MPOS_FAIL_WRITE);
            }

            return (MposErrors.MPOS_SUCCESS);
        }

        /// <summary>
        /// Print 2D codes in the label.
        /// </summary>
        /// <param name="data">Data to print</param>
        /// <param name="xPos">X coordinate of the label</param>
        /// <param name="yPos">Y coordinate of the label</param>
        /// <param name="hri">HRI character</param>
        /// <param name="rotation">Rotation</param>
        /// <returns>Task.FromResult. Please refer to the "function return value" for information on the value.</returns>
        public async Task<int> drawBarcodeIMB(string data, int xPos, int yPos, bool hri, int rotation)
        {
            // All arguments are logged before the open check.
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeIMB : START", debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeIMB : data = " + data + ", xPos = " + xPos.ToString() + ", yPos = " + yPos.ToString(), debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeIMB : hri = " + hri.ToString() + ", rotation = " + rotation.ToString(), debugId);

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeIMB : MPOS_FAIL_OPENED", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeIMB : END", debugId);
                return (MposErrors.MPOS_FAIL_OPENED);
            }

            // Rotation must match an MPosLabelRotation value, or the call returns
            // MPOS_FAIL_INVALID_PARAMETER.
            if (Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeIMB : MPOS_FAIL_INVALID_PARAMETER", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeIMB : END", debugId);
                return (MposErrors.MPOS_FAIL_INVALID_PARAMETER);
            }

            // Only the position is clamped, because this command has no size or width fields.
            if (xPos < 0)
            {
                xPos = 0;
            }
            if (yPos < 0)
            {
                yPos = 0;
            }

            // 2D code
            string printCommand = "B3";
            // This command starts with B3 instead of the B2 used by the other methods, so position
            // 0,0 gives B30,0,I,.
            printCommand = printCommand + xPos.ToString() + "," + yPos.ToString() + ",";
            printCommand = printCommand + "I,";
            // Here rotation comes before the HRI flag, while drawBarcodeITF sends HRI before
            // rotation.
            printCommand = printCommand + rotation.ToString() + ",";

            // hri is a bool here and is sent as 1 or 0. drawBarcodeITF takes hri as an int checked
            // against MPosLabelHRI.
            if (hri == true)
            {
                printCommand = printCommand + "1,";
            }
            else
            {
                printCommand = printCommand + "0,";
            }

            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeIMB : printCommand = " + printCommand, debugId);

            printCommand = printCommand + "'";

            // Same quote-and-CR LF framing around the UTF-8 data.
            byte[] printData = MPosConnection.dataCombine(Encoding.ASCII.GetBytes(printCommand), Encoding.UTF8.GetBytes(data), Encoding.ASCII.GetBytes("'" + "\r\n"));
            int iWrittenBytes = await MPosConnection.writeAsync(printData, 3, false);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeIMB : written bytes = " + iWrittenBytes.ToString(), debugId);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeIMB : END", debugId);

            // Any positive byte count returns MPOS_SUCCESS.
            if (iWrittenBytes <= 0)
            {
                return (MposErrors.MPOS_FAIL_WRITE);
            }

            return (MposErrors.MPOS_SUCCESS);
        }

        /// <summary>
        /// Print 2D codes in the label.
        /// </summary>
        /// <param name="printCheckDigit">	Whether to print control character</param>
        /// <param name="checkDigitSelection">Control character</param>
        /// <param name="data">Data to print</param>
        /// <param name="xPos">X coordinate of the label</param>
        /// <param name="yPos">Y coordinate of the label</param>
        /// <param name="narrowWidth">Narrow element width</param>
        /// <param name="wideWidth">Wide element width</param>
        /// <param name="height">Height</param>
        /// <param name="hri">hri</param>
        /// <param name="rotation">Rotation</param>
        /// <returns>Task.FromResult. Please refer to the "function return value" for information on the value.</returns>
        public async Task<int> drawBarcodeITF(bool printCheckDigit, int checkDigitSelection, string data, int xPos, int yPos, int narrowWidth, int wideWidth, int height, int hri, int rotation)
        {
            // All arguments are logged first, even when a check later rejects the call.
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeITF : START", debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeITF : data = " + data + ", xPos = " + xPos.ToString() + ", yPos = " + yPos.ToString(), debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeITF : narrowWidth = " + narrowWidth.ToString() + ", wideWidth = " + wideWidth.ToString(), debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeITF : height = " + height.ToString() + ", hri = " + hri.ToString(), debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeITF : rotation = " + rotation.ToString(), debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeITF : printCheckDigit = " + printCheckDigit.ToString() + ", checkDigitSelection = " + checkDigitSelection.ToString(), debugId);

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeITF : MPOS_FAIL_OPENED", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeITF : END", debugId);
                return (MposErrors.MPOS_FAIL_OPENED);
            }

            // Four slots are created, and three are assigned through the Param indices; any slot
            // that none of them names stays true. All three checks run before the loop, so the
            // order of the checks does not change the result.
            bool[] boResult = new bool[] { true, true, true, true };
            boResult[(int)Param.checkDigitSelection] = Enum.GetValues(typeof(MPosLabelCheckDigitSelection)).Cast<int>().Any(x => x == checkDigitSelection);
            boResult[(int)Param.rotation] = Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation);
            // hri is an int here and must match an MPosLabelHRI value, whereas drawBarcodeIMB
            // takes a bool.
            boResult[(int)Param.hri] = Enum.GetValues(typeof(MPosLabelHRI)).Cast<int>().Any(x => x == hri);

            // The first false slot returns MPOS_FAIL_INVALID_PARAMETER, and the log does not say
            // which of the three checks failed.
            foreach (bool item in boResult)
            {
                if (item == false)
                {
                    MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeITF : MPOS_FAIL_INVALID_PARAMETER", debugId);
                    MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeITF : END", debugId);
                    return (MposErrors.MPOS_FAIL_INVALID_PARAMETER);
                }
            }

            if (xPos < 0)
            {
                xPos = 0;
            }
            if (yPos < 0)
            {
                yPos = 0;
            }
            // The bar widths and the height have only a lower bound of 1. wideWidth is not
            // compared with narrowWidth, so the two reach the printer as they are after clamping.
            if (narrowWidth < 1)
            {
                narrowWidth = 1;
            }
            if (wideWidth < 1)
            {
                wideWidth = 1;
            }
            if (height < 1)
            {
                height = 1;
            }

            // 2D code
            string printCommand = "B2";
            // With position 0,0, narrowWidth 2, wideWidth 5, height 50, printCheckDigit true and
            // accepted values c, h and r, the fields become B20,0,D,2,5,50,1,c,h,r, before the
            // quote is added.
            printCommand = printCommand + xPos.ToString() + "," + yPos.ToString() + ",";
            printCommand = printCommand + "D,";
            printCommand = printCommand + narrowWidth.ToString() + ",";
            printCommand = printCommand + wideWidth.ToString() + ",";
            printCommand = printCommand + height.ToString() + ",";
            // The printCheckDigit flag goes out as 1 or 0, and checkDigitSelection follows in its
            // own field.
            if (printCheckDigit == true)
            {
                printCommand = printCommand + "1,";
            }
            else
            {
                printCommand = printCommand + "0,";
            }
            // Check digit selection, HRI and rotation have already been checked against their
            // enums, so they are sent as given.
            printCommand = printCommand + checkDigitSelection.ToString() + ",";
            printCommand = printCommand + hri.ToString() + ",";
            printCommand = printCommand + rotation.ToString() + ",";

            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeITF : printCommand = " + printCommand, debugId);

            printCommand = printCommand + "'";

            // Same framing as the other methods: ASCII command, quote, UTF-8 data, quote and CR
            // LF.
            byte[] printData = MPosConnection.dataCombine(Encoding.ASCII.GetBytes(printCommand), Encoding.UTF8.GetBytes(data), Encoding.ASCII.GetBytes("'" + "\r\n"));
            int iWrittenBytes = await MPosConnection.writeAsync(printData, 3, false);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeITF : written bytes = " + iWrittenBytes.ToString(), debugId);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeITF : END", debugId);

            // Only a byte count of zero or less is reported as MPOS_FAIL_WRITE.
            if (iWrittenBytes <= 0)
            {
                return (MposErrors.MPOS_FAIL_WRITE);
            }

            return MposErrors.MPOS_SUCCESS;
        }
    }
}
