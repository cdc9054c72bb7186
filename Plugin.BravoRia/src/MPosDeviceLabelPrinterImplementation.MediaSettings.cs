/*
 * Each method sends one ASCII text command that changes a media or print setting on an open label
 * printer: back-feed, label length and gap, width, buffer mode, speed, density, orientation and
 * print offset. Every method follows the same path. It logs its inputs and returns
 * MPOS_FAIL_NO_OPEN when IsOpen is false. It then validates or clamps its arguments and builds a
 * two-letter command followed by parameters. It ends the command with CR LF, encodes it as ASCII
 * and writes it through MPosConnection.writeAsync. None of these methods reads a reply, and none
 * stores a setting locally, so they can be called in any order once the device is open.
 */
using Plugin.BravoRia.Abstractions;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Plugin.BravoRia
{ 
    // ラベルプリンター用クラス
    internal partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    {


        /// <summary>
        /// Builds "SF1,&lt;stepQuantity&gt;" when enabled or "SF0" when disabled; for example, true
        /// and 10 produce "SF1,10". stepQuantity is sent exactly as given, with no clamping, and is
        /// left out entirely when disabled.
        /// </summary>
        public async Task<int> setBackFeedOption(bool bEnable, int stepQuantity)
        {
            int nRet = 0;
            string sMessage;
            int nWritingSize = 0;

            MPosDebug.WriteLine("LabelPrinterImplementation setBackFeedOption : START", debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation setBackFeedOption : bEnable = " + bEnable.ToString(), debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation setBackFeedOption : stepQuantity = " + stepQuantity.ToString(), debugId);

            // The open check comes before any command is built, so nothing reaches the connection
            // while the device is closed.
            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setBackFeedOption : MPOS_FAIL_NO_OPEN", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation setBackFeedOption : END", debugId);

                return (int)DeviceResultCodeStatus.MPOS_FAIL_NO_OPEN;   // オープン中でない
            }

            // The command starts with the two-letter code, and the enable flag and step count are
            // appended to it with a comma between them.
            sMessage = "SF";
            if (bEnable == true)
            {
                sMessage += "1,";
                sMessage += stepQuantity.ToString();
            }
            else
            {
                sMessage += "0";
            }

            // The CR LF terminator is appended before encoding; every method in this class writes
            // with the same two trailing arguments.
            nWritingSize = await MPosConnection.writeAsync(Encoding.ASCII.GetBytes(sMessage + "\r\n"), 3u, false);
            MPosDebug.WriteLine("PrinterImplementation setBackFeedOption : written bytes = " + nWritingSize.ToString(), debugId);

            MPosDebug.WriteLine("PrinterImplementation setBackFeedOption : END", debugId);
            // A written count of zero or less is reported as MPOS_FAIL_NO_REPLY. Any positive
            // count, even one byte, is reported as success, because no response from the printer
            // is checked.
            if (nWritingSize <= 0)
            {
                nRet = (int)DeviceResultCodeStatus.MPOS_FAIL_NO_REPLY;      // 失敗
            }
            else
            {
                nRet = (int)DeviceResultCodeStatus.MPOS_SUCCESS;            // 成功
            }
            return (nRet);

        }


        /// <summary>
        /// Sends "SL" with label length, gap length, media type and offset, after the same open
        /// check used by the other setters. Media type must match an MPosLabelMediaType value, and
        /// the three lengths are clamped at zero.
        /// </summary>
        public async Task<int> setLength(char mediaType, int labelLength, int gapLength, int offsetLength)
        {
            int nRet = 0;
            string sMessage;
            int nWritingSize = 0;

            MPosDebug.WriteLine("LabelPrinterImplementation setLength : START", debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation setLength : labelLength = "
                + labelLength.ToString()
                + ", gapLength = "
                + gapLength.ToString(), debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation setLength : mediaType = "
                + mediaType.ToString()
                + ", offsetLength = "
                + offsetLength.ToString(), debugId);

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setLength : MPOS_FAIL_NO_OPEN", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation setLength : END", debugId);

                return (int)DeviceResultCodeStatus.MPOS_FAIL_NO_OPEN;   // オープン中でない
            }
            // The char is compared by its UTF-16 code against the integer value of each
            // MPosLabelMediaType member. A character passes only if some member's value equals
            // that code; otherwise MPOS_FAIL_PARAMETER is returned and nothing is written.
            if (Enum.GetValues(typeof(MPosLabelMediaType)).Cast<int>().Any(x => x == mediaType) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setLength : MPOS_FAIL_INVALID_PARAMETER", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation setLength : END", debugId);
                return (int)DeviceResultCodeStatus.MPOS_FAIL_PARAMETER;     // パラメータ不正
            }
            // Negative lengths are raised to 0 instead of being rejected; there is no upper bound
            // on any of the three values.
            if (labelLength < 0)
            {
                labelLength = 0;
            }
            if (gapLength < 0)
            {
                gapLength = 0;
            }
            if (offsetLength < 0)
            {
                offsetLength = 0;
            }

            // The fields go out in the order label, gap, media type, offset, which differs from
            // the parameter order. For example, label 400, gap 24, offset -8 and a media character
            // c that passed the check give "SL400,24,c,0".
            sMessage = "SL";
            sMessage += labelLength.ToString() + ",";
            sMessage += gapLength.ToString() + ",";
            // ToString on a char writes the character itself, not its numeric code, so the media
            // type travels as a single letter between the commas.
            sMessage += mediaType.ToString() + ",";
            sMessage += offsetLength.ToString();

            nWritingSize = await MPosConnection.writeAsync(Encoding.ASCII.GetBytes(sMessage + "\r\n"), 3u, false);
            MPosDebug.WriteLine("PrinterImplementation setLength : written bytes = " + nWritingSize.ToString(), debugId);

            MPosDebug.WriteLine("PrinterImplementation setLength : END", debugId);
            if (nWritingSize <= 0)
            {
                nRet = (int)DeviceResultCodeStatus.MPOS_FAIL_NO_REPLY;      // 失敗
            }
            else
            {
                nRet = (int)DeviceResultCodeStatus.MPOS_SUCCESS;            // 成功
            }
            return (nRet);
        }


        /// <summary>
        /// Sends "SW" followed by the width. A negative width is clamped to 0, so -5 becomes "SW0";
        /// large values pass through unchanged.
        /// </summary>
        public async Task<int> setWidth(int labelWidth)
        {
            int nRet = 0;
            string sMessage;
            int nWritingSize = 0;

            MPosDebug.WriteLine("LabelPrinterImplementation setWidth : START", debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation setWidth : labelWidth = " + labelWidth.ToString(), debugId);

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setWidth : MPOS_FAIL_NO_OPEN", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation setWidth : END", debugId);

                return (int)DeviceResultCodeStatus.MPOS_FAIL_NO_OPEN;   // オープン中でない
            }
            if (labelWidth < 0)
            {
                labelWidth = 0;
            }

            // The width is written straight after the code with no separator.
            sMessage = "SW";
            sMessage += labelWidth.ToString();

            nWritingSize = await MPosConnection.writeAsync(Encoding.ASCII.GetBytes(sMessage + "\r\n"), 3u, false);
            MPosDebug.WriteLine("PrinterImplementation setWidth : written bytes = " + nWritingSize.ToString(), debugId);

            MPosDebug.WriteLine("PrinterImplementation setWidth : END", debugId);
            if (nWritingSize <= 0)
            {
                nRet = (int)DeviceResultCodeStatus.MPOS_FAIL_NO_REPLY;      // 失敗
            }
            else
            {
                nRet = (int)DeviceResultCodeStatus.MPOS_SUCCESS;            // 成功
            }
            return (nRet);
        }



        /// <summary>
        /// Sends "SB1" when the double buffer is to be enabled and "SB0" otherwise; the flag is the
        /// only parameter.
        /// </summary>
        public async Task<int> setBufferMode(bool doubleBufferEnable)
        {
            int nRet = 0;
            string sMessage;
            int nWritingSize = 0;

            MPosDebug.WriteLine("LabelPrinterImplementation setBufferMode : START", debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation setBufferMode : doubleBufferEnable = " + doubleBufferEnable.ToString(), debugId);

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setBufferMode : MPOS_FAIL_NO_OPEN", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation setBufferMode : END", debugId);

                return (int)DeviceResultCodeStatus.MPOS_FAIL_NO_OPEN;   // オープン中でない
            }

            sMessage = "SB";
            if (doubleBufferEnable == true)
            {
                sMessage += "1";
            }
            else
            {
                sMessage += "0";
            }

            nWritingSize = await MPosConnection.writeAsync(Encoding.ASCII.GetBytes(sMessage + "\r\n"), 3u, false);
            MPosDebug.WriteLine("PrinterImplementation setBufferMode : written bytes = " + nWritingSize.ToString(), debugId);

            MPosDebug.WriteLine("PrinterImplementation setBufferMode : END", debugId);
            if (nWritingSize <= 0)
            {
                nRet = (int)DeviceResultCodeStatus.MPOS_FAIL_NO_REPLY;      // 失敗
            }
            else
            {
                nRet = (int)DeviceResultCodeStatus.MPOS_SUCCESS;            // 成功
            }
            return (nRet);
        }


        /// <summary>
        /// Sends "SS" followed by the speed value. Negative speeds are clamped to 0; no upper limit
        /// is applied here.
        /// </summary>
        public async Task<int> setSpeed(int speed)
        {
            int nRet = 0;
            string sMessage;
            int nWritingSize = 0;

            MPosDebug.WriteLine("LabelPrinterImplementation setSpeed : START", debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation setSpeed : speed = " + speed.ToString(), debugId);

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setSpeed : MPOS_FAIL_NO_OPEN", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation setSpeed : END", debugId);

                return (int)DeviceResultCodeStatus.MPOS_FAIL_NO_OPEN;   // オープン中でない
            }
            if (speed < 0)
            {
                speed = 0;
            }

            sMessage = "SS";
            sMessage += speed.ToString();

            nWritingSize = await MPosConnection.writeAsync(Encoding.ASCII.GetBytes(sMessage + "\r\n"), 3u, false);
            MPosDebug.WriteLine("PrinterImplementation setSpeed : written bytes = " + nWritingSize.ToString(), debugId);

            MPosDebug.WriteLine("PrinterImplementation setSpeed : END", debugId);
            if (nWritingSize <= 0)
            {
                nRet = (int)DeviceResultCodeStatus.MPOS_FAIL_NO_REPLY;      // 失敗
            }
            else
            {
                nRet = (int)DeviceResultCodeStatus.MPOS_SUCCESS;            // 成功
            }
            return (nRet);
        }


        /// <summary>
        /// Sends "SD" followed by a density clamped to the range 0 to 20. For example, 25 becomes
        /// "SD20" and -3 becomes "SD0".
        /// </summary>
        public async Task<int> setDensity(int density)
        {
            int nRet = 0;
            string sMessage;
            int nWritingSize = 0;

            MPosDebug.WriteLine("LabelPrinterImplementation setDensity : START", debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation setDensity : density = " + density.ToString(), debugId);

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setDensity : MPOS_FAIL_NO_OPEN", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation setDensity : END", debugId);

                return (int)DeviceResultCodeStatus.MPOS_FAIL_NO_OPEN;   // オープン中でない
            }
            if (density < 0)
            {
                density = 0;
            }
            // The upper clamp runs after the lower one; since 0 is below 20, the order does not
            // change the result.
            if (density > 20)
            {
                density = 20;
            }

            sMessage = "SD";
            sMessage += density.ToString();

            nWritingSize = await MPosConnection.writeAsync(Encoding.ASCII.GetBytes(sMessage + "\r\n"), 3u, false);
            MPosDebug.WriteLine("PrinterImplementation setDensity : written bytes = " + nWritingSize.ToString(), debugId);

            MPosDebug.WriteLine("PrinterImplementation setDensity : END", debugId);
            if (nWritingSize <= 0)
            {
                nRet = (int)DeviceResultCodeStatus.MPOS_FAIL_NO_REPLY;      // 失敗
            }
            else
            {
                nRet = (int)DeviceResultCodeStatus.MPOS_SUCCESS;            // 成功
            }
            return (nRet);
        }


        /// <summary>
        /// Sends "SO" followed by the orientation character. It uses the same enum-value check as
        /// setLength, here against MPosLabelOrientation, and returns MPOS_FAIL_PARAMETER when no
        /// member's value equals the character's code.
        /// </summary>
        public async Task<int> setOrientation(char orientation)
        {
            int nRet = 0;
            string sMessage;
            int nWritingSize = 0;

            MPosDebug.WriteLine("LabelPrinterImplementation setOrientation : START", debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation setOrientation : orientation = " + orientation.ToString(), debugId);

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setOrientation : MPOS_FAIL_NO_OPEN", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation setOrientation : END", debugId);

                return (int)DeviceResultCodeStatus.MPOS_FAIL_NO_OPEN;   // オープン中でない
            }
            if (Enum.GetValues(typeof(MPosLabelOrientation)).Cast<int>().Any(x => x == orientation) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setOrientation : MPOS_FAIL_INVALID_PARAMETER", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation setOrientation : END", debugId);
                return (int)DeviceResultCodeStatus.MPOS_FAIL_PARAMETER;     // パラメータ不正
            }

            sMessage = "SO";
            // As in setLength, the character itself is appended, so the enum values must be the
            // command letters the device expects.
            sMessage += orientation.ToString();

            nWritingSize = await MPosConnection.writeAsync(Encoding.ASCII.GetBytes(sMessage + "\r\n"), 3u, false);
            MPosDebug.WriteLine("PrinterImplementation setOrientation : written bytes = " + nWritingSize.ToString(), debugId);

            MPosDebug.WriteLine("PrinterImplementation setOrientation : END", debugId);
            if (nWritingSize <= 0)
            {
                nRet = (int)DeviceResultCodeStatus.MPOS_FAIL_NO_REPLY;      // 失敗
            }
            else
            {
                nRet = (int)DeviceResultCodeStatus.MPOS_SUCCESS;            // 成功
            }
            return (nRet);
        }


        /// <summary>
        /// Sends "SA" with a signed offset clamped to the range -100 to 100. For example, 150
        /// becomes "SA100" and -250 becomes "SA-100".
        /// </summary>
        public async Task<int> setOffset(int offset)
        {
            int nRet = 0;
            string sMessage;
            int nWritingSize = 0;

            MPosDebug.WriteLine("LabelPrinterImplementation setOffset : START", debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation setOffset : offset = " + offset.ToString(), debugId);

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setOffset : MPOS_FAIL_NO_OPEN", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation setOffset : END", debugId);

                return (int)DeviceResultCodeStatus.MPOS_FAIL_NO_OPEN;   // オープン中でない
            }
            if (offset < -100)
            {
                offset = -100;
            }
            if (offset > 100)
            {
                offset = 100;
            }

            sMessage = "SA";
            // Only strictly positive values take the first branch. Zero and negative values take
            // the else branch, so 0 is written as "SA-0" and -30 as "SA-30".
            if (offset > 0)
            {
                sMessage += offset.ToString();
            }
            else
            {
                // The sign is flipped after clamping, so the magnitude stays between 0 and 100 and
                // the minus sign is written explicitly.
                offset *= -1;
                sMessage += "-" + offset.ToString();
            }

            // The offset command uses the same terminator, encoding and write call as the other
            // setters.
            nWritingSize = await MPosConnection.writeAsync(Encoding.ASCII.GetBytes(sMessage + "\r\n"), 3u, false);
            MPosDebug.WriteLine("PrinterImplementation setOffset : written bytes = " + nWritingSize.ToString(), debugId);

            MPosDebug.WriteLine("PrinterImplementation setOffset : END", debugId);
            // As in the other setters, only the byte count from the write decides the result, not
            // whether the printer accepted the offset.
            if (nWritingSize <= 0)
            {
                nRet = (int)DeviceResultCodeStatus.MPOS_FAIL_NO_REPLY;      // 失敗
            }
            else
            {
                nRet = (int)DeviceResultCodeStatus.MPOS_SUCCESS;            // 成功
            }
            return (nRet);
        }



    }
}
