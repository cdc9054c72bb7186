/*
 * Drives a label printer by sending short ASCII command lines, each ending in CR LF, through
 * MPosConnection, and turns the write or read outcome into an MPosResultCodes value. Most methods
 * first check IsOpen and return MPOS_FAIL_NO_OPEN when the device is closed, then validate or
 * clamp their arguments before writing. checkPrinterStatus writes a status query, reads the reply
 * and folds its bits into one status number, which it also passes to statusUpdateEvent.
 * setTransactionMode switches buffering on the connection; switching it off writes out and clears
 * whatever the connection stored in the meantime. printRawData and moveStopPosition pass bytes to
 * directIO instead of building a command line.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Plugin.BravoRia.Abstractions;
using Windows.Devices.Enumeration;

namespace Plugin.BravoRia
{
    internal partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    {
        /// <summary>
        /// attempts to print.
        /// </summary>
        /// <returns>0 : success\n1000 : connection error\n1002 : not open\n</returns>
        public virtual async Task<int> printBuffer(int numberOfCopies)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation printBuffer : START", debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation printBuffer : numberOfCopies = " + numberOfCopies.ToString(), debugId);

            // Only IsOpen is tested here; unlike checkPrinterStatus and setTransactionMode,
            // MPosConnection is not checked for null before it is used below.
            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation printBuffer : MPOS_FAIL_NO_OPEN", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation printBuffer : END", debugId);
                return MPosResultCodes.MPOS_FAIL_NO_OPEN;
            }

            // The copy count is clamped into the range 1 to 65535 rather than rejected, so 0 or a
            // negative count prints one copy and 70000 prints 65535.
            if (numberOfCopies < 1)
            {
                numberOfCopies = 1;
            }
            if (numberOfCopies > 65535)
            {
                numberOfCopies = 65535;
            }

            // For 3 copies the command is "P3", sent as the four bytes P, 3, CR and LF.
            string sData = "P" + numberOfCopies.ToString();

            byte[] data = System.Text.Encoding.ASCII.GetBytes(sData + "\r\n");
            var writtenBytes = await MPosConnection.writeAsync(data, 3, false);
            MPosDebug.WriteLine("PrinterImplementation printBuffer : written bytes = " + writtenBytes.ToString(), debugId);

            MPosDebug.WriteLine("PrinterImplementation printBuffer : END", debugId);

            // Only a count of zero or less counts as failure; a write that sends fewer bytes than
            // the command holds still returns MPOS_OK.
            if (writtenBytes<=0)
            {
                return MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;
            }
            else
            {
                return MPosResultCodes.MPOS_OK;
            }
        }

        public virtual async Task<int> printRawData(byte[] data)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation printRawData : START", debugId);

            // The bytes go to directIO unchanged and its result code is returned as is; this
            // method does no open check or logging of the data itself.
            var result = await directIO(data);
                
            MPosDebug.WriteLine("LabelPrinterImplementation printRawData : END", debugId);
            return result;
        }

        /// <summary>
        /// Obtain the printer status.
        /// </summary>
        /// <remarks>The ^cp command returns the printer status.</remarks>
        public async virtual Task<int> checkPrinterStatus()
        {
            MPosDebug.WriteLine("LabelPrinterImplementation checkPrinterStatus : START", debugId);

            // Both conditions return the same code, so a missing connection looks the same to the
            // caller as a closed device.
            if (IsOpen == false || MPosConnection == null)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation checkPrinterStatus : MPOS_FAIL_NO_OPEN", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation checkPrinterStatus : END", debugId);
                return MPosResultCodes.MPOS_FAIL_NO_OPEN;
            }

            var data = System.Text.Encoding.ASCII.GetBytes("^cp" + "\r\n");
            // The query is written with true as the third argument, unlike the print commands, and
            // the byte count returned by the write is not checked; success is judged only by the
            // read that follows.
            await MPosConnection.writeAsync(data, 3, true);

            var readData = await MPosConnection.readAsync(3);
            if (readData == null)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation checkPrinterStatus : NO DATA READ", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation checkPrinterStatus : END", debugId);
                return MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;
            }

            // The status decoding below reads two bytes, so a shorter reply is treated as a
            // failure before either byte is indexed.
            if (readData.Length < 2)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation checkPrinterStatus : NOT EXPECTED DATA", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation checkPrinterStatus : END", debugId);
                return MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;
            }

            MPosDebug.WriteLine("LabelPrinterImplementation checkPrinterStatus : readData[0] = " + readData[0].ToString(), debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation checkPrinterStatus : readData[1] = " + readData[1].ToString(), debugId);

            // Stays 0 when none of the tested bits is set. Bits 0x01 and 0x02 of the first byte
            // are never examined.
            int retValue = 0;

            // The checks run from the lowest tested bit to the highest and each one overwrites
            // retValue, so the last matching check wins. For a first byte of 0x0C, bit 0x04 sets 6
            // and bit 0x08 then sets 5, giving 5; for 0x84, bit 0x80 makes it 1.
            if ((readData[0] & 0x04) != 0)
            {
                retValue = 6;
            }
            if ((readData[0] & 0x08) != 0)
            {
                retValue = 5;
            }
            if ((readData[0] & 0x10) != 0)
            {
                retValue = 4;
            }
            if ((readData[0] & 0x20) != 0)
            {
                retValue = 3;
            }
            if ((readData[0] & 0x40) != 0)
            {
                retValue = 2;
            }
            if ((readData[0] & 0x80) != 0)
            {
                retValue = 1;
            }
            // Tested last, so bit 0x20 of the second byte gives 9 whatever bits the first byte
            // holds.
            if ((readData[1] & 0x20) != 0)
            {
                retValue = 9;
            }

            // Listeners get the same number the method returns, cast to uint, before the method
            // returns it.
            if (statusUpdateEvent != null)
            {
                statusUpdateEvent((uint)retValue);
            }

            MPosDebug.WriteLine("LabelPrinterImplementation checkPrinterStatus : END", debugId);

            return retValue;
        }

        /// <summary>
        /// Returns the value already held in ModelName without any device I/O or open check, so it
        /// can be called while closed.
        /// </summary>
        public virtual async Task<string> getModelName()
        {
            return ModelName;
        }

        /// <summary>
        /// Like getModelName, returns the stored FirmwareVersion with no device I/O or open check.
        /// </summary>
        public virtual async Task<string> getFirmwareVersion()
        {
            return FirmwareVersion;
        }

        public virtual async Task<int> setTransactionMode(int transactionMode)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setTransaction : START", debugId);
            if (IsOpen == false || MPosConnection == null)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setTransaction : MPOS_FAIL_NO_OPEN", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation setTransaction : END", debugId);
                return MPosResultCodes.MPOS_FAIL_NO_OPEN;
            }

            MPosDebug.WriteLine("PrinterImplementation setTransaction : transactionMode = " + transactionMode.ToString(), debugId);
            // The value must equal one of the MPosTransactionMode members; any other integer
            // returns MPOS_FAIL_INVALID_PARAMETER before any state changes.
            if (((MPosTransactionMode[])Enum.GetValues(typeof(MPosTransactionMode))).Any(x => (int)x == transactionMode) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setTransaction : MPOS_FAIL_INVALID_PARAMETER", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation setTransaction : END", debugId);
                return MPosResultCodes.MPOS_FAIL_INVALID_PARAMETER;
            }

            // Convert.ToBoolean gives false for 0 and true for any other value, so every nonzero
            // valid mode means entering transaction mode.
            bool newTransactionModeInOut = Convert.ToBoolean(transactionMode);

            // Entering transaction mode while the connection is already in it throws instead of
            // returning a result code, so callers must catch this case.
            if (newTransactionModeInOut == true && MPosConnection.TransactionModeInOut == true)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation transactionMode : MPOS_TRANSACTION_ALREADY_IN", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation transactionMode : END", debugId);
                throw new Exception("TRANSACTION MODE ALREADY IN");
            }

            // The flag is kept both on this object and on the connection, and both are set to the
            // same value here.
            TransactionModeInOut = newTransactionModeInOut;
            MPosConnection.TransactionModeInOut = newTransactionModeInOut;
            // On leaving transaction mode the stored buffer is flushed. retValue stays 0 when
            // nothing was stored or every byte was written, and becomes MPOS_FAIL_ERROR_FAILURE
            // when the count written differs from the buffer length.
            if (MPosConnection.TransactionModeInOut == false)
            {
                int retValue = 0;
                int writtenBytes = 0;
                var data = MPosConnection.getBufferStored();
                if (data != null)
                {
                    writtenBytes = await MPosConnection.writeAsync(data, 3, false);

                    if (writtenBytes != data.Length)
                    {
                        retValue = MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;
                    }
                    // The stored buffer is cleared after the write attempt even when that write
                    // was short, so the unsent bytes are not retried.
                    MPosConnection.clearBufferStored();
                }

                MPosDebug.WriteLine("LabelPrinterImplementation setTransaction : writtenBytes = " + writtenBytes.ToString(), debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation setTransaction : END", debugId);

                return retValue;
            }

            MPosDebug.WriteLine("LabelPrinterImplementation setTransaction : END", debugId);
            return MPosResultCodes.MPOS_OK;
        }

        public virtual async Task<int> setTextEncoding(int textEncoding)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setTextEncoding : START", debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation setTextEncoding : textEncoding = " + textEncoding.ToString(), debugId);

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setTextEncoding : MPOS_FAIL_NO_OPEN", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation setTextEncoding : END", debugId);
                return MPosResultCodes.MPOS_FAIL_NO_OPEN;
            }

            // Only values that match a member of MPosLabelCodePage are accepted.
            if (((MPosLabelCodePage[])Enum.GetValues(typeof(MPosLabelCodePage))).Any(x => (int)x == textEncoding) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setCharacterset : MPOS_FAIL_INVALID_PARAMETER", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation setCharacterset : END", debugId);
                return MPosResultCodes.MPOS_FAIL_INVALID_PARAMETER;
            }

            // The new code page is only stored in CodePage; no command is sent to the printer from
            // this method.
            CodePage = (MPosLabelCodePage)textEncoding; 

            MPosDebug.WriteLine("LabelPrinterImplementation setTextEncoding : END", debugId);
            return MPosResultCodes.MPOS_OK;
        }

        /// <summary>
        /// attempts to set the printing type.
        /// </summary>
        /// <returns>0 : success\n1000 : connection error\n1002 : not open\n1004 : invalid parameter</returns>
        public virtual async Task<int> setPrintingType(char printingType)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setPrintingType : START", debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation setPrintingType : printingType = " + printingType.ToString(), debugId);

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setPrintingType : MPOS_FAIL_NO_OPEN", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation setPrintingType : END", debugId);
                return MPosResultCodes.MPOS_FAIL_NO_OPEN;
            }

            // The character is compared by its numeric code, so it is accepted only when that code
            // equals the value of an MPosLabelPrintingType member.
            if (((MPosLabelPrintingType[])Enum.GetValues(typeof(MPosLabelPrintingType))).Any(x => (int)x == printingType) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setPrintingType : MPOS_FAIL_INVALID_PARAMETER", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation setPrintingType : END", debugId);
                return MPosResultCodes.MPOS_FAIL_INVALID_PARAMETER;
            }

            // The validated character follows "ST" directly, so a character c yields the line ST,
            // c, CR, LF.
            string sData = "ST" + printingType.ToString();

            byte[] data = System.Text.Encoding.ASCII.GetBytes(sData + "\r\n");
            int writtenBytes = await MPosConnection.writeAsync(data, 3, false);
            MPosDebug.WriteLine("PrinterImplementation setPrintingType : written bytes = " + writtenBytes.ToString(), debugId);

            MPosDebug.WriteLine("PrinterImplementation setPrintingType : END", debugId);

            if (writtenBytes <= 0)
            {
                return MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;
            }
            else
            {
                return MPosResultCodes.MPOS_OK;
            }
        }

        /// <summary>
        /// attempts to set the horizontal and vertical margins.
        /// </summary>
        /// <returns>0 : success\n1000 : connection error\n1002 : not open\n</returns>
        public virtual async Task<int> setMargin(int horizontalMargin, int verticalMargin)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setMargin : START", debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation setMargin : horizontalMargin = " + horizontalMargin.ToString() + ", verticalMargin = " + verticalMargin.ToString(), debugId);

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setMargin : MPOS_FAIL_NO_OPEN", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation setMargin : END", debugId);
                return MPosResultCodes.MPOS_FAIL_NO_OPEN;
            }

            // Negative margins are raised to 0 with no upper limit applied. For (-5, 12) the
            // command becomes "SM0,12" followed by CR LF.
            if (horizontalMargin < 0)
            {
                horizontalMargin = 0;
            }
            if (verticalMargin < 0)
            {
                verticalMargin = 0;
            }

            string sData = "SM";
            sData += horizontalMargin.ToString() + ",";
            sData += verticalMargin.ToString();

            byte[] data = System.Text.Encoding.ASCII.GetBytes(sData + "\r\n");
            var writtenBytes = await MPosConnection.writeAsync(data, 3, false);
            MPosDebug.WriteLine("PrinterImplementation setPrintingType : written bytes = " + writtenBytes.ToString(), debugId);

            MPosDebug.WriteLine("PrinterImplementation setPrintingType : END", debugId);

            // As in printBuffer, any positive byte count is treated as success.
            if (writtenBytes <= 0)
            {
                return MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;
            }
            else
            {
                return MPosResultCodes.MPOS_OK;
            }
        }

        /// <summary>
        /// attempts to move the stop position in length.
        /// </summary>
        /// <returns>0 : success\n1000 : invalid parameter</returns>
        public virtual async Task<int> moveStopPosition(bool bEnable, int stepQuantity)
        {
            // Sends a fixed three-byte sequence through directIO and returns the code that
            // directIO gives back.
            var result = await directIO(new byte[] { 0x10, 0x04, 0x04 });
            return result;
        }
    }
}
