#pragma warning disable CS0618 // 型またはメンバーが旧型式です

using System;
using System.Linq;

namespace Plugin.BravoRia
{
    /// <summary>
    /// Communication to printer class.
    /// </summary>
    internal partial class MPosDeviceLabelPrinterImplementation : Abstractions.MPosControllerLabelPrinter
                                                 , Abstractions.MPosControllerDevices
    {
        #region MethodSetting
        /// <summary>
        /// Set the amount of cutter offset.
        /// </summary>
        /// <param name="cuttingPosition">The amount of cutter offset.</param>
        /// <returns>
        /// Return value: MPosResult.<br></br>
        /// See the definition of MPosResult for more information on return value.<br></br>
        /// </returns>
        public virtual async System.Threading.Tasks.Task<int> setCuttingPosition(int cuttingPosition)
        {
            int outputResult = 0;

            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation setCuttingPosition : START", this.debugId);

            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation setCuttingPosition : cuttingPosition = " + cuttingPosition.ToString(), this.debugId);

            if (!this.IsOpen)
            {
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation setCuttingPosition : MPOS_FAIL_NO_OPEN", this.debugId);
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation setCuttingPosition : END", this.debugId);
                // 1002 is returned when the port is not open. drawCircle and drawImage use 1010
                // for the same state.
                return Abstractions.MPosResultCodes.MPOS_FAIL_NO_OPEN;
            }

            // Clamps the offset to the range -100..100, so 250 is sent as TA100 and -300 as
            // TA-100.
            if (cuttingPosition < -100) cuttingPosition = -100;
            if (cuttingPosition >  100) cuttingPosition =  100;

            // create command
            string strCmd = "TA";
            // Zero goes down the else branch. That branch negates it and prepends a minus sign, so
            // 0 is sent as "TA-0", not "TA0". For example, -7 is sent as "TA-7".
            if (cuttingPosition > 0)
            {
                strCmd += cuttingPosition.ToString();
            }
            else
            {
                cuttingPosition *= (-1);
                strCmd += "-" + cuttingPosition.ToString();
            }
            // send command
            int writtenBytes = await MPosConnection.writeAsync(
                System.Text.Encoding.ASCII.GetBytes(strCmd + "\r\n"), 3, false);
            Abstractions.MPosDebug.WriteLine("PrinterImplementation setCuttingPosition : written bytes = " + writtenBytes.ToString(), this.debugId);
            Abstractions.MPosDebug.WriteLine("PrinterImplementation setCuttingPosition : END", this.debugId);
            if (writtenBytes <= 0)
            {
                return Abstractions.MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;
            }
            return outputResult;
        }

        /// <summary>
        /// Set auto cutter operation setting.
        /// </summary>
        /// <param name="enable">Auto cutter operation setting.<br></br>
        /// - true = "Every sheet is cut automatically."<br></br>
        /// - false = "There is no auto cutter operation."<br></br></param>
        /// <param name="period">Auto cutter execution interval setting.<br></br>
        /// - When the 'enable' is false, ignore the setting content.<br></br></param>
        /// <returns>
        /// Return value: MPosResult.<br></br>
        /// See the definition of MPosResult for more information on return value.<br></br>
        /// </returns>
        public virtual async System.Threading.Tasks.Task<int> setAutoCutter(bool enable, int period)
        {
            int outputResult = 0;

            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation setAutoCutter : START", this.debugId);

            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation setAutoCutter : enable = " + enable.ToString(), this.debugId);

            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation setAutoCutter : period = " + period.ToString(), this.debugId);

            if (!this.IsOpen)
            {
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation setAutoCutter : MPOS_FAIL_NO_OPEN", this.debugId);
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation setAutoCutter : END", this.debugId);
                return Abstractions.MPosResultCodes.MPOS_FAIL_NO_OPEN;
            }

            // A period of zero or below is raised to 1, so "CUTy,0" is never sent. The period is
            // left out entirely when enable is false, giving "CUTn".
            if (period <= 0) period = 1;

            // create command
            string strCmd = "CUT";
            if (enable)
            {
                strCmd += "y," + period.ToString();
            }
            else
            {
                strCmd += "n";
            }
            // send command
            int writtenBytes = await MPosConnection.writeAsync(
                System.Text.Encoding.ASCII.GetBytes(strCmd + "\r\n"), 3, false);
            Abstractions.MPosDebug.WriteLine("PrinterImplementation setAutoCutter : written bytes = " + writtenBytes.ToString(), this.debugId);
            Abstractions.MPosDebug.WriteLine("PrinterImplementation setAutoCutter : END", this.debugId);
            if (writtenBytes <= 0)
            {
                return Abstractions.MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;
            }
            return outputResult;
        }
        #endregion

        #region MethodDraw
        /// <summary>
        /// Draw a circle.
        /// </summary>
        /// <param name="startPosX">Start position in X coordinate.</param>
        /// <param name="startPosY">Start position in Y coordinate.</param>
        /// <param name="sizeSelection">some circular characters size.</param>
        /// <param name="multiplier">The value 'When the size of the circle' is 'large' or 'small'.</param>
        /// <returns>
        /// Return value: MPosResult.<br></br>
        /// See the definition of MPosResult for more information on return value.<br></br>
        /// </returns>
        public virtual async System.Threading.Tasks.Task<int> drawCircle(int startPosX, int startPosY,
                                               int sizeSelection, int multiplier)
        {
            int outputResult = 0;
            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : START", this.debugId);

            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : startPosX = " + startPosX.ToString() + ", startPosY = " + startPosY.ToString(), this.debugId);

            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : sizeSelection = " + sizeSelection.ToString() + ", multiplier = " + multiplier.ToString(), this.debugId);

            if (this.IsOpen == false)
            {
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : MPOS_FAIL_OPENED", this.debugId);
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : END", this.debugId);
                return Abstractions.MPosResultCodes.MPOS_FAIL_OPENED;
            }
            // Check the argument.
            if (Enum.GetValues(typeof(Abstractions.MPosLabelCircle)).Cast<int>().Any(x => x == sizeSelection) != true)
            {
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : MPOS_FAIL_INVALID_PARAMETER", this.debugId);
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : END", this.debugId);
                return Abstractions.MPosResultCodes.MPOS_FAIL_INVALID_PARAMETER;
            }
            // Negative positions are clamped to 0 and the multiplier to 1..4. For example, (-5,
            // 10, size, 9) is sent as "CD0,10,size,4".
            if (startPosX < 0)
                startPosX = 0;
            if (startPosY < 0)
                startPosY = 0;
            if (multiplier < 1)
                multiplier = 1;
            if (multiplier > 4)
                multiplier = 4;

            // create command
            string strCmd = "CD";
            strCmd += startPosX.ToString() + ",";
            strCmd += startPosY.ToString() + ",";
            strCmd += sizeSelection.ToString() + ",";
            strCmd += multiplier.ToString();
            // send command
            int writtenBytes = await MPosConnection.writeAsync(
                System.Text.Encoding.ASCII.GetBytes(strCmd + "\r\n"), 3, false);
            Abstractions.MPosDebug.WriteLine("PrinterImplementation drawCircle : written bytes = " + writtenBytes.ToString(), this.debugId);
            Abstractions.MPosDebug.WriteLine("PrinterImplementation drawCircle : END", this.debugId);
            if (writtenBytes <= 0)
            {
                return Abstractions.MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;
            }
            return outputResult;
        }

        /// <summary>
        /// Convert an image into a printable format and draw it on label.
        /// </summary>
        /// <param name="bitmapSrc">An image file data is given.</param>
        /// <param name="startPosX">Start position in X coordinate.</param>
        /// <param name="startPosY">Start position in Y coordinate.</param>
        /// <param name="width">Width of the image after processing.</param>
        /// <param name="isCompress">When 'Run-Length-Endode' the image data,'true'.</param>
        /// <param name="isDithering">A mode to reproduce black and white intermediate color.</param>
        /// <param name="brightness">The density of printing.<br></br>
        /// - MPosLabelBrightness.MPOS_LABEL_BRIGHTNESS_0<br></br>
        /// - MPosLabelBrightness.MPOS_LABEL_BRIGHTNESS_25<br></br>
        /// - MPosLabelBrightness.MPOS_LABEL_BRIGHTNESS_50<br></br>
        /// - MPosLabelBrightness.MPOS_LABEL_BRIGHTNESS_75<br></br>
        /// - MPosLabelBrightness.MPOS_LABEL_BRIGHTNESS_100<br></br>
        /// - MPosLabelBrightness.MPOS_LABEL_BRIGHTNESS_125<br></br>
        /// </param>
        /// <returns>
        /// Return value: MPosResult.<br></br>
        /// See the definition of MPosResult for more information on return value.<br></br>
        /// </returns>
        public virtual async System.Threading.Tasks.Task<int> drawImage(object bitmapSrc,
                                              int startPosX, int startPosY, int width,
                                              bool isCompress, bool isDithering, int brightness)
        {
            // Starts at 1000 rather than 0, so a pass where no format yields pixel data, or no
            // command is built, or an exception is swallowed, still reports failure. Only a
            // positive write count sets it to 0.
            int outputResult = Abstractions.MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;
            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawImage : START", this.debugId);

            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawImage : brightness = " + brightness.ToString(), this.debugId);

            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawImage : startPosX = " + startPosX.ToString() + ", startPosY = " + startPosY.ToString(), this.debugId);

            if (this.IsOpen == false)
            {
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawImage : MPOS_FAIL_OPENED", this.debugId);
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawImage : END", this.debugId);
                return Abstractions.MPosResultCodes.MPOS_FAIL_OPENED;
            }

            // Only a WriteableBitmap is accepted. Any other object type, or null, returns 1004.
            Windows.UI.Xaml.Media.Imaging.WriteableBitmap bitmap =
                bitmapSrc as Windows.UI.Xaml.Media.Imaging.WriteableBitmap;
            if (bitmap == null)
            {
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawImage : MPOS_FAIL_INVALID_PARAMETER", this.debugId);
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawImage : END", this.debugId);
                return Abstractions.MPosResultCodes.MPOS_FAIL_INVALID_PARAMETER;
            }

            // Only zero is rejected here. Any other width, including a negative one, is passed on
            // to the resize step.
            if (width == 0)
            {
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawImage : MPOS_FAIL_INVALID_PARAMETER");
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawImage : END");
                return Abstractions.MPosResultCodes.MPOS_FAIL_INVALID_PARAMETER;
            }

            try
            {
                // Get the writable bitmap data.
                uint[] outputSize = new uint[2];
                byte[] outputPixels = null;
                byte[] labelDt = null;
                Guid encoderId = Windows.Graphics.Imaging.BitmapEncoder.BmpEncoderId;
                Guid decoderId = Windows.Graphics.Imaging.BitmapDecoder.BmpDecoderId;
                Windows.Storage.StorageFile output = null;
                int imageFormat = 0;
                // Try Bmp/Png/Jpeg/Gif/Tiff then Jpeg-Xr.
                for (; imageFormat < 6; imageFormat++)
                {
                    // Change the coding mode.
                    switch (imageFormat)
                    {
                    case 0:
                        encoderId = Windows.Graphics.Imaging.BitmapEncoder.BmpEncoderId;
                        decoderId = Windows.Graphics.Imaging.BitmapDecoder.BmpDecoderId;
                        break;
                    case 1:
                        encoderId = Windows.Graphics.Imaging.BitmapEncoder.PngEncoderId;
                        decoderId = Windows.Graphics.Imaging.BitmapDecoder.PngDecoderId;
                        break;
                    case 2:
                        encoderId = Windows.Graphics.Imaging.BitmapEncoder.JpegEncoderId;
                        decoderId = Windows.Graphics.Imaging.BitmapDecoder.JpegDecoderId;
                        break;
                    case 3:
                        encoderId = Windows.Graphics.Imaging.BitmapEncoder.GifEncoderId;
                        decoderId = Windows.Graphics.Imaging.BitmapDecoder.GifDecoderId;
                        break;
                    case 4:
                        encoderId = Windows.Graphics.Imaging.BitmapEncoder.TiffEncoderId;
                        decoderId = Windows.Graphics.Imaging.BitmapDecoder.TiffDecoderId;
                        break;
                    case 5:
                        encoderId = Windows.Graphics.Imaging.BitmapEncoder.JpegXREncoderId;
                        decoderId = Windows.Graphics.Imaging.BitmapDecoder.JpegXRDecoderId;
                        break;
                    default:
                        break;
                    }
                    // Convert the image file.
                    Windows.Storage.StorageFile data =
                        await MPosImagePrintCommand.writeableBitmapToStorageFile(
                            bitmap, encoderId);
                    output = data;
                    // Get the size of the data to print and pixelated image data.
                    outputPixels =
                        await MPosImagePrintCommand.getResizedPixelData(
                            output, decoderId, width, outputSize);
                    // Discard the data with uncertain pixelation.
                    if (output == null || outputPixels == null)
                    {
                        output = null;
                        outputPixels = null;
                        continue;
                    }
                    break;
                }

                if (output != null && outputPixels != null)
                {
                    // Create command.
                    if (isCompress)
                    {
                        labelDt = MPosImagePrintCommand.getLabelRleCmd(
                                    outputPixels,
                                    (uint)startPosX, (uint)startPosY,
                                    outputSize[0], outputSize[1],
                                    (uint)(brightness > 0 ? brightness : 50),
                                    isDithering);
                    }
                    else
                    {
                        labelDt = MPosImagePrintCommand.getLabelLDCmd(
                                    outputPixels,
                                    (uint)startPosX, (uint)startPosY,
                                    outputSize[0], outputSize[1],
                                    (uint)(brightness > 0 ? brightness : 50),
                                    isDithering);
                    }
                }
                if (labelDt != null)
                {
                    // The generated image command is followed by CRLF, the same terminator used by
                    // the text commands.
                    byte[] printData = MPosConnection.dataCombine(
                                            labelDt,
                                            System.Text.Encoding.ASCII.GetBytes("\r\n"),
                                                null);
                    // Send command.
                    int writtenBytes = await MPosConnection.writeAsync(printData, 3, false);
                    Abstractions.MPosDebug.WriteLine("PrinterImplementation drawImage : written bytes = " + writtenBytes.ToString(), this.debugId);
                    Abstractions.MPosDebug.WriteLine("PrinterImplementation drawImage : END", this.debugId);
                    if (writtenBytes <= 0)
                    {
                        outputResult = Abstractions.MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;
                    }
                    else
                    {
                        outputResult = 0;
                    }
                }
            }
            catch (Exception e)
            {
                Abstractions.MPosDebug.WriteLine(
                    "LabelPrinterImplementation drawImage : Exception Code = 0x" + e.HResult.ToString("X2"));
                Abstractions.MPosDebug.WriteLine(
                    "LabelPrinterImplementation drawImage : Exception = " + e.ToString());
                Abstractions.MPosDebug.WriteLine(
                    "LabelPrinterImplementation drawImage : END");
                // Only these two HRESULTs are rethrown: 0x80070005 (access denied) and 0x80070002
                // (file not found), so the caller sees file and permission problems. Any other
                // exception is logged and the method returns the preset failure code 1000.
                if (e.HResult == unchecked((int)0x80070005))
                {
                    throw e;
                }
                else if (e.HResult == unchecked((int)0x80070002))
                {
                    throw e;
                }
            }
            // When the write runs, END is logged twice: once inside the send block and again here.
            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawImage : END", this.debugId);
            return outputResult;
        }
        #endregion

        #region MethodUtility
        /// <summary>
        /// Convert an image into a printable format and draw it on label.
        /// </summary>
        /// <param name="filePath">Image file path.</param>
        /// <param name="startPosX">Start position in X coordinate.</param>
        /// <param name="startPosY">Start position in Y coordinate.</param>
        /// <param name="width">Width of the image after processing.</param>
        /// <param name="isCompress">When 'Run-Length-Endode' the image data,'true'.</param>
        /// <param name="isDithering">isDithering: A mode to reproduce black and white intermediate color.</param>
        /// <param name="brightness">The density of printing.<br></br>
        /// - MPosLabelBrightness.MPOS_LABEL_BRIGHTNESS_0<br></br>
        /// - MPosLabelBrightness.MPOS_LABEL_BRIGHTNESS_25<br></br>
        /// - MPosLabelBrightness.MPOS_LABEL_BRIGHTNESS_50<br></br>
        /// - MPosLabelBrightness.MPOS_LABEL_BRIGHTNESS_75<br></br>
        /// - MPosLabelBrightness.MPOS_LABEL_BRIGHTNESS_100<br></br>
        /// - MPosLabelBrightness.MPOS_LABEL_BRIGHTNESS_125<br></br>
        /// </param>
        /// <returns>
        /// Return value: MPosResult.<br></br>
        /// See the definition of MPosResult for more information on return value.<br></br>
        /// </returns>
        public virtual async System.Threading.Tasks.Task<int> drawImage(string filePath,
                                              int startPosX, int startPosY, int width,
                                              bool isCompress, bool isDithering, int brightness)
        {
            // Unlike the bitmap overload, this one starts at 0. No open check is made here, and a
            // null command still returns 0. A failed write, missing pixel data or a swallowed
            // exception changes it to 1000.
            int outputResult = 0;
            Guid encoderId = Windows.Graphics.Imaging.BitmapEncoder.BmpEncoderId;
            uint[] outputSize = new uint[2];
            byte[] labelDt = null;

            try
            {
                // Opens the file at the path and creates a decoder only to learn its codec id,
                // which then drives the resize step. A missing or unreadable file raises one of
                // the HRESULTs that are rethrown below.
                Windows.Storage.StorageFile saFile =
                    await Windows.Storage.StorageFile.GetFileFromPathAsync(filePath);
                using Windows.Storage.Streams.IRandomAccessStream saStream =
                    await saFile.OpenAsync(Windows.Storage.FileAccessMode.Read);
                Windows.Graphics.Imaging.BitmapDecoder bmpDecoder =
                    await Windows.Graphics.Imaging.BitmapDecoder.CreateAsync(saStream);

                // Get the size of the data to print and pixelated image data.
                byte[] pixelData =
                    await MPosImagePrintCommand.getResizedPixelData(
                        saFile, bmpDecoder.DecoderInformation.CodecId,
                        width, outputSize);
                // Discard the data with uncertain pixelation.
                if (saFile == null || pixelData == null)
                {
                    saFile = null;
                    pixelData = null;
                    outputResult = Abstractions.MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;
                }
                else if (isCompress)
                {
                    labelDt = MPosImagePrintCommand.getLabelRleCmd(
                                pixelData,
                                (uint)startPosX, (uint)startPosY,
                                outputSize[0], outputSize[1],
                                (uint)(brightness > 0 ? brightness : 50),
                                isDithering);
                }
                else
                {
                    labelDt = MPosImagePrintCommand.getLabelLDCmd(
                                pixelData,
                                (uint)startPosX, (uint)startPosY,
                                outputSize[0], outputSize[1],
                                (uint)(brightness > 0 ? brightness : 50),
                                isDithering);
                }
                if (labelDt != null)
                {
                    byte[] printData = MPosConnection.dataCombine(
                                            labelDt,
                                            System.Text.Encoding.ASCII.GetBytes("\r\n"),
                                                null);
                    // Send command.
                    int writtenBytes = await MPosConnection.writeAsync(printData, 3, false);
                    Abstractions.MPosDebug.WriteLine("PrinterImplementation drawImage : written bytes = " + writtenBytes.ToString(), this.debugId);
                    Abstractions.MPosDebug.WriteLine("PrinterImplementation drawImage : END", this.debugId);
                    if (writtenBytes <= 0)
                    {
                        outputResult = Abstractions.MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;
                    }
                }
            }
            catch (Exception e)
            {
                Abstractions.MPosDebug.WriteLine(
                    "PrinterImplementation drawImage : Exception Code = 0x" + e.HResult.ToString("X2"));
                Abstractions.MPosDebug.WriteLine(
                    "PrinterImplementation drawImage : Exception = " + e.ToString());
                Abstractions.MPosDebug.WriteLine(
                    "PrinterImplementation drawImage : END");
                // Access denied and file not found are passed up to the caller. Every other
                // exception is logged and swallowed, and the call reports 1000.
                outputResult = Abstractions.MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;
                if (e.HResult == unchecked((int)0x80070005))
                {
                    throw e;
                }
                else if (e.HResult == unchecked((int)0x80070002))
                {
                    throw e;
                }
            }

            Abstractions.MPosDebug.WriteLine("PrinterImplementation drawImage : END", this.debugId);

            return outputResult;
        }
        #endregion
    }
}
