/*
 * Sends label-printer commands that draw a Plessey, TLC39 or RSS barcode, one private async method
 * per symbology. Each method follows the same path. It logs its inputs, returns MPOS_FAIL_OPENED
 * if IsOpen is false, and rejects enum-typed arguments that are not defined members. It then
 * clamps the numeric arguments into range and builds a comma-separated ASCII header. The header is
 * joined with the quoted UTF-8 data and a CR LF through MPosConnection.dataCombine, and the bytes
 * are sent with MPosConnection.writeAsync. The methods share only IsOpen, debugId and the
 * MPosConnection helpers, so they can be called in any order once the connection is open.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Plugin.BravoRia
{
	internal partial class MPosDeviceLabelPrinterImplementation : Abstractions.MPosControllerLabelPrinter, Abstractions.MPosControllerDevices
	{
        /// <summary>
        /// Draws a Plessey barcode and returns an MPosResult code. Only rotation and hri can fail
        /// validation. Every other number is quietly clamped, so out-of-range positions or widths
        /// still produce a command. For example, xPos = -5, yPos = 10, narrowWidth = 2, wideWidth =
        /// 5, height = 50, printCheckDigit = true and hri below gives the header
        /// "B30,10,P,2,5,50,1,&lt;rotation&gt;,2," followed by 'data' and CR LF.
        /// </summary>
        async Task<int> drawBarcodePlessey(int rotation, int hri, string data, int xPos, int yPos, int narrowWidth, int wideWidth, int height, bool printCheckDigit)
        {
            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePlessey : START"                                                                                                     , debugId);
            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePlessey : data = " + data + ", xPos = " + xPos.ToString() + ", yPos = " + yPos.ToString()                            , debugId);
            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePlessey : narrowWidth = " + narrowWidth.ToString() + ", wideWidth = " + wideWidth.ToString()                          , debugId);
            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePlessey : height = " + height.ToString() + ", printCheckDigit = " + printCheckDigit.ToString()                        , debugId);
            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePlessey : hri = " + hri.ToString() + ", rotation = " + rotation.ToString()                                          , debugId);

            // The open check comes before parameter validation, so a closed device reports
            // MPOS_FAIL_OPENED even when the arguments are also invalid.
            if( false == IsOpen )
            {
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePlessey : MPOS_FAIL_OPENED"                                                                                      , debugId);
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePlessey : END"                                                                                                   , debugId);
                return Plugin.BravoRia.Abstractions.MPosResult.MPOS_FAIL_OPENED;
            }

            // Both checks are computed before the loop, and the loop returns on the first false
            // entry. Adding another enum check only needs one more slot here.
            bool[] checkValueList = { true, true };

            // The integer must equal a defined member of the enum, compared through its int value.
            // Any other number is rejected rather than clamped.
            checkValueList[0] = Enum.GetValues(typeof(Abstractions.MPosLabelRotation)).Cast<int>().Any(x => x == rotation);
            checkValueList[1] = Enum.GetValues(typeof(Abstractions.MPosLabelHRI)).Cast<int>().Any(x => x == hri);

            foreach (var checkValue in checkValueList)
            {
                if (!checkValue)
                {
                    Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePlessey : MPOS_FAIL_INVALID_PARAMETER"                                                                     , debugId);
                    Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePlessey : END"                                                                                               , debugId);
                    return Plugin.BravoRia.Abstractions.MPosResult.MPOS_FAIL_INVALID_PARAMETER;
                }
            }

            // The clamping below only raises values to a minimum: positions to 0 and the bar sizes
            // to 1. No upper limit is applied in this method.
            if (xPos < 0)
            {
                xPos = 0;
            }

            if (yPos < 0)
            {
                yPos = 0;
            }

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

            string printCommand;

            // The header starts with the fixed literal "B3", directly followed by the x position,
            // with no separator between them. The single letter after the coordinates selects the
            // symbology for the printer.
            printCommand = "B3";
            printCommand += xPos.ToString() + "," + yPos.ToString() + ",";
            printCommand += "P,";
            printCommand += narrowWidth.ToString() + ",";
            printCommand += wideWidth.ToString() + ",";
            printCommand += height.ToString() + ",";

            // The check-digit flag is sent as the digit 1 or 0.
            if (printCheckDigit)
            {
                printCommand += "1,";
            }
            else
            {
                printCommand += "0,";
            }

            // Rotation has already been validated, so its enum integer value is written directly.
            printCommand += rotation.ToString() + ",";

            // The HRI enum has more members than the printer field distinguishes. Every "above"
            // variant maps to 1 and every "below" variant to 2, whatever font it names. Any other
            // defined member falls to 0.
            switch (hri)
            {
                case (int)Abstractions.MPosLabelHRI.MPOS_LABEL_HRI_ABOVE:       printCommand += "1,"; break;
                case (int)Abstractions.MPosLabelHRI.MPOS_LABEL_HRI_FONTA_ABOVE: printCommand += "1,"; break;
                case (int)Abstractions.MPosLabelHRI.MPOS_LABEL_HRI_FONTB_ABOVE: printCommand += "1,"; break;
                case (int)Abstractions.MPosLabelHRI.MPOS_LABEL_HRI_FONTC_ABOVE: printCommand += "1,"; break;
                case (int)Abstractions.MPosLabelHRI.MPOS_LABEL_HRI_BELOW:       printCommand += "2,"; break;
                case (int)Abstractions.MPosLabelHRI.MPOS_LABEL_HRI_FONTA_BELOW: printCommand += "2,"; break;
                case (int)Abstractions.MPosLabelHRI.MPOS_LABEL_HRI_FONTB_BELOW: printCommand += "2,"; break;
                case (int)Abstractions.MPosLabelHRI.MPOS_LABEL_HRI_FONTC_BELOW: printCommand += "2,"; break;
                default:                                                        printCommand += "0,"; break;
            }
            // The header is logged before the opening quote is appended, so the logged text ends
            // with the trailing comma.
            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePlessey : printCommand = " + printCommand                                                                                , debugId);

            // The data is placed between single quotes: the opening quote ends the header, and the
            // closing quote comes just before CR LF.
            printCommand += "'";

            // The header and terminator are ASCII, but the data is encoded as UTF-8, so non-ASCII
            // characters become several bytes. Passing null as data makes Encoding.GetBytes throw
            // ArgumentNullException here, after the open and enum checks have passed.
            byte[] buff = MPosConnection.dataCombine(Encoding.ASCII.GetBytes(printCommand), Encoding.UTF8.GetBytes(data), Encoding.ASCII.GetBytes("'\r\n"));

            // The awaited result is a written-byte count, which is the only write outcome the
            // caller sees.
            int writtenBytes = await MPosConnection.writeAsync(buff, 3, false);
            Abstractions.MPosDebug.WriteLine("PrinterImplementation drawBarcodePlessey : written bytes = " + writtenBytes.ToString()                                                                    , debugId);
            Abstractions.MPosDebug.WriteLine("PrinterImplementation drawBarcodePlessey : END"                                                                                                           , debugId);

            // A count of zero or less maps to MPOS_FAIL_WRITE. Any positive count is returned as
            // MPOS_SUCCESS.
            if (writtenBytes <= 0)
            {
                return Abstractions.MPosResult.MPOS_FAIL_WRITE;
            }
            return Abstractions.MPosResult.MPOS_SUCCESS;
        }

        /// <summary>
        /// Draws a TLC39 barcode, which carries two MicroPDF417 settings in addition to the linear
        /// bar sizes. Unlike the other methods, only rotation is validated against an enum. There
        /// is no HRI or check-digit field in the TLC39 header.
        /// </summary>
        async Task<int> drawBarcodeTLC39(int rotation, string data, int xPos, int yPos, int narrowWidth, int wideWidth, int height, int rowHeightOfMicroPDF417, int narrowWidthOfMicroPDF417)
        {
            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeTLC39 : START"                                                                                                       , debugId);
            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeTLC39 : data = " + data + ", xPos = " + xPos.ToString() + ", yPos = " + yPos.ToString()                              , debugId);
            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeTLC39 : narrowWidth = " + narrowWidth.ToString() + ", wideWidth = " + wideWidth.ToString()                            , debugId);
            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeTLC39 : height = " + height.ToString() + ", narrowWidthOfMicroPDF417 = " + narrowWidthOfMicroPDF417.ToString()   , debugId);
            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeTLC39 : rowHeightOfMicroPDF417 = " + rowHeightOfMicroPDF417.ToString() + ", rotation = " + rotation.ToString()     , debugId);

            if (false == IsOpen)
            {
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeTLC39 : MPOS_FAIL_OPENED"                                                                                        , debugId);
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeTLC39 : END"                                                                                                     , debugId);
                return Plugin.BravoRia.Abstractions.MPosResult.MPOS_FAIL_OPENED;
            }

            // The method has a single enum check, so it uses a plain condition instead of the
            // check list used by the other methods.
            if (!Enum.GetValues(typeof(Abstractions.MPosLabelRotation)).Cast<int>().Any(x => x == rotation))
            {
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeTLC39 : MPOS_FAIL_INVALID_PARAMETER"                                                                            , debugId);
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeTLC39 : END"                                                                                                     , debugId);
                return Plugin.BravoRia.Abstractions.MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            // Position and the linear bar sizes only get a lower bound here: 0 for coordinates and
            // 1 for widths and height.
            if (xPos < 0)
            {
                xPos = 0;
            }

            if (yPos < 0)
            {
                yPos = 0;
            }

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

            // The MicroPDF417 row height is clamped to the range 1 to 255. For example, 300
            // becomes 255 and 0 becomes 1.
            if (rowHeightOfMicroPDF417 < 1)
            {
                rowHeightOfMicroPDF417 = 1;
            }

            if (rowHeightOfMicroPDF417 > 255)
            {
                rowHeightOfMicroPDF417 = 255;
            }

            // The MicroPDF417 narrow width is clamped to the range 1 to 10. For example, 0 becomes
            // 1 and 12 becomes 10.
            if (narrowWidthOfMicroPDF417 < 1)
            {
                narrowWidthOfMicroPDF417 = 1;
            }

            if (narrowWidthOfMicroPDF417 > 10)
            {
                narrowWidthOfMicroPDF417 = 10;
            }

            string printCommand;

            // Field order: x, y, type letter, narrow width, wide width, height, MicroPDF417 row
            // height, MicroPDF417 narrow width, rotation. The printer reads these fields by
            // position, so reordering the appends changes their meaning.
            printCommand = "B3";
            printCommand += xPos.ToString() + "," + yPos.ToString() + ",";
            printCommand += "T,";
            printCommand += narrowWidth.ToString() + ",";
            printCommand += wideWidth.ToString() + ",";
            printCommand += height.ToString() + ",";
            // These two values are written after their clamping, so the printer never receives a
            // row height above 255 or a narrow width above 10.
            printCommand += rowHeightOfMicroPDF417.ToString() + ",";
            printCommand += narrowWidthOfMicroPDF417.ToString() + ",";
            printCommand += rotation.ToString() + ",";
            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeTLC39 : printCommand = " + printCommand                                                                      , debugId);

            // The opening quote is appended only after logging, exactly as in the Plessey method.
            printCommand += "'";

            // The framing matches the other methods: ASCII header, UTF-8 data, then a closing
            // quote and CR LF in ASCII.
            byte[] buff = MPosConnection.dataCombine(Encoding.ASCII.GetBytes(printCommand), Encoding.UTF8.GetBytes(data), Encoding.ASCII.GetBytes("'\r\n"));

            int writtenBytes = await MPosConnection.writeAsync(buff, 3, false);
            Abstractions.MPosDebug.WriteLine("PrinterImplementation drawBarcodeTLC39 : written bytes = " + writtenBytes.ToString()                                                                , debugId);
            Abstractions.MPosDebug.WriteLine("PrinterImplementation drawBarcodeTLC39 : END"                                                                                                       , debugId);

            // Success is judged only by a positive written-byte count.
            if (writtenBytes <= 0)
            {
                return Abstractions.MPosResult.MPOS_FAIL_WRITE;
            }
            return Abstractions.MPosResult.MPOS_SUCCESS;
        }

        /// <summary>
        /// Draws an RSS barcode. Here the subtype is passed as barcodeType and validated against
        /// MPosLabelRSSType, and it is written into the header as its integer value. Sizing comes
        /// from magnification, separator height, barcode height and segment width, each clamped to
        /// its own range.
        /// </summary>
        async Task<int> drawBarcodeRSS(int barcodeType, int rotation, string data, int xPos, int yPos, int magnification, int separatorHeight, int barcodeHeight, int segmentWidth)
        {
            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRSS : START"                                                                                                         , debugId);
            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRSS : data = " + data + ", xPos = " + xPos.ToString() + ", yPos = " + yPos.ToString()                               , debugId);
            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRSS : magnification = " + magnification.ToString() + ", separatorHeight = " + separatorHeight.ToString()               , debugId);
            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRSS : barcodeHeight = " + barcodeHeight.ToString() + ", segmentWidth = " + segmentWidth.ToString()                  , debugId);
            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRSS : rotation = " + rotation.ToString()                                                                              , debugId);

            if (false == IsOpen)
            {
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRSS : MPOS_FAIL_OPENED"                                                                                          , debugId);
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRSS : END"                                                                                                       , debugId);
                return Plugin.BravoRia.Abstractions.MPosResult.MPOS_FAIL_OPENED;
            }

            // Slot 0 holds the RSS type check and slot 1 the rotation check. The loop returns
            // MPOS_FAIL_INVALID_PARAMETER on the first one that fails.
            bool[] checkValueList = { true, true };

            // barcodeType must be a defined MPosLabelRSSType value. Its integer is later sent
            // unchanged after the type letter.
            checkValueList[0] = Enum.GetValues(typeof(Abstractions.MPosLabelRSSType)).Cast<int>().Any(x => x == barcodeType);
            checkValueList[1] = Enum.GetValues(typeof(Abstractions.MPosLabelRotation)).Cast<int>().Any(x => x == rotation);

            foreach (var checkValue in checkValueList)
            {
                if (!checkValue)
                {
                    Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRSS : MPOS_FAIL_INVALID_PARAMETER"                                                                       , debugId);
                    Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRSS : END"                                                                                                   , debugId);
                    return Plugin.BravoRia.Abstractions.MPosResult.MPOS_FAIL_INVALID_PARAMETER;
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

            // barcodeHeight is the only size with a floor of 0 rather than 1, so a height of 0 is
            // passed through to the printer.
            if (barcodeHeight < 0)
            {
                barcodeHeight = 0;
            }

            // Segment width is clamped to the range 1 to 22. For example, 30 becomes 22.
            if (segmentWidth < 1)
            {
                segmentWidth = 1;
            }

            if (segmentWidth > 22)
            {
                segmentWidth = 22;
            }

            // Separator height accepts only 1 or 2. For example, 0 becomes 1 and 5 becomes 2.
            if (separatorHeight < 1)
            {
                separatorHeight = 1;
            }

            if (separatorHeight > 2)
            {
                separatorHeight = 2;
            }

            // Magnification is clamped to the range 1 to 10. For example, -3 becomes 1.
            if (magnification < 1)
            {
                magnification = 1;
            }

            if (magnification > 10)
            {
                magnification = 10;
            }

            string printCommand;

            // Field order: x, y, type letter, RSS type, magnification, separator height, barcode
            // height, segment width, rotation. For example, (10, 20, type t, magnification 3,
            // separator 1, height 0, segment 22) gives "B310,20,R,t,3,1,0,22,<rotation>,".
            printCommand = "B3";
            printCommand += xPos.ToString() + "," + yPos.ToString() + ",";
            printCommand += "R,";
            // The validated RSS type integer comes right after the type letter.
            printCommand += barcodeType.ToString() + ",";
            printCommand += magnification.ToString() + ",";
            printCommand += separatorHeight.ToString() + ",";
            printCommand += barcodeHeight.ToString() + ",";
            printCommand += segmentWidth.ToString() + ",";
            printCommand += rotation.ToString() + ",";
            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRSS : printCommand = " + printCommand                                                                          , debugId);

            // The quote is appended after the header has been logged, so the log shows the header
            // without it.
            printCommand += "'";

            // The data is wrapped in single quotes and CR LF, as in the other methods. Quote
            // characters inside the data are not escaped here.
            byte[] buff = MPosConnection.dataCombine(Encoding.ASCII.GetBytes(printCommand), Encoding.UTF8.GetBytes(data), Encoding.ASCII.GetBytes("'\r\n"));

            int writtenBytes = await MPosConnection.writeAsync(buff, 3, false);
            Abstractions.MPosDebug.WriteLine("PrinterImplementation drawBarcodeRSS : written bytes = " + writtenBytes.ToString()                                                                    , debugId);
            Abstractions.MPosDebug.WriteLine("PrinterImplementation drawBarcodeRSS : END"                                                                                                           , debugId);

            // A written count of zero or less returns MPOS_FAIL_WRITE. Otherwise the method
            // returns MPOS_SUCCESS.
            if (writtenBytes <= 0)
            {
                return Abstractions.MPosResult.MPOS_FAIL_WRITE;
            }
            return Abstractions.MPosResult.MPOS_SUCCESS;
        }
    }
}
