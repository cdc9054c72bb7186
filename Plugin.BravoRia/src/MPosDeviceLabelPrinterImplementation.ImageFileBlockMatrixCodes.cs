/*
 * Builds and sends label-printer commands for four drawing operations: a bitmap loaded from a
 * file, a block, a MaxiCode symbol and a Data Matrix symbol. Each method first returns
 * MPOS_FAIL_OPENED when the device is not open. It then validates or clamps its arguments,
 * assembles an ASCII command ending in CRLF and writes it through MPosConnection.writeAsync. A
 * write count of zero or less becomes MPOS_FAIL_ERROR_FAILURE, otherwise MPOS_SUCCESS. The image
 * path differs: it resolves a StorageFile, has MPosImagePrintCommand resize and encode the pixels,
 * and can throw instead of returning a code.
 */
using System.Linq;
using System;
using System.Text;
using System.Threading.Tasks;

using Plugin.BravoRia.Abstractions;

using Windows.Storage;
using Windows.Graphics.Imaging;

namespace Plugin.BravoRia
{
    internal partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    {

        /// <summary>
        /// Loads the image at filePath, scales it to width through getResizedPixelData, and sends
        /// it as a bitmap command built by getLabelRleCmd or getLabelLDCmd, chosen by isCompress.
        /// An unsupported extension and two specific exception HResults reach the caller as
        /// exceptions rather than result codes.
        /// </summary>
        async Task<int> MPosControllerLabelPrinter.drawImageFile(string filePath, int brightness, int startPosX, int startPosY, int width, bool isCompress, bool isDithering)
        {

            // Starts as failure, so any path that does not reach a successful write returns
            // MPOS_FAIL_ERROR_FAILURE; that includes a null command and a swallowed exception.
            int ret = MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;
            StorageFile sfile = null;
            // getResizedPixelData fills both entries of this buffer, and both are passed to the
            // command builders right after the start coordinates.
            uint [] info = new uint[2];
            byte[] cmd = null;
            byte[] pixelData = null;
            Guid decoderId;

            MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : START", debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : filePath = " + ((Object)filePath).ToString() +
                                                          ", brightness = " + brightness.ToString(), debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : startPosX = " + startPosX.ToString() +
                                                          ", startPosY = " + startPosY.ToString(), debugId);

            if (this.IsOpen != true)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : MPOS_FAIL_OPENED", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : END", debugId);
                return MPosIntReturnCode.MPOS_FAIL_OPENED;
            }

            // The decoder is chosen by a case-insensitive substring match anywhere in the path,
            // tested in the order JPG, JPEG, GIF, PNG, BMP; for example "c:\img\logo.png" selects
            // PngDecoderId.
            string lowerFilePath = filePath.ToUpper();
            if (lowerFilePath.Contains(".JPG"))
            {
                decoderId = BitmapDecoder.JpegDecoderId;
            }
            else if (lowerFilePath.Contains(".JPEG"))
            {
                decoderId = BitmapDecoder.JpegDecoderId;
            }
            else if (lowerFilePath.Contains(".GIF"))
            {
                decoderId = BitmapDecoder.GifDecoderId;
            }
            else if (lowerFilePath.Contains(".PNG"))
            {
                decoderId = BitmapDecoder.PngDecoderId;
            }
            else if (lowerFilePath.Contains(".BMP"))
            {
                decoderId = BitmapDecoder.BmpDecoderId;
            }
            else
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : MPOS_FAIL_NOT_SUPPORTED_IMAGE_TYPE");
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : END");
                // Unlike the other invalid inputs, an unrecognised extension raises an exception
                // instead of returning a code. The throw sits before the try block, so it always
                // reaches the caller.
                throw (new Exception("NOT SUPPORTED IMAGE TYPE"));
            }

            // Only zero is rejected here; a negative width is passed on to the resizer unchanged.
            if (width == 0)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : END");
                return MPosIntReturnCode.MPOS_FAIL_INVALID_PARAMETER;
            }

            try
            {
                // Paths containing one of these app URI schemes are resolved through
                // GetFileFromApplicationUriAsync; anything else is treated as a file-system path.
                if ((filePath.Contains("ms-appx:///") == true) ||
                    (filePath.Contains("ms-appdata:///") == true) ||
                    (filePath.Contains("ms-appx-web:///") == true))
                {
                    sfile = await StorageFile.GetFileFromApplicationUriAsync(new Uri(filePath));
                }
                else
                {
                    sfile = await StorageFile.GetFileFromPathAsync(filePath);
                }
                pixelData = await MPosImagePrintCommand.getResizedPixelData(sfile, decoderId, width, info);
                if (isCompress == true)
                {
                    // A brightness of zero or below falls back to 50, so 0 or -5 both send 50
                    // while 70 sends 70; the uncompressed branch uses the same rule.
                    cmd = MPosImagePrintCommand.getLabelRleCmd(pixelData, (uint)startPosX, (uint)startPosY, info[0], info[1], (uint)((brightness > 0) ? brightness : 50), isDithering);
                }
                else
                {
                    cmd = MPosImagePrintCommand.getLabelLDCmd(pixelData, (uint)startPosX, (uint)startPosY, info[0], info[1], (uint)((brightness > 0) ? brightness : 50), isDithering);
                }
                // When the builder returns null, nothing is written and ret stays at the failure
                // code.
                if (cmd != null)
                {
                    // CRLF is appended after the bitmap bytes, the same terminator every other
                    // command in this class ends with.
                    byte[] buffer = MPosConnection.dataCombine(cmd, Encoding.ASCII.GetBytes("\r\n"), null);
                    int writeBytes = await MPosConnection.writeAsync(buffer, 3, false);
                    MPosDebug.WriteLine("PrinterImplementation drawImageFile : written bytes = " + writeBytes.ToString(), debugId);
                    MPosDebug.WriteLine("PrinterImplementation drawImageFile : END", debugId);
                    if (writeBytes <= 0)
                    {
                        ret = MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;
                    }
                    else
                    {
                        ret = MPosIntReturnCode.MPOS_SUCCESS;
                    }
                }
                info = null;
            }
            catch (Exception exception)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : Exception Code = 0x" + exception.HResult.ToString("X2"));
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : Exception = " + ((Object)exception).ToString());
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : END");
                // Only this HResult and the next one are rethrown; any other exception is logged
                // and swallowed, and the method returns the failure code held in ret.
                if (exception.HResult == -2147024891)
                {
                    throw (exception);
                }
                if (exception.HResult == -2147024894)
                {
                    throw (exception);
                }
            }

            MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : END", debugId);
            return ret;

        }

        /// <summary>
        /// Sends a "BD" command from (startPosX, startPosY) to (endPosX, endPosY). option selects
        /// the block kind and must equal the numeric value of a MPosLabelBlock member.
        /// </summary>
        async Task<int> MPosControllerLabelPrinter.drawBlock(char option, int startPosX, int startPosY, int endPosX, int endPosY, int thickness)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation drawBlock : START", debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBlock : startPosX = " + startPosX.ToString() +
                                                                ", startPosY = " + startPosY.ToString(), debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBlock : endPosX = " + endPosX.ToString() +
                                                                ", endPosY = " + endPosY.ToString(), debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBlock : option = " + option.ToString() +
                                                                ", thickness = " + thickness.ToString(), debugId);

            if (this.IsOpen != true)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBlock : MPOS_FAIL_OPENED", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation drawBlock : END", debugId);
                return MPosIntReturnCode.MPOS_FAIL_OPENED;
            }

            // The char is widened to its character code for the comparison, so 'B' is accepted
            // only if some MPosLabelBlock member has the value 66.
            var isExist = Enum.GetValues(typeof(MPosLabelBlock)).Cast<int>().Any(x => x == option);

            if (isExist == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBlock : MPOS_FAIL_INVALID_PARAMETER", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation drawBlock : END", debugId);
                return MPosIntReturnCode.MPOS_FAIL_INVALID_PARAMETER;
            }

            // Negative coordinates are clamped to 0 rather than rejected; nothing checks that the
            // end point lies beyond the start point.
            if (startPosX < 0)
            {
                startPosX = 0;
            }

            if (startPosY < 0)
            {
                startPosY = 0;
            }

            if (endPosX < 0)
            {
                endPosX = 0;
            }

            if (endPosY < 0)
            {
                endPosY = 0;
            }

            // Thickness is raised to at least 1, but it is emitted only for options 'B' and 'S'.
            if (thickness < 1)
            {
                thickness = 1;
            }

            string printCommand = "BD";
            printCommand += startPosX.ToString() + ",";
            printCommand += startPosY.ToString() + ",";
            printCommand += endPosX.ToString() + ",";
            printCommand += endPosY.ToString() + ",";
            // Example: option 'B' with (10,20)-(200,100) and thickness 3 yields
            // "BD10,20,200,100,B,3", and option 'E' yields "BD10,20,200,100,E". For 'C' or any
            // other accepted value nothing is appended, so the command ends with the comma after
            // the end Y.
            switch (option)
            {
                case 'D':
                case 'E':
                case 'O':
                    printCommand += option.ToString();
                    break;
                case 'B':
                case 'S':
                    printCommand += option.ToString() + ",";
                    printCommand += thickness.ToString();
                    break;
                case 'C':
                default:
                    break;
            }

            // CRLF closes the command; the full string is encoded as ASCII.
            int writeBytes = await MPosConnection.writeAsync(Encoding.ASCII.GetBytes(printCommand + "\r\n"), 3, false);
            MPosDebug.WriteLine("PrinterImplementation drawBlock : written bytes = " + writeBytes.ToString(), debugId);
            MPosDebug.WriteLine("PrinterImplementation drawBlock : END", debugId);
            if (writeBytes <= 0)
            {
                return MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;
            }

            return MPosIntReturnCode.MPOS_SUCCESS;

        }

        /// <summary>
        /// Sends a "B2" command in its M form at (xPos, yPos). mode must equal a
        /// MPosLabelMaxicodeMode value; any other number returns MPOS_FAIL_INVALID_PARAMETER.
        /// </summary>
        async Task<int> MPosControllerLabelPrinter.drawBarcodeMaxiCode(int mode, string data, int xPos, int yPos)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxiCode : START", debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxiCode : data = " + data +
                                      ", xPos = " + xPos.ToString() +
                                      ", yPos = " + yPos.ToString(), debugId);

            if (this.IsOpen != true)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxiCode : MPOS_FAIL_OPENED", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxiCode : END", debugId);
                return MPosIntReturnCode.MPOS_FAIL_OPENED;
            }

            var isExist = Enum.GetValues(typeof(MPosLabelMaxicodeMode)).Cast<int>().Any(x => x == mode);

            if (isExist == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxiCode : MPOS_FAIL_INVALID_PARAMETER", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxiCode : END", debugId);
                return MPosIntReturnCode.MPOS_FAIL_INVALID_PARAMETER;
            }

            // Negative positions are clamped to 0 instead of being rejected.
            if (xPos < 0)
            {
                xPos = 0;
            }

            if (yPos < 0)
            {
                yPos = 0;
            }

            string printCommand = "B2";
            printCommand += xPos.ToString() + ",";
            printCommand += yPos.ToString() + ",";
            printCommand += "M,";
            printCommand += mode.ToString() + ",";
            // This log runs before the opening quote and the data are added, so the payload itself
            // appears only in the earlier data log line.
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxiCode : printCommand = " + printCommand, debugId);
            printCommand += "'";
            // The header and trailer are ASCII but the payload is UTF-8, so a non-ASCII character
            // becomes several bytes between the quotes. Example: mode 2, data "ABC" at (5,10)
            // sends "B25,10,M,2,'ABC'" followed by CRLF. A null data string makes GetBytes throw.
            byte[] buffer = MPosConnection.dataCombine(Encoding.ASCII.GetBytes(printCommand), Encoding.UTF8.GetBytes(data), Encoding.ASCII.GetBytes("'\r\n"));
            int writeBytes = await MPosConnection.writeAsync(buffer, 3, false);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeMaxiCode : written bytes = " + writeBytes.ToString(), debugId);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeMaxiCode : END", debugId);
            if (writeBytes <= 0)
            {
                return MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;
            }

            return MPosIntReturnCode.MPOS_SUCCESS;

        }

        /// <summary>
        /// Sends a "B2" command in its D form at (xPos, yPos). rotation must equal a
        /// MPosLabelRotation value, size is sent as the numeric field after D, and reverse selects
        /// the R or N flag.
        /// </summary>
        async Task<int> MPosControllerLabelPrinter.drawBarcodeDataMatrix(int rotation, string data, int xPos, int yPos, int size, bool reverse)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeDataMatrix : START", debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeDataMatrix : data = " + data +
                                          ", xPos = " + xPos.ToString() +
                                          ", yPos = " + yPos.ToString(), debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeDataMatrix : size = " + size.ToString() +
                                          ", reverse = " + reverse.ToString(), debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeDataMatrix : rotation = " + rotation.ToString(), debugId);

            if (this.IsOpen != true)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeDataMatrix : MPOS_FAIL_OPENED", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeDataMatrix : END", debugId);
                return MPosIntReturnCode.MPOS_FAIL_OPENED;
            }

            var isExist = Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation);

            if (isExist == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeDataMatrix : MPOS_FAIL_INVALID_PARAMETER", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeDataMatrix : END", debugId);
                return MPosIntReturnCode.MPOS_FAIL_INVALID_PARAMETER;
            }

            if (xPos < 0)
            {
                xPos = 0;
            }

            if (yPos < 0)
            {
                yPos = 0;
            }

            // size is clamped into 1..4, so 0 becomes 1 and 7 becomes 4.
            if (size < 1)
            {
                size = 1;
            }
            if (size > 4)
            {
                size = 4;
            }

            string printCommand = "B2";
            printCommand += xPos.ToString() + ",";
            printCommand += yPos.ToString() + ",";
            printCommand += "D,";
            printCommand += size.ToString() + ",";
            // reverse true sends the R flag and false sends N; the flag always comes between size
            // and rotation.
            if (reverse == true)
            {
                printCommand += "R,";
            }
            else
            {
                printCommand += "N,";
            }
            // Example: size 3, reverse false, rotation value r and data "X1" at (0,0) send
            // "B20,0,D,3,N,r,'X1'" followed by CRLF.
            printCommand += rotation.ToString() + ",";
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeDataMatrix : printCommand = " + printCommand, debugId);
            printCommand += "'";
            // As in the MaxiCode command, the quoted data goes out as UTF-8 inside an ASCII header
            // and trailer, and a null data string makes GetBytes throw.
            byte[] buffer = MPosConnection.dataCombine(Encoding.ASCII.GetBytes(printCommand), Encoding.UTF8.GetBytes(data), Encoding.ASCII.GetBytes("'\r\n"));
            int writeBytes = await MPosConnection.writeAsync(buffer, 3, false);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeDataMatrix : written bytes = " + writeBytes.ToString(), debugId);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeDataMatrix : END", debugId);
            // A write count of zero or less, including a write that sends nothing, is reported as
            // MPOS_FAIL_ERROR_FAILURE.
            if (writeBytes <= 0)
            {
                return MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;
            }

            return MPosIntReturnCode.MPOS_SUCCESS;

        }

    }

}
