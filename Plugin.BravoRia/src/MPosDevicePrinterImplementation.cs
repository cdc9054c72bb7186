/*
 * Builds printer command byte sequences and writes them through an IMPosConnection: text with
 * inline formatting tokens or font attributes, 1D and 2D barcodes, bitmap images, code pages, and
 * page or transaction mode. selectCommandMode and selectInterface set the command mode, interface
 * type and address. openService refuses an UNKNOWN mode, then builds and opens the connection, and
 * sets IsOpen only when the device's reply to a fixed request contains the expected marker text.
 * Most device operations first require IsOpen and a non-null MPosConnection, and turn the number
 * of bytes written into an MPosResultCodes value. Page-mode settings wait in the connection's
 * stored buffer; switching page or transaction mode off writes and clears that buffer. Status
 * reaches statusUpdateEvent either from a polling loop started by asbEnable(true), which runs
 * until AsbEnable turns false, or from a single checkPrinterStatus call.
 */
using Plugin.BravoRia.Abstractions;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.Graphics.Imaging;

namespace Plugin.BravoRia
{
    /**
     * @brief       MPosDevicePrinterImplementation class implementing MPosControllerPrinter interface.
     **/
    internal class MPosDevicePrinterImplementation : MPosControllerPrinter, MPosControllerDevices
    {
        /// <summary>
        /// Tag taken from DebugHelper.GetId in the constructor and passed to MPosDebug.WriteLine so
        /// that log lines from this instance can be told apart; several methods log without it.
        /// </summary>
        private string debugId;

        /// <summary>
        /// Passed to MPosConnectionBuilder.Current.Build in openService; it keeps the -1 set by the
        /// constructor, because no other member of this class assigns it.
        /// </summary>
        public int DeviceID { get; private set; }
        public MPosDeviceType DeviceType { get; private set; }
        /// <summary>
        /// Interface used by openService to build the connection. It is USB until selectInterface
        /// stores another defined MPosInterfaceType value while the device is closed.
        /// </summary>
        public MPosInterfaceType InterfaceType { get; private set; }
        /// <summary>
        /// Set to true only by openService, after the identification reply matches, and set to
        /// false by closeService. Most operations refuse to run unless it is true and
        /// MPosConnection is non-null.
        /// </summary>
        public bool IsOpen { get; private set; }
        /// <summary>
        /// Loop condition of printerStatusTask. asbEnable writes it and closeService clears it,
        /// which lets the polling loop end after its current pass.
        /// </summary>
        public bool AsbEnable { get; private set; }
        /// <summary>
        /// PageModeInOut and TransactionModeInOut mirror the flags of the same name on
        /// MPosConnection. The mode checks in setPagemode, setTransaction and the page-mode setters
        /// read the connection's flags, not these two.
        /// </summary>
        public bool PageModeInOut { get; private set; }
        public bool TransactionModeInOut { get; private set; }
        /// <summary>
        /// Chosen through selectCommandMode and copied onto the connection only inside openService,
        /// so a change made after opening does not reach the live connection. openService refuses
        /// UNKNOWN.
        /// </summary>
        public MPosCommandMode CommandMode { get; private set; }
        /// <summary>
        /// Address stored by selectInterface and handed to the connection builder; the constructor
        /// starts it as an empty string.
        /// </summary>
        public string ConnectionString { get; private set; }
        /// <summary>
        /// Created and opened by openService. It is set back to null on each failure after it has
        /// been built, and on closeService. Methods that talk to the device test it for null
        /// together with IsOpen.
        /// </summary>
        public IMPosConnection MPosConnection { get; private set; }

        /// <summary>
        /// Raised with a status value. printerStatusTask passes a sum of flags on each polling
        /// pass, and checkPrinterStatus passes a single code. printerStatusTask idles without
        /// reading while no handler is attached.
        /// </summary>
        public event Action<uint> statusUpdateEvent;
        /// <summary>
        /// When a handler is attached, directIO reads from the connection after its write and
        /// passes the result of readAsync to the handler unchecked.
        /// </summary>
        public event Action<byte[]> dataEvent;

        /**
         * @brief       Constructor for MPosDevicePrinterImplementation class
         * @param[in]   deviceType type of the device
         * @attention   none
         **/
        public MPosDevicePrinterImplementation(MPosDeviceType deviceType)
        {
            // A new instance starts closed, with status polling off, a USB interface, an empty
            // address, DeviceID -1 and no connection. CommandMode keeps its default enum value
            // until selectCommandMode is called.
            IsOpen = false;
            AsbEnable = false;

            DeviceID = -1;
            DeviceType = deviceType;
            InterfaceType = MPosInterfaceType.USB;
            ConnectionString = "";

            MPosConnection = null;

            debugId = DebugHelper.GetId(this);
        }

        /**
         * @brief       This function opens the device so that the device is available for operation.
         * @param[in]   timeout 
         * @retval      int Returns one of the #MPosResultCodes.
         * @attention   none
         **/
        public async Task<int> openService(uint timeout = 3)
        {
            MPosDebug.WriteLine("PrinterImplementation openService : START", debugId);
            MPosDebug.WriteLine("PrinterImplementation openService : ConnectionString = " + ConnectionString, debugId);
            MPosDebug.WriteLine("PrinterImplementation openService : CommandMode = " + CommandMode.ToString(), debugId);

            // A second openService on an open instance returns MPOS_ALREADY_OPEN and leaves the
            // existing connection untouched.
            if (IsOpen == true)
            {
                MPosDebug.WriteLine("PrinterImplementation openService : MPOS_ALREADY_OPEN", debugId);
                MPosDebug.WriteLine("PrinterImplementation openService : END", debugId);
                return MPosResultCodes.MPOS_ALREADY_OPEN;
            }

            // Checked before any connection is built, so an UNKNOWN CommandMode fails with
            // MPOS_FAIL_NOT_FOUND without touching the device.
            if (CommandMode == MPosCommandMode.UNKNOWN)
            {        
                MPosDebug.WriteLine("MPosDevicePrinterImplementation openService : END", debugId);
                return MPosResultCodes.MPOS_FAIL_NOT_FOUND;
            }

            // The builder chooses the connection from InterfaceType, ConnectionString and
            // DeviceID; a null result is reported as MPOS_FAIL_NOT_FOUND.
            MPosConnection = MPosConnectionBuilder.Current.Build(InterfaceType, ConnectionString, DeviceID);
            if (MPosConnection == null)
            {
                MPosDebug.WriteLine("PrinterImplementation openService : MPosConnectionBuilder.Current.Build failed.", debugId);
                MPosDebug.WriteLine("PrinterImplementation openService : END", debugId);
                return MPosResultCodes.MPOS_FAIL_NOT_FOUND;
            }

            // Copied before openAsync is called. This is the only place in this class where the
            // chosen mode reaches the connection.
            MPosConnection.CommandMode = CommandMode;

            try
            {
                // A successful open alone is not accepted. The device must also answer the fixed
                // request written next with text containing the expected marker; otherwise the
                // connection is closed again below.
                if (await MPosConnection.openAsync(timeout) == true)
                {
                    await MPosConnection.writeAsync(new byte[] { 0x1d, 0x49, 0x42 });

                    byte[] readData = await MPosConnection.readAsync();
                    if (readData != null)
                    {
                        // The reply bytes are read as ASCII. The appended spaces and line breaks
                        // only pad the logged text and do not change the Contains test below.
                        string printerInfo = Encoding.ASCII.GetString(readData) + " \n\n";
                        MPosDebug.WriteLine("PrinterImplementation openService : printerInfo = " + printerInfo + " ", debugId);

                        // Only this branch sets IsOpen and returns MPOS_OK. A failed openAsync, a
                        // null reply or a reply without the marker all fall through to the close
                        // below.
                        if (printerInfo.Contains("SELTETEC"))
                        {
                            IsOpen = true;
                            MPosDebug.WriteLine("PrinterImplementation openService : END", debugId);
                            return MPosResultCodes.MPOS_OK;
                        }
                    }
                }
                // Closing and nulling the connection keeps IsOpen false and MPosConnection null
                // together, which is the pair of values the guards in this class test.
                await MPosConnection.closeAsync();

                MPosConnection = null;
            }
            catch (Exception ex)
            {
                int lineNumber = 0;
                const string lineSearch = ":line ";
                var index = ex.StackTrace.LastIndexOf(lineSearch);
                if (index != -1)
                {
                    var lineNumberText = ex.StackTrace.Substring(index + lineSearch.Length);
                    // int.TryParse accepts only digits with optional surrounding white space. If
                    // any other text follows the number, parsing fails and lineNumber stays 0.
                    int.TryParse(lineNumberText, out lineNumber);
                }
                MPosDebug.WriteLine("PrinterImplementation openService : lineNumber = " + lineNumber.ToString(), debugId);
                // Closes the connection if the exception left it assigned, so a failed open still
                // ends with MPosConnection null.
                if (MPosConnection != null)
                {
                    await MPosConnection.closeAsync();
                    MPosConnection = null;
                }
            }

            MPosDebug.WriteLine("PrinterImplementation openService : END", debugId);
            // Each failure after the command-mode check, including exceptions, is reported as
            // MPOS_FAIL_NOT_FOUND.
            return MPosResultCodes.MPOS_FAIL_NOT_FOUND;
        }

        /**
         * @brief       This function closes the device so that the device becomes unavailable for operation.
         * @param[in]   closeTimeout The timeout value of this function in milliseconds.
         * @retval      int Returns one of the #MPosResultCodes.
         * @attention   none
         **/
        public async Task<int> closeService(uint closeTimeout = 0)
        {
            MPosDebug.WriteLine("PrinterImplementation closeService : START", debugId);
            // The flags are cleared before the connection is closed, so a running
            // printerStatusTask sees AsbEnable false at its next loop check and stops.
            IsOpen = false;
            AsbEnable = false;

            if (MPosConnection != null)
            {
                // closeTimeout is passed to closeAsync unchanged. With no connection nothing is
                // closed, and the method returns MPOS_OK whether or not the device was open.
                await MPosConnection.closeAsync(closeTimeout);
                MPosConnection = null;
            }

            MPosDebug.WriteLine("PrinterImplementation closeService : END", debugId);
            return MPosResultCodes.MPOS_OK;
        }

        /**
         * @brief       This function returns that device is open or not.
         * @param[in]   none
         * @retval      bool true: open, false: not open
         * @attention   none
         **/
        public bool isOpen()
        {
            return IsOpen;
        }

        /**
         * @brief       This function can use to send the specific command to device directly.
         * @param[in]   data the specific command(byte array)
         * @retval      int Returns one of the #MPosResultCodes.
         * @attention   none
         **/
        public async Task<int> directIO(byte[] data)
        {
            int retValue = 0;

            MPosDebug.WriteLine("PrinterImplementation directIO : START", debugId);

            // Same open check as the other device operations: without an open device, nothing is
            // written or read.
            if ((IsOpen == false) || (MPosConnection == null))
            {
                MPosDebug.WriteLine("PrinterImplementation directIO : MPOS_FAIL_NO_OPEN", debugId);
                MPosDebug.WriteLine("PrinterImplementation directIO : END", debugId);
                return MPosResultCodes.MPOS_FAIL_NO_OPEN;
            }

            retValue = 0;
            // A null data array skips the write but leaves retValue at 0, so the call reports
            // MPOS_FAIL_ERROR_FAILURE even if a reply is read below.
            if (data != null)
            {
                MPosDebug.WriteLine("PrinterImplementation directIO : data.Length = " + data.Length.ToString(), debugId);
                retValue = await MPosConnection.writeAsync(data);
                MPosDebug.WriteLine("PrinterImplementation directIO : written bytes = " + retValue.ToString(), debugId);
            }
            MPosDebug.WriteLine("PrinterImplementation directIO : END", debugId);

            // The read happens only when a dataEvent handler is attached. It comes after the
            // write, whatever number of bytes was written, and its result goes straight to the
            // handler.
            if (dataEvent != null)
            {
                var bytes = await MPosConnection.readAsync();
                dataEvent(bytes);
            }

            // Success means writeAsync reported at least one written byte, so a partial write
            // still counts as MPOS_OK.
            if (retValue <= 0)
                return MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;

            return MPosResultCodes.MPOS_OK;
        }

        /**
          * @brief       This function to get bytes of escape commands(internal use in printText function).
          * @param       ref string data(to be parced it for escape command)
          * @retval      byte[] escape command bytes
          * @attention   none
          **/
        public byte[] getEscapeCharCmd(ref string data)
        {
            // data must be non-null, because its Length is read for this log line. On a match the
            // token is removed from the front of data through the ref parameter and the command
            // bytes are returned; printText then sends the remaining text after them.
            MPosDebug.WriteLine("PrinterImplementation getEscapeCharCmd : data = " + data + ", length = " + data.Length, debugId);

            // Each branch compares the first N characters with one token, using the whole string
            // when it is shorter, so a string shorter than a token never matches it. For example,
            // data "!rvCabc" returns the reverse-off bytes and leaves data as "abc".
            if (data.Substring(0, ((data.Length >= 4) ? 4 : data.Length)).CompareTo("!rvC") == 0)
            {
                // The remainder becomes the empty string when the token was the whole input;
                // otherwise it is the text after the token.
                data = (data.Length == 4) ? "" : data.Substring(4, data.Length - 4);

                return new byte[] { MPosCommandBytes.GS, (byte)'B', 0 };    // GS B n     <=  n = 1: Reverse Color ON, n = 0: Reverse Color OFF(default)
            }
            else if (data.Substring(0, ((data.Length >= 3) ? 3 : data.Length)).CompareTo("!uC") == 0)
            {
                data = (data.Length == 3) ? "" : data.Substring(3, data.Length - 3);

                return new byte[] { MPosCommandBytes.ESC, (byte)'-', 0 };    // ESC - n    <=  n = 0 or 48: Turns off underline mode, n = 1 or 49: Turns on underline mode (1 dot thick), n = 2 or 50: Turns on underline mode (2 dots thick)
            }
            // This test starts a new if instead of continuing the else-if chain. Because each
            // earlier branch returns, it still runs only when no earlier token matched.
            if (data.Substring(0, ((data.Length >= 3) ? 3 : data.Length)).CompareTo("rvC") == 0)
            {
                data = (data.Length == 3) ? "" : data.Substring(3, data.Length - 3);

                return new byte[] { MPosCommandBytes.GS, (byte)'B', 1 }; // GS B n     <=  n = 1: Reverse Color ON, n = 0: Reverse Color OFF(default)
            }
            else if (data.Substring(0, ((data.Length >= 3) ? 3 : data.Length)).CompareTo("!bC") == 0)
            {
                data = (data.Length == 3) ? "" : data.Substring(3, data.Length - 3);

                return new byte[] { MPosCommandBytes.ESC, (byte)'E', 0 };    // ESC E n    <=  n = 0 or 48: Turns off emphasized mode, n = 1 or 49: Turns on emphasized mode
            }
            else if (data.Substring(0, ((data.Length >= 3) ? 3 : data.Length)).CompareTo("1hC") == 0)
            {
                // Height tokens 1hC to 8hC, here and in the branches below, return GS ! with n =
                // 16 × (k − 1). For example, 3hC gives 32 and 8hC gives 112; only the height part
                // of n is set.
                data = (data.Length == 3) ? "" : data.Substring(3, data.Length - 3);

                return new byte[] { MPosCommandBytes.GS, (byte)'!', 0 };  //GS ! n
            }
            else if (data.Substring(0, ((data.Length >= 3) ? 3 : data.Length)).CompareTo("2hC") == 0)
            {
                data = (data.Length == 3) ? "" : data.Substring(3, data.Length - 3);

                return new byte[] { MPosCommandBytes.GS, (byte)'!', 16 }; // GS ! n   <= 2x normal height
            }
            else if (data.Substring(0, ((data.Length >= 3) ? 3 : data.Length)).CompareTo("3hC") == 0)
            {
                data = (data.Length == 3) ? "" : data.Substring(3, data.Length - 3);

                return new byte[] { MPosCommandBytes.GS, (byte)'!', 32 }; // GS ! n   <= 3x normal height
            }
            else if (data.Substring(0, ((data.Length >= 3) ? 3 : data.Length)).CompareTo("4hC") == 0)
            {
                data = (data.Length == 3) ? "" : data.Substring(3, data.Length - 3);

                return new byte[] { MPosCommandBytes.GS, (byte)'!', 48 }; // GS ! n   <= 4x normal height
            }
            else if (data.Substring(0, ((data.Length >= 3) ? 3 : data.Length)).CompareTo("5hC") == 0)
            {
                data = (data.Length == 3) ? "" : data.Substring(3, data.Length - 3);

                return new byte[] { MPosCommandBytes.GS, (byte)'!', 64 }; // GS ! n   <= 5x normal height
            }
            else if (data.Substring(0, ((data.Length >= 3) ? 3 : data.Length)).CompareTo("6hC") == 0)
            {
                data = (data.Length == 3) ? "" : data.Substring(3, data.Length - 3);

                return new byte[] { MPosCommandBytes.GS, (byte)'!', 80 }; // GS ! n   <= 6x normal height
            }
            else if (data.Substring(0, ((data.Length >= 3) ? 3 : data.Length)).CompareTo("7hC") == 0)
            {
                data = (data.Length == 3) ? "" : data.Substring(3, data.Length - 3);

                return new byte[] { MPosCommandBytes.GS, (byte)'!', 96 }; // GS ! n   <= 7x normal height
            }
            else if (data.Substring(0, ((data.Length >= 3) ? 3 : data.Length)).CompareTo("8hC") == 0)
            {
                data = (data.Length == 3) ? "" : data.Substring(3, data.Length - 3);

                return new byte[] { MPosCommandBytes.GS, (byte)'!', 112 }; // GS ! n   <= 8x normal height
            }
            else if (data.Substring(0, ((data.Length >= 3) ? 3 : data.Length)).CompareTo("1vC") == 0)
            {
                // Width tokens 1vC to 8vC return GS ! with n = k − 1, so 4vC gives 3. Each size
                // token sends a complete n, so a height token followed by a width token does not
                // add up to both in the bytes sent.
                data = (data.Length == 3) ? "" : data.Substring(3, data.Length - 3);

                return new byte[] { MPosCommandBytes.GS, (byte)'!', 0 };   // GS ! n   <= normal size
            }
            else if (data.Substring(0, ((data.Length >= 3) ? 3 : data.Length)).CompareTo("2vC") == 0)
            {
                data = (data.Length == 3) ? "" : data.Substring(3, data.Length - 3);

                return new byte[] { MPosCommandBytes.GS, (byte)'!', 1 };  // GS ! n   <= double-width
            }
            else if (data.Substring(0, ((data.Length >= 3) ? 3 : data.Length)).CompareTo("3vC") == 0)
            {
                data = (data.Length == 3) ? "" : data.Substring(3, data.Length - 3);

                return new byte[] { MPosCommandBytes.GS, (byte)'!', 2 };  // GS ! n   <= 3x normal width
            }
            else if (data.Substring(0, ((data.Length >= 3) ? 3 : data.Length)).CompareTo("4vC") == 0)
            {
                data = (data.Length == 3) ? "" : data.Substring(3, data.Length - 3);

                return new byte[] { MPosCommandBytes.GS, (byte)'!', 3 };  // GS ! n   <= 4x normal width
            }
            else if (data.Substring(0, ((data.Length >= 3) ? 3 : data.Length)).CompareTo("5vC") == 0)
            {
                data = (data.Length == 3) ? "" : data.Substring(3, data.Length - 3);

                return new byte[] { MPosCommandBytes.GS, (byte)'!', 4 };  // GS ! n   <= 5x normal width
            }
            else if (data.Substring(0, ((data.Length >= 3) ? 3 : data.Length)).CompareTo("6vC") == 0)
            {
                data = (data.Length == 3) ? "" : data.Substring(3, data.Length - 3);

                return new byte[] { MPosCommandBytes.GS, (byte)'!', 5 };  // GS ! n   <= 6x normal width
            }
            else if (data.Substring(0, ((data.Length >= 3) ? 3 : data.Length)).CompareTo("7vC") == 0)
            {
                data = (data.Length == 3) ? "" : data.Substring(3, data.Length - 3);

                return new byte[] { MPosCommandBytes.GS, (byte)'!', 6 };  // GS ! n   <= 7x normal width
            }
            else if (data.Substring(0, ((data.Length >= 3) ? 3 : data.Length)).CompareTo("8vC") == 0)
            {
                data = (data.Length == 3) ? "" : data.Substring(3, data.Length - 3);

                return new byte[] { MPosCommandBytes.GS, (byte)'!', 7 };  // GS ! n   <= 8x normal width
            }
            else if (data.Substring(0, ((data.Length >= 2) ? 2 : data.Length)).CompareTo("aM") == 0)
            {
                // The font tokens aM, bM and cM return a four-byte sequence that starts with 8
                // rather than ESC. Its last byte is the font letter.
                data = (data.Length == 2) ? "" : data.Substring(2, data.Length - 2);

                return new byte[] { 8, (byte)'M', 0, (byte)'A' };       // font A
            }
            else if (data.Substring(0, ((data.Length >= 2) ? 2 : data.Length)).CompareTo("bM") == 0)
            {
                data = (data.Length == 2) ? "" : data.Substring(2, data.Length - 2);

                return new byte[] { 8, (byte)'M', 0, (byte)'B' };       // font B
            }
            else if (data.Substring(0, ((data.Length >= 2) ? 2 : data.Length)).CompareTo("cM") == 0)
            {
                data = (data.Length == 2) ? "" : data.Substring(2, data.Length - 2);

                return new byte[] { 8, (byte)'M', 0, (byte)'C' };       // font C
            }
            else if (data.Substring(0, ((data.Length >= 2) ? 2 : data.Length)).CompareTo("lA") == 0)
            {
                // Alignment tokens lA, cA and rA return the justification command with n set to 0,
                // 1 and 2 respectively.
                data = (data.Length == 2) ? "" : data.Substring(2, data.Length - 2);

                return new byte[] { MPosCommandBytes.ESC, (byte)'a', 0 };   // ESC a n    <=  n = 0 or 48: Left justification, n = 1 or 49: Center, n = 2 or 50: Right justification
            }
            else if (data.Substring(0, ((data.Length >= 2) ? 2 : data.Length)).CompareTo("cA") == 0)
            {
                data = (data.Length == 2) ? "" : data.Substring(2, data.Length - 2);

                return new byte[] { MPosCommandBytes.ESC, (byte)'a', 1 };   // ESC a n    <=  n = 0 or 48: Left justification, n = 1 or 49: Center, n = 2 or 50: Right justification
            }
            else if (data.Substring(0, ((data.Length >= 2) ? 2 : data.Length)).CompareTo("rA") == 0)
            {
                data = (data.Length == 2) ? "" : data.Substring(2, data.Length - 2);

                return new byte[] { MPosCommandBytes.ESC, (byte)'a', 2 };   // ESC a n    <=  n = 0 or 48: Left justification, n = 1 or 49: Center, n = 2 or 50: Right justification
            }
            else if (data.Substring(0, ((data.Length >= 2) ? 2 : data.Length)).CompareTo("bC") == 0)
            {
                // bC and uC switch emphasis and underline on, uC with n = 2, while !bC and !uC
                // above send 0 to switch them off.
                data = (data.Length == 2) ? "" : data.Substring(2, data.Length - 2);

                return new byte[] { MPosCommandBytes.ESC, (byte)'E', 1 };    // ESC E n    <=  n = 0 or 48: Turns off emphasized mode, n = 1 or 49: Turns on emphasized mode
            }
            else if (data.Substring(0, ((data.Length >= 2) ? 2 : data.Length)).CompareTo("uC") == 0)
            {
                data = (data.Length == 2) ? "" : data.Substring(2, data.Length - 2);

                return new byte[] { MPosCommandBytes.ESC, (byte)'-', 2 };    // ESC - n    <=  n = 0 or 48: Turns off underline mode, n = 1 or 49: Turns on underline mode (1 dot thick), n = 2 or 50: Turns on underline mode (2 dots thick)
            }
            else if (data.Substring(0, ((data.Length >= 2) ? 2 : data.Length)).CompareTo("1C") == 0)
            {
                // The short forms 1C, 2C and 3C give the same n as 1hC, 2hC and 2vC respectively:
                // 0, 16 and 1.
                data = (data.Length == 2) ? "" : data.Substring(2, data.Length - 2);

                return new byte[] { MPosCommandBytes.GS, (byte)'!', 0 };  // GS ! n    <= normal size
            }
            else if (data.Substring(0, ((data.Length >= 2) ? 2 : data.Length)).CompareTo("2C") == 0)
            {
                data = (data.Length == 2) ? "" : data.Substring(2, data.Length - 2);

                return new byte[] { MPosCommandBytes.GS, (byte)'!', 16 }; // GS ! n    <= 2x normal height
            }
            else if (data.Substring(0, ((data.Length >= 2) ? 2 : data.Length)).CompareTo("3C") == 0)
            {
                data = (data.Length == 2) ? "" : data.Substring(2, data.Length - 2);

                return new byte[] { MPosCommandBytes.GS, (byte)'!', 1 }; // GS ! n   <= double-width
            }
            /*
             * below bytes for normal printText without attribute
             */
            if (data.Substring(0, ((data.Length >= 1) ? 1 : data.Length)).CompareTo("N") == 0)
            {
                // N sends one combined sequence: the aM font bytes, left alignment, emphasis off,
                // reverse off and normal size. Underline is not among them, so a preceding uC
                // stays in effect.
                data = (data.Length == 1) ? "" : data.Substring(1, data.Length - 1);

                return new byte[] { 8, (byte)'M', 0, (byte)'A', MPosCommandBytes.ESC, (byte)'a', 0, MPosCommandBytes.ESC, (byte)'E', 0, MPosCommandBytes.GS, (byte)'B', 0, MPosCommandBytes.GS, (byte)'!', 0 };
            }

            MPosDebug.WriteLine("PrinterImplementation getEscapeCharCmd : NO MATCH", debugId);

            // With no match, data is left unchanged and null is returned; printText then encodes
            // the whole piece, token letters included, as plain text.
            return null;
        }   // getEscapeCharCmd

        /**
         * @brief       This function to get bytes of bar code subset data(internal use in print1DBarcode function).
         * @param       string data(to be parced it for bar code 128 subset) and byte[] attributeCmd(to be set a parameter of function character after edit)
         * @retval      byte[] of barcode 128 subset attribute commands
         * @attention   none
         **/
        public byte[] getCode128SubsetData(string data, byte[] attributeCmd)
        {
            // parsedCnt starts at 2 because the two leading characters are copied unchanged and
            // the packed digit pairs are written after them.
            int iValue = 0;
            int parsedCnt = 2;
            byte[] originalCodeData = null;
            byte[] parsedCodeData = null;

            // Subset C packing applies only when data starts with "{C", everything after it is a
            // decimal digit, and the total length is even. data needs at least two characters, or
            // Substring throws; print1DBarcode catches that and reports MPOS_FAIL_ERROR_FAILURE.
            if ((data.Substring(0, 2).CompareTo("{C") == 0) && data.Substring(2, data.Length - 2).All(c => c >= '0' && c <= '9') && ((data.Length % 2) == 0))
            {
                originalCodeData = Encoding.ASCII.GetBytes(data); //Encoding.ASCII : 0x30~0x39

                // Two digits become one byte, so the output holds the two prefix bytes plus half
                // the digits: "{C1234" (6 characters) gives 6 / 2 + 1 = 4 bytes, and "{C" alone
                // gives just the 2 prefix bytes.
                parsedCodeData = new byte[(originalCodeData.Length / 2) + 1];
                Buffer.BlockCopy(originalCodeData, 0, parsedCodeData, 0, 2);
                for (int i = 2; i < data.Length; i += 2)
                {
                    // Turns an ASCII digit pair into its two-digit value: '1','2' gives 49 × 10 −
                    // 480 = 10, plus 50 − 48 = 2, so 12. "{C1234" therefore yields '{', 'C', 12,
                    // 34.
                    iValue = (originalCodeData[i] * 10) - 480;
                    iValue += originalCodeData[i + 1] - 48;
                    parsedCodeData[parsedCnt++] = (byte)iValue;
                }

                MPosDebug.WriteLine("PrinterImplementation getCode128SubsetData : parsedCodeData.Length = " + parsedCodeData.Length);

                // Index 18 is the data-length byte of print1DBarcode's header, so the character
                // count written there earlier is replaced by the packed length (4 in the example
                // above). This is the only place where the method changes attributeCmd.
                attributeCmd[18] = (byte)parsedCodeData.Length;
            }
            else // NOT MATCH
            {
                // Any other input is sent as plain ASCII and attributeCmd keeps the length set by
                // the caller. For example, "{C123" has odd length and is not packed.
                parsedCodeData = Encoding.ASCII.GetBytes(data);
            }

            return parsedCodeData;
        }   // getCode128SubsetData

        /**
         * @brief       This function to get bytes of attribute commands(internal use in printText function).
         * @param       MPosFontAttribute attribute(font type, alignment and so on)
         * @retval      byte[] of font attribute commands
         * @attention   none
         **/
        public byte[] getFontAttributeCommand(MPosFontAttribute attribute)
        {
            // A null attribute gives null; both printText overloads call this method only when
            // attribute is non-null.
            if (attribute == null)
                return null;

            // Six three-byte commands, with their parameters at index 2 (alignment), 5 (font), 8
            // (emphasis), 11 (underline), 14 (reverse) and 17 (size). Each parameter starts at 0,
            // and the code below overwrites only these positions, except in the default alignment
            // case.
            byte[] fontAttCmd = new byte[] { MPosCommandBytes.ESC, (byte)'a', 0, MPosCommandBytes.ESC, (byte)'M', 0, MPosCommandBytes.ESC, (byte)'E', 0, MPosCommandBytes.ESC, (byte)'-', 0, MPosCommandBytes.GS, (byte)'B', 0, MPosCommandBytes.GS, (byte)'!', 0 };

            switch (attribute.Alignment)
            {
                // An alignment outside LEFT, CENTER and RIGHT zeroes the first two bytes of the
                // alignment command, so the block starts with three zero bytes instead of an
                // alignment setting.
                default:
                    fontAttCmd[0] = 0;
                    fontAttCmd[1] = 0;
                    break;
                case MPosAlignment.LEFT:
                    fontAttCmd[2] = 0;            // left align (0 or 48)
                    break;
                case MPosAlignment.CENTER:
                    fontAttCmd[2] = 1;            // center align (1 or 49)
                    break;
                case MPosAlignment.RIGHT:
                    fontAttCmd[2] = 2;            // right align (2 or 50)
                    break;
            }

            // Font types without a case leave the font parameter at 0, the same value ANK_FONTA
            // sets.
            switch (attribute.FontType)
            {
                case MPosFontType.ANK_FONTA:        // font A
                    fontAttCmd[5] = 0;
                    break;
                case MPosFontType.ANK_FONTB:        // font B
                    fontAttCmd[5] = 1;
                    break;
                case MPosFontType.CHINESE_SIMPLE:   // Chinese Simple Font C
                    fontAttCmd[5] = 2;
                    break;
            }

            if (attribute.Bold == true)
            {
                fontAttCmd[8] = 1;
            }

            // Underline values other than NORMAL and DOUBLE leave the parameter at 0.
            switch (attribute.Underline)
            {
                case MPosFontUnderline.NORMAL:          //normal undeline
                    fontAttCmd[11] = 1;
                    break;
                case MPosFontUnderline.DOUBLE:          //double undeline
                    fontAttCmd[11] = 2;
                    break;
            }

            if (attribute.Reverse == true)
            {
                fontAttCmd[14] = 1;
            }

            // Height is scaled by 16 so it can be compared with Width. As the size tokens in
            // getEscapeCharCmd show, height steps by 16 in the size byte and width by 1; the three
            // branches below build that byte at index 17.
            int[] fontSize = new int[2];
            fontSize[0] = Convert.ToInt32(attribute.Height) * 16;
            fontSize[1] = Convert.ToInt32(attribute.Width);

            MPosDebug.WriteLine("PrinterImplementation getFontAttributeCommand : attribute.Height = " + attribute.Height.ToString(), debugId);
            MPosDebug.WriteLine("PrinterImplementation getFontAttributeCommand : attribute.Width = " + attribute.Width.ToString(), debugId);
            MPosDebug.WriteLine("PrinterImplementation getFontAttributeCommand : fontSize[0] = " + fontSize[0].ToString(), debugId);
            MPosDebug.WriteLine("PrinterImplementation getFontAttributeCommand : fontSize[1] = " + fontSize[1].ToString(), debugId);

            // The scaled values are equal when, for example, Height and Width both convert to 0,
            // which gives a size byte of 0.
            if (fontSize[0] == fontSize[1])     // a normal setting
            {
                fontAttCmd[17] = (byte)(Convert.ToInt32(attribute.Width) | Convert.ToInt32(attribute.Height));
            }
            else if (fontSize[0] < fontSize[1]) // change character width
            {
                // Width is larger: value is Width − 16 × Height, and Height + value / 16 is ORed
                // with Width. Width 1 and Height 0 give value 1 and 0 + 1 / 16 = 0, so the byte is
                // 1.
                int value = fontSize[1] - fontSize[0];
                MPosDebug.WriteLine("PrinterImplementation getFontAttributeCommand : value = " + value.ToString(), debugId);
                fontAttCmd[17] = (byte)(Convert.ToInt32(attribute.Width) | Convert.ToInt32((int)attribute.Height + (value / 16)));
            }
            else          // fontSize[0] > fontSize[1] // change character height
            {
                // Height is larger: value is 16 × Height − Width and is added to Width. Height 1
                // with Width 1 gives value 15 and (1 + 15) | 1 = 17; Height 1 with Width 0 gives
                // 16 | 1 = 17 as well.
                int value = fontSize[0] - fontSize[1];
                MPosDebug.WriteLine("PrinterImplementation getFontAttributeCommand : value = " + value.ToString(), debugId);
                fontAttCmd[17] = (byte)(Convert.ToInt32((int)attribute.Width + value) | Convert.ToInt32(attribute.Height));
            }

            MPosDebug.WriteLine("PrinterImplementation getFontAttributeCommand : fontAttCmd[17] = " + fontAttCmd[17].ToString(), debugId);
            return fontAttCmd;
        }   // getFontAttributeCommand

        /**
         * @brief       This function to get bytes of encoded text data(internal use in printText function).
         * @param       string data(to be converted to encoded text byte array)
         * @retval      byte[] of encoded text
         * @attention   none
         **/
        private byte[] getEncodedTextData(string data, MPosFontAttribute attribute = null)
        {
            byte[] encodedData = null;
            
            // Empty text gives null rather than an empty array; the ESC-splitting path in
            // printText tests for null before copying.
            if (data.Length <= 0)
            {
                return null;
            }
            // Registers the code-page encoding provider on every call so that Encoding.GetEncoding
            // can return legacy code pages such as 437, which the platform does not provide by
            // default.
            Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

            // Without an attribute, the text is encoded with the CodePage of a freshly constructed
            // MPosFontAttribute.
            if (attribute == null)
            {
                encodedData = Encoding.GetEncoding(new MPosFontAttribute().CodePage).GetBytes(data);

                return encodedData;
            }

            switch ((MPosCodePage)attribute.CodePage)
            {
                // For these code pages the caller's text is not encoded at all. The fixed words
                // NOT SUPPORTED CODEPAGE, in code page 437, are returned and printed in its place.
                case MPosCodePage.THAI42:
                case MPosCodePage.FARSI:
                case MPosCodePage.THAI14:
                case MPosCodePage.WPC1255:
                case MPosCodePage.WPC1256:
                case MPosCodePage.GBK24:
                case MPosCodePage.GBK27:
                case MPosCodePage.GBK31:
                case MPosCodePage.ARABIC:
                case MPosCodePage.WPC1256_2:
                    encodedData = Encoding.GetEncoding(437).GetBytes("NOT SUPPORTED CODEPAGE");
                    break;
                default:
                    // Any other CodePage value goes straight to Encoding.GetEncoding as a code
                    // page number. GetEncoding throws for numbers it does not know, and printText
                    // catches that and reports failure.
                    encodedData = Encoding.GetEncoding(attribute.CodePage).GetBytes(data);
                    break;
            }

            return encodedData;
        }   // getEncodedTextData

        /**
         * @brief       This function is to enable that an event must be generated when the device status is changed.
         *              The enable is "true", the event delegate to indicate that various device errors or the errors restored must be generated.
         * @param[in]   enable "false: still disable, "true" : enable
         * @retval      int Returns one of the #MPosResultCodes.
         * @attention   none
         **/
        public int asbEnable(bool enable)
        {
            MPosDebug.WriteLine("PrinterImplementation asbEnable : START");

            // Status reporting needs an open device and a connection; without them nothing is
            // started and AsbEnable is left as it was.
            if ((IsOpen == false) || (MPosConnection == null))
            {
                MPosDebug.WriteLine("PrinterImplementation asbEnable : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation asbEnable : END");
                return MPosResultCodes.MPOS_FAIL_NO_OPEN;
            }

            MPosDebug.WriteLine("PrinterImplementation asbEnable : enable = " + enable.ToString());

            // A polling task starts only on the change from off to on. Enabling twice does not
            // start a second loop, and disabling just clears AsbEnable so that the running loop
            // exits.
            if ((AsbEnable == false) && (enable == true))
            {
                // writeAsync is called without await and printerStatusTask is async void, so the
                // lambda returns at once and the result of the write is never checked.
                Task.Factory.StartNew(() =>
                {
                    MPosConnection.writeAsync(new byte[] { 0x1d, 0x61, 0xff }, 3);
                    printerStatusTask();
                });
            }

            // Set after the task has started. printerStatusTask waits 100 ms before it first reads
            // AsbEnable, which leaves time for this assignment.
            AsbEnable = enable;

            MPosDebug.WriteLine("PrinterImplementation asbEnable : END");

            return MPosResultCodes.MPOS_OK;
        }

        /**
         * @brief       This function is internal printer status task function
         * @param[in]   none
         * @retval      none
         * @attention   none
         **/
        private async void printerStatusTask()
        {
            // Each pass rebuilds a sum of flags: 1 for cover open, 2 for paper empty and 4 for
            // paper near end.
            uint statusUpdateValue = 0;

            MPosDebug.WriteLine("PrinterImplementation printerStatusTask : START");

            await Task.Delay(100);

            // Runs until AsbEnable is false when the condition is checked, which asbEnable(false)
            // and closeService both cause.
            while (AsbEnable == true)
            {
                statusUpdateValue = 0;
                try
                {
                    // With no handler, the pass skips reading and only waits 200 ms. continue
                    // bypasses the delay at the bottom, so the idle wait is not doubled.
                    if (statusUpdateEvent == null)
                    {
                        await Task.Delay(200);
                        continue;
                    }

                    byte[] readData = null;
                    // The connection is re-read on each pass because closeService can set it to
                    // null while the loop runs; with no connection, the pass reports 0.
                    if (MPosConnection != null)
                        readData = await MPosConnection.readAsync(1);

                    // A reply shorter than four bytes leaves the value at 0, and 0 is still
                    // reported below, so subscribers receive a no-error status on each pass
                    // without data.
                    if (readData != null && readData.Length >= 4)
                    {
                        MPosDebug.WriteLine("PrinterImplementation printerStatusTask : bytes read = " + readData.Length.ToString());
                        MPosDebug.WriteLine("PrinterImplementation printerStatusTask : readData[0] = 0x" + readData[0].ToString("X2"));
                        MPosDebug.WriteLine("PrinterImplementation printerStatusTask : readData[1] = 0x" + readData[1].ToString("X2"));
                        MPosDebug.WriteLine("PrinterImplementation printerStatusTask : readData[2] = 0x" + readData[2].ToString("X2"));
                        MPosDebug.WriteLine("PrinterImplementation printerStatusTask : readData[3] = 0x" + readData[3].ToString("X2"));

                        // Only three conditions change the value; the cash drawer and autocutter
                        // bits are only logged. Flags add up, so cover open and paper empty
                        // together give 1 + 2 = 3.
                        if ((readData[0] & 4) != 0)
                        {
                            MPosDebug.WriteLine("PrinterImplementation printerStatusTask : CASHDRAWER_OPEN");
                        }
                        if ((readData[0] & 32) != 0)
                        {
                            MPosDebug.WriteLine("PrinterImplementation printerStatusTask : COVER_OPEN");
                            statusUpdateValue += 1;
                        }
                        if ((readData[1] & 8) != 0)
                        {
                            MPosDebug.WriteLine("PrinterImplementation printerStatusTask : AUTOCUTTER_ERROR");
                        }
                        if ((readData[2] & 3) != 0)
                        {
                            MPosDebug.WriteLine("PrinterImplementation printerStatusTask : PAPER_NEAR_END");
                            statusUpdateValue += 4;
                        }
                        if ((readData[2] & 12) != 0)
                        {
                            MPosDebug.WriteLine("PrinterImplementation printerStatusTask : PAPER_EMPTY");
                            statusUpdateValue += 2;
                        }
                    }

                    // The handler is tested again because it can be removed between the earlier
                    // test and this point.
                    if (statusUpdateEvent != null)
                    {
                        MPosDebug.WriteLine("PrinterImplementation printerStatusTask : notify statusUpdateEvent");
                        statusUpdateEvent(statusUpdateValue);
                    }
                }
                catch (Exception e)
                {
                    // An exception from the read or from the handler is logged, and the loop goes
                    // on to the next pass.
                    MPosDebug.WriteLine("PrinterImplementation printerStatusTask : " + e.ToString());
                }
                // Passes repeat about every 200 ms, plus the time readAsync takes.
                await Task.Delay(200);
            }

            MPosDebug.WriteLine("PrinterImplementation printerStatusTask : END");
        }

        /**
         * @brief       This function is to check printer status once.
         * @param[in]   none
         * @retval      uint Returns the device's status of printer.
         * @attention   none
         **/
        public async Task<uint> checkPrinterStatus()
        {
            // 0x08 is the result when the device is not open or the reply has fewer than four
            // bytes; otherwise the value becomes 0 or one status code.
            uint statusUpdateValue = 0x08;
            byte[] readData = null;

            MPosDebug.WriteLine("PrinterImplementation checkPrinterStatus : START");

            if ((IsOpen == false) || (MPosConnection == null))
            {
                statusUpdateValue = 0x08;
                MPosDebug.WriteLine("PrinterImplementation checkPrinterStatus : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation checkPrinterStatus : END");
                return statusUpdateValue;
            }

            // Writes a fixed twelve-byte request and waits 50 ms before reading the reply.
            await MPosConnection.writeAsync(new byte[] { 0x10, 0x04, 0x01, 0x10, 0x04, 0x02, 0x10, 0x04, 0x03, 0x10, 0x04, 0x04 }, 3, true);
            await Task.Delay(50);
            readData = await MPosConnection.readAsync(2);
            // A null or short reply keeps 0x08, which is still sent to statusUpdateEvent below.
            if (readData != null && readData.Length >= 4)
            {
                MPosDebug.WriteLine("PrinterImplementation checkPrinterStatus : bytes read = " + readData.Length.ToString());
                MPosDebug.WriteLine("PrinterImplementation checkPrinterStatus : readData[0] = 0x" + readData[0].ToString("X2") + "readData[1] = 0x" + readData[1].ToString("X2"));
                MPosDebug.WriteLine("PrinterImplementation checkPrinterStatus : readData[2] = 0x" + readData[2].ToString("X2") + "readData[3] = 0x" + readData[3].ToString("X2"));

                // Unlike printerStatusTask, this reads other byte positions and bit pairs. Each
                // match assigns rather than adds, so the last matching test wins: cover open (1)
                // over paper empty (2) over near end (4).
                statusUpdateValue = 0;
                if ((readData[0] & 4) != 0)
                {

                    MPosDebug.WriteLine("PrinterImplementation checkPrinterStatus : CASHDRAWER_OPEN");
                }
                if ((readData[2] & 8) != 0)
                {
                    MPosDebug.WriteLine("PrinterImplementation checkPrinterStatus : AUTOCUTTER_ERROR");
                }
                // Near end needs both bits 4 and 8 of the fourth byte, and paper empty needs both
                // bits 32 and 64; one bit alone is not enough.
                if ((readData[3] & 4) != 0 && (readData[3] & 8) != 0)
                {
                    MPosDebug.WriteLine("PrinterImplementation checkPrinterStatus : PAPER_NEAR_END");
                    statusUpdateValue = 4;
                }
                if ((readData[3] & 32) != 0 && (readData[3] & 64) != 0)
                {
                    MPosDebug.WriteLine("PrinterImplementation checkPrinterStatus : PAPER_EMPTY");
                    statusUpdateValue = 2;
                }
                if ((readData[1] & 4) != 0)
                {
                    MPosDebug.WriteLine("PrinterImplementation checkPrinterStatus : COVER_OPEN");
                    statusUpdateValue = 1;
                }
            }

            // The result is also reported through statusUpdateEvent; a device that is not open
            // returns earlier without raising it.
            if (statusUpdateEvent != null)
            {
                MPosDebug.WriteLine("PrinterImplementation checkPrinterStatus : notify statusUpdateEvent");
                statusUpdateEvent(statusUpdateValue);
            }

            return statusUpdateValue;
        }   // checkPrinterStatus

        /**
         * @brief       This function is to print barcode of datamatrix code (2D CODE).
         * @param[in]   string data(datamatrix data), int alignment(position of datamatrix code) , int moduleSize(datamatrix code size)
         * @retval      int Returns one of the #MPosResultCodes.
         * @attention   none
         **/
        public async Task<int> printDataMatrix(string data, int alignment, int moduleSize)
        {
            int retValue = 0;

            MPosDebug.WriteLine("PrinterImplementation printDataMatrix : START");
            MPosDebug.WriteLine("PrinterImplementation printDataMatrix : data = " + data + ", moduleSize = " + moduleSize.ToString());

            if ((IsOpen == false) || (MPosConnection == null))
            {
                MPosDebug.WriteLine("PrinterImplementation printDataMatrix : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation printDataMatrix : END");
                return MPosResultCodes.MPOS_FAIL_NO_OPEN;
            }

            // The three 2D-code methods build the same shape: a settings block, then a header
            // carrying the data length, the encoded data and a trailer, all sent in one write.
            byte[] dataMatrixHeader = new byte[] { 0x1d, 0x28, 0x6b, 0x00, 0x00, 0x33, 0x50, 0x30 };          // (Clear Symbol data)
            byte[] dataMatrixTrailer = new byte[] { 0x1d, 0x28, 0x6b, 0x03, 0x00, 0x33, 0x51, 0x30 };         // (Transmit Symbol data)
            byte[] dataMatrixAttribute = new byte[] { 0x1d, 0x28, 0x6b, 0x03, 0x00, 0x33, 0x43, 0x03, 0x1B, 0x61, 0x00 }; // (Set Dot Size) & ESC a n (alignment)

            // The module size is cast to a byte and kept between 2 and 3: 1 becomes 2, and 5
            // becomes 3.
            dataMatrixAttribute[7] = (byte)moduleSize;
            if (dataMatrixAttribute[7] < 2) dataMatrixAttribute[7] = 2;
            else if (dataMatrixAttribute[7] > 3) dataMatrixAttribute[7] = 3;

            // Index Length − 1 holds the alignment value. An unknown alignment zeroes the two
            // bytes before it, so the block ends in three zero bytes instead of an alignment
            // command.
            switch ((MPosAlignment)alignment)
            {
                case MPosAlignment.LEFT:
                    dataMatrixAttribute[dataMatrixAttribute.Length - 1] = 0;
                    break;
                case MPosAlignment.CENTER:
                    dataMatrixAttribute[dataMatrixAttribute.Length - 1] = 1;
                    break;
                case MPosAlignment.RIGHT:
                    dataMatrixAttribute[dataMatrixAttribute.Length - 1] = 2;
                    break;
                default:
                    dataMatrixAttribute[dataMatrixAttribute.Length - 2] = 0;
                    dataMatrixAttribute[dataMatrixAttribute.Length - 3] = 0;
                    break;
            }

            // Indexes 3 and 4 hold the data length plus 3, low byte first: 10 UTF-8 bytes give 13
            // and 0, and 300 bytes give 303, sent as 47 and 1.
            var encodedData = Encoding.UTF8.GetBytes(data);
            dataMatrixHeader[3] = (byte)((encodedData.Length + 3) % 256);
            dataMatrixHeader[4] = (byte)((encodedData.Length + 3) / 256);

            retValue = 0;
            try
            {
                // Header, data and trailer are joined first and then placed after the settings
                // block, so the settings reach the device before the data.
                byte[] WriteBuffer = new byte[dataMatrixHeader.Length + encodedData.Length + dataMatrixTrailer.Length];

                Buffer.BlockCopy(dataMatrixHeader, 0, WriteBuffer, 0, dataMatrixHeader.Length);
                Buffer.BlockCopy(encodedData, 0, WriteBuffer, dataMatrixHeader.Length, encodedData.Length);
                Buffer.BlockCopy(dataMatrixTrailer, 0, WriteBuffer, dataMatrixHeader.Length + encodedData.Length, dataMatrixTrailer.Length);

                byte[] WriteBuffer2 = new byte[WriteBuffer.Length + dataMatrixAttribute.Length];

                Buffer.BlockCopy(dataMatrixAttribute, 0, WriteBuffer2, 0, dataMatrixAttribute.Length);
                Buffer.BlockCopy(WriteBuffer, 0, WriteBuffer2, dataMatrixAttribute.Length, WriteBuffer.Length);

                retValue = await MPosConnection.writeAsync(WriteBuffer2);
            }
            catch (Exception e)
            {
                MPosDebug.WriteLine("PrinterImplementation printDataMatrix : Exception = " + e.ToString());
            }

            MPosDebug.WriteLine("PrinterImplementation printDataMatrix : written bytes = " + retValue.ToString());
            MPosDebug.WriteLine("PrinterImplementation printDataMatrix : END");

            // Any positive byte count from writeAsync counts as success; an exception leaves
            // retValue at 0 and returns MPOS_FAIL_ERROR_FAILURE.
            if (retValue <= 0)
                return MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;

            return MPosResultCodes.MPOS_OK;
        }   // printDataMatrix

        /**
         * @brief       This function is to print barcode of QR code (2D CODE).
         * @param[in]   string data(QR code data), int model(model 2) , int alignment(position of QR code) , int moduleSize(QR code size), int eccLevel(Error Correction Code)
         * @retval      int Returns one of the #MPosResultCodes.
         * @attention   none
         **/
        public async Task<int> printQRCode(string data, int model, int alignment, int moduleSize, int eccLevel)
        {
            int retValue = 0;

            MPosDebug.WriteLine("PrinterImplementation printQRCode : START");
            MPosDebug.WriteLine("PrinterImplementation printQRCode : model = " + model.ToString() + ", alignment = " + alignment.ToString());
            MPosDebug.WriteLine("PrinterImplementation printQRCode : moduleSize = " + moduleSize.ToString() + ", eccLevel = " + eccLevel.ToString());

            if ((IsOpen == false) || (MPosConnection == null))
            {
                MPosDebug.WriteLine("PrinterImplementation printQRCode : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation printQRCode : END");
                return MPosResultCodes.MPOS_FAIL_NO_OPEN;
            }

            // The parameters sit at index 7 (model), 16 (module size), 24 (error correction) and
            // Length − 1 (alignment).
            byte[] qrCodeHeader = new byte[] { 0x1d, 0x28, 0x6b, 0x00, 0x00, 0x31, 0x50, 0x30 };         // (Clear Symbol data)
            byte[] qrCodeTrailer = new byte[] { 0x1d, 0x28, 0x6b, 0x03, 0x00, 0x31, 0x51, 0x30 };        // (Transmit Symbol data)
            byte[] qrCodeAttribute = new byte[] { 0x1d, 0x28, 0x6b, 0x04, 0x00, 0x31, 0x41, 0x31, 0x00,  // (Set QR Model)
                                                  0x1d, 0x28, 0x6b, 0x03, 0x00, 0x31, 0x43, 0x03,        // (Set Dot Size)
                                                  0x1d, 0x28, 0x6b, 0x03, 0x00, 0x31, 0x45, 0x30,        // (Set Error Correction Level)
                                                  0x1B, 0x61, 0x00 }; // ESC a n (align)

            MPosDebug.WriteLine("PrinterImplementation printQRCode : data = " + data);
            MPosDebug.WriteLine("PrinterImplementation printQRCode : model = " + model.ToString());
            MPosDebug.WriteLine("PrinterImplementation printQRCode : alignment = " + alignment.ToString());
            MPosDebug.WriteLine("PrinterImplementation printQRCode : moduleSize = " + moduleSize.ToString());
            MPosDebug.WriteLine("PrinterImplementation printQRCode : eccLevel = " + eccLevel.ToString());

            // Only the two QR models are accepted; any other value returns
            // MPOS_FAIL_INVALID_PARAMETER before anything is written.
            switch ((MPos2dCodeType)model)
            {
                case MPos2dCodeType.QR_CODE_MODEL1:
                    qrCodeAttribute[7] = 0x31;   // 1
                    break;
                case MPos2dCodeType.QR_CODE_MODEL2:
                    qrCodeAttribute[7] = 0x32;   // 2
                    break;
                default:
                    MPosDebug.WriteLine("PrinterImplementation printQRCode : MPOS_FAIL_INVALID_PARAMETER");
                    MPosDebug.WriteLine("PrinterImplementation printQRCode : END");
                    return MPosResultCodes.MPOS_FAIL_INVALID_PARAMETER;
            }

            // The module size is cast to a byte and kept between 1 and 8, so 0 becomes 1 and 12
            // becomes 8.
            qrCodeAttribute[16] = (byte)moduleSize;
            if (qrCodeAttribute[16] < 1) qrCodeAttribute[16] = 0x01;
            else if (qrCodeAttribute[16] > 8) qrCodeAttribute[16] = 0x08;

            // An eccLevel with no case keeps the preset 0x30, the same byte that level L sets.
            switch ((MPosQRCodeECCLevel)eccLevel)
            {
                case MPosQRCodeECCLevel.L: qrCodeAttribute[24] = 0x30; break;
                case MPosQRCodeECCLevel.M: qrCodeAttribute[24] = 0x31; break;
                case MPosQRCodeECCLevel.Q: qrCodeAttribute[24] = 0x32; break;
                case MPosQRCodeECCLevel.H: qrCodeAttribute[24] = 0x33; break;
            }

            switch ((MPosAlignment)alignment)
            {
                case MPosAlignment.LEFT:
                    qrCodeAttribute[qrCodeAttribute.Length - 1] = 0;
                    break;
                case MPosAlignment.CENTER:
                    qrCodeAttribute[qrCodeAttribute.Length - 1] = 1;
                    break;
                case MPosAlignment.RIGHT:
                    qrCodeAttribute[qrCodeAttribute.Length - 1] = 2;
                    break;
                default:
                    qrCodeAttribute[qrCodeAttribute.Length - 2] = 0;
                    qrCodeAttribute[qrCodeAttribute.Length - 3] = 0;
                    break;
            }

            // Same length encoding as printDataMatrix: UTF-8 byte count plus 3, low byte first.
            var encodedData = Encoding.UTF8.GetBytes(data);
            qrCodeHeader[3] = (byte)((encodedData.Length + 3) % 256);
            qrCodeHeader[4] = (byte)((encodedData.Length + 3) / 256);

            retValue = 0;
            try
            {
                byte[] WriteBuffer = new byte[qrCodeHeader.Length + encodedData.Length + qrCodeTrailer.Length];

                Buffer.BlockCopy(qrCodeHeader, 0, WriteBuffer, 0, qrCodeHeader.Length);
                Buffer.BlockCopy(encodedData, 0, WriteBuffer, qrCodeHeader.Length, encodedData.Length);
                Buffer.BlockCopy(qrCodeTrailer, 0, WriteBuffer, qrCodeHeader.Length + encodedData.Length, qrCodeTrailer.Length);

                byte[] WriteBuffer2 = new byte[WriteBuffer.Length + qrCodeAttribute.Length];

                Buffer.BlockCopy(qrCodeAttribute, 0, WriteBuffer2, 0, qrCodeAttribute.Length);
                Buffer.BlockCopy(WriteBuffer, 0, WriteBuffer2, qrCodeAttribute.Length, WriteBuffer.Length);

                retValue = await MPosConnection.writeAsync(WriteBuffer2);
            }
            catch (Exception e)
            {
                MPosDebug.WriteLine("PrinterImplementation printQRCode : Exception = " + e.ToString());
            }

            MPosDebug.WriteLine("PrinterImplementation printQRCode : written bytes = " + retValue.ToString());
            MPosDebug.WriteLine("PrinterImplementation printQRCode : END");

            if (retValue <= 0)
                return MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;

            return MPosResultCodes.MPOS_OK;
        }   // printQRCode

        /**
         * @brief       This function is to print barcode of PDF417 Code (2D CODE).
         * @param[in]   string data(PDF417Code data), symbology , int ColumnNumber , int RowNumber , int moduleWidth, int moduleHeight, int eccLevel(Error Correction Level)
         * @retval      int Returns one of the #MPosResultCodes.
         * @attention   none
         **/
        public async Task<int> printPDF417(string data, int symbology, int alignment, int columnNumber, int rowNumber, int moduleWidth, int moduleHeight, int eccLevel)
        {
            int retValue = 0;

            MPosDebug.WriteLine("PrinterImplementation printPDF417 : START");
            MPosDebug.WriteLine("PrinterImplementation printPDF417 : symbology = " + symbology.ToString() + ", alignment = " + eccLevel.ToString());
            MPosDebug.WriteLine("PrinterImplementation printPDF417 : columnNumber = " + columnNumber.ToString() + ", rowNumber = " + rowNumber.ToString());
            MPosDebug.WriteLine("PrinterImplementation printPDF417 : moduleWidth = " + moduleWidth.ToString() + ", moduleHeight = " + moduleHeight.ToString());
            MPosDebug.WriteLine("PrinterImplementation printPDF417 : eccLevel = " + eccLevel.ToString());

            if ((IsOpen == false) || (MPosConnection == null))
            {
                MPosDebug.WriteLine("PrinterImplementation printPDF417 : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation printPDF417 : END");
                return MPosResultCodes.MPOS_FAIL_NO_OPEN;
            }

            // The parameters sit at index 7 (columns), 15 (rows), 23 (module width), 31 (module
            // height), 40 (error correction), 48 (normal or truncated) and Length − 1 (alignment).
            byte[] pdf417Header = new byte[] { 0x1d, 0x28, 0x6b, 0x00, 0x00, 0x30, 0x50, 0x30 };        // (Clear Symbol data)
            byte[] pdf417Trailer = new byte[] { 0x1d, 0x28, 0x6b, 0x03, 0x00, 0x30, 0x51, 0x30 };       // (Transmit Symbol data)
            byte[] pdf417Attribute = new byte[] { 0x1d, 0x28, 0x6b, 0x03, 0x00, 0x30, 0x41, 0x00,       // (Set PDF417 Column Number)
                                                  0x1d, 0x28, 0x6b, 0x03, 0x00, 0x30, 0x42, 0x00,       // (Set PDF417 Row Number)
                                                  0x1d, 0x28, 0x6b, 0x03, 0x00, 0x30, 0x43, 0x03,       // (Set PDF417 Module Width)
                                                  0x1d, 0x28, 0x6b, 0x03, 0x00, 0x30, 0x44, 0x03,       // (Set PDF417 Module Height)
                                                  0x1d, 0x28, 0x6b, 0x04, 0x00, 0x30, 0x45, 0x30, 0x30, // (Set PDF417 Error Correction Level)
                                                  0x1d, 0x28, 0x6b, 0x03, 0x00, 0x30, 0x46, 0x00,       // (Select PDF417 Model)

                                                  0x1B, 0x61, 0x00                                      // ESC a n (align)
                                                };

            // Only normal and truncated PDF417 are accepted; other symbology values return
            // MPOS_FAIL_INVALID_PARAMETER before any write.
            switch ((MPos2dCodeType)symbology)
            {
                case MPos2dCodeType.PDF_417_NORMAL:
                    pdf417Attribute[48] = 0x00;
                    break;
                case MPos2dCodeType.PDF_417_TRUNCATED:
                    pdf417Attribute[48] = 0x01;
                    break;
                default:
                    MPosDebug.WriteLine("PrinterImplementation printPDF417 : MPOS_FAIL_INVALID_PARAMETER");
                    MPosDebug.WriteLine("PrinterImplementation printPDF417 : END");
                    return MPosResultCodes.MPOS_FAIL_INVALID_PARAMETER;
            }

            // Columns are cast to a byte and capped at 30, so 40 becomes 30, while 0 passes
            // through unchanged.
            pdf417Attribute[7] = (byte)columnNumber;
            if (pdf417Attribute[7] < 0) pdf417Attribute[7] = 0;
            else if (pdf417Attribute[7] > 30) pdf417Attribute[7] = 30;

            // Rows below 3 become 0 and rows above 90 become 90; for example, 2 gives 0 and 120
            // gives 90.
            pdf417Attribute[15] = (byte)rowNumber;
            if (pdf417Attribute[15] < 3) pdf417Attribute[15] = 0;
            else if (pdf417Attribute[15] > 90) pdf417Attribute[15] = 90;

            // After the byte cast, module width is kept between 1 and 8, and module height below
            // between 2 and 8.
            pdf417Attribute[23] = (byte)moduleWidth;
            if (pdf417Attribute[23] < 1) pdf417Attribute[23] = 1;
            else if (pdf417Attribute[23] > 8) pdf417Attribute[23] = 8;

            pdf417Attribute[31] = (byte)moduleHeight;
            if (pdf417Attribute[31] < 2) pdf417Attribute[31] = 2;
            else if (pdf417Attribute[31] > 8) pdf417Attribute[31] = 8;

            // An eccLevel with no case keeps the preset 0x30, the same byte that EccLevel0 sets.
            switch ((MPosPDF417ECCLevel)eccLevel)
            {
                case MPosPDF417ECCLevel.EccLevel0: pdf417Attribute[40] = 0x30; break;
                case MPosPDF417ECCLevel.EccLevel1: pdf417Attribute[40] = 0x31; break;
                case MPosPDF417ECCLevel.EccLevel2: pdf417Attribute[40] = 0x32; break;
                case MPosPDF417ECCLevel.EccLevel3: pdf417Attribute[40] = 0x33; break;
                case MPosPDF417ECCLevel.EccLevel4: pdf417Attribute[40] = 0x34; break;
                case MPosPDF417ECCLevel.EccLevel5: pdf417Attribute[40] = 0x35; break;
                case MPosPDF417ECCLevel.EccLevel6: pdf417Attribute[40] = 0x36; break;
                case MPosPDF417ECCLevel.EccLevel7: pdf417Attribute[40] = 0x37; break;
                case MPosPDF417ECCLevel.EccLevel8: pdf417Attribute[40] = 0x38; break;
            }

            switch ((MPosAlignment)alignment)
            {
                case MPosAlignment.LEFT:
                    pdf417Attribute[pdf417Attribute.Length - 1] = 0;
                    break;
                case MPosAlignment.CENTER:
                    pdf417Attribute[pdf417Attribute.Length - 1] = 1;
                    break;
                case MPosAlignment.RIGHT:
                    pdf417Attribute[pdf417Attribute.Length - 1] = 2;
                    break;
                default:
                    pdf417Attribute[pdf417Attribute.Length - 2] = 0;
                    pdf417Attribute[pdf417Attribute.Length - 3] = 0;
                    break;
            }

            // The length bytes are computed as in printDataMatrix: UTF-8 byte count plus 3, low
            // byte first.
            var encodedData = Encoding.UTF8.GetBytes(data);
            pdf417Header[3] = (byte)((encodedData.Length + 3) % 256);
            pdf417Header[4] = (byte)((encodedData.Length + 3) / 256);

            retValue = 0;
            try
            {
                byte[] WriteBuffer = new byte[pdf417Header.Length + encodedData.Length + pdf417Trailer.Length];

                Buffer.BlockCopy(pdf417Header, 0, WriteBuffer, 0, pdf417Header.Length);
                Buffer.BlockCopy(encodedData, 0, WriteBuffer, pdf417Header.Length, encodedData.Length);
                Buffer.BlockCopy(pdf417Trailer, 0, WriteBuffer, pdf417Header.Length + encodedData.Length, pdf417Trailer.Length);

                byte[] WriteBuffer2 = new byte[WriteBuffer.Length + pdf417Attribute.Length];

                Buffer.BlockCopy(pdf417Attribute, 0, WriteBuffer2, 0, pdf417Attribute.Length);
                Buffer.BlockCopy(WriteBuffer, 0, WriteBuffer2, pdf417Attribute.Length, WriteBuffer.Length);

                retValue = await MPosConnection.writeAsync(WriteBuffer2);
            }
            catch (Exception e)
            {
                MPosDebug.WriteLine("PrinterImplementation printPDF417 : Exception = " + e.ToString());
            }

            MPosDebug.WriteLine("PrinterImplementation printPDF417 : written bytes = " + retValue.ToString());
            MPosDebug.WriteLine("PrinterImplementation printPDF417 : END");

            if (retValue <= 0)
                return MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;

            return MPosResultCodes.MPOS_OK;
        }   // printPDF417

        /**
         * @brief       This function is to print 1D barcodes (UPC, EAN, CODE39, ITF, CODABAR, CODE93, CODE128).
         * @param[in]   string data(barcode data), int symbology(kinds of Code), int width(bar width) , int height(bar height) , int alignment(position of Barcode), int position(position of string)
         * @retval      int Returns one of the #MPosResultCodes.
         * @attention   none
         **/
        public async Task<int> print1DBarcode(string data, int symbology, int width, int height, int alignment, int textPosition)
        {
            int retValue = 0;

            MPosDebug.WriteLine("PrinterImplementation print1DBarcode : START");
            if ((IsOpen == false) || (MPosConnection == null))
            {
                MPosDebug.WriteLine("PrinterImplementation print1DBarcode : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation print1DBarcode : END");
                return MPosResultCodes.MPOS_FAIL_NO_OPEN;
            }

            MPosDebug.WriteLine("PrinterImplementation print1DBarcode : data = " + data);
            MPosDebug.WriteLine("PrinterImplementation print1DBarcode : symbology = " + symbology.ToString() + ", width = " + width.ToString());
            MPosDebug.WriteLine("PrinterImplementation print1DBarcode : height = " + height.ToString() + ", alignment = " + alignment.ToString());
            MPosDebug.WriteLine("PrinterImplementation print1DBarcode : textPosition = " + textPosition.ToString());

            // The parameters sit at index 2 (alignment), 5 (bar width), 8 (bar height), 11 (text
            // position), 17 (barcode system) and 18 (data length); the data follows this header in
            // the same write.
            byte[] barcodeAttribute = new byte[] {
                                        0x1B, 0x61, 0x00,       // ESC a n    <= left align
                                        0x1D, 0x77, 0x02,       // GS w n     <= set bar  width
                                        0x1D, 0x68, 0x32,       // GS h n     <= set bar height
                                        0x1D, 0x48, 0x00,       // GS H n     <= HRI
                                        0x1D, 0x66, 0x00,       // GS f n
                                        0x1D, 0x6B, 0x00, 0x00  // GS k m n d1 d2 ~dn NUL <= m = 0 or 65, n : data size
                                    };

            // Each supported symbology maps to one system byte from 0x41 to 0x49; any other value
            // returns MPOS_FAIL_INVALID_PARAMETER before anything is written.
            switch ((MPos1dCodeType)symbology)
            {
                case MPos1dCodeType.UPCE_A:

                    barcodeAttribute[17] = 0x41;
                    break;

                case MPos1dCodeType.UPCE:

                    barcodeAttribute[17] = 0x42;
                    break;

                case MPos1dCodeType.EAN13:

                    barcodeAttribute[17] = 0x43;
                    break;

                case MPos1dCodeType.EAN8:

                    barcodeAttribute[17] = 0x44;
                    break;

                case MPos1dCodeType.CODE39:

                    barcodeAttribute[17] = 0x45;
                    break;

                case MPos1dCodeType.ITF:

                    barcodeAttribute[17] = 0x46;
                    break;

                case MPos1dCodeType.CODABAR:

                    barcodeAttribute[17] = 0x47;
                    break;

                case MPos1dCodeType.CODE93:

                    barcodeAttribute[17] = 0x48;
                    break;

                case MPos1dCodeType.CODE128:

                    barcodeAttribute[17] = 0x49;
                    break;

                default:
                    MPosDebug.WriteLine("PrinterImplementation print1DBarcode : END");
                    return MPosResultCodes.MPOS_FAIL_INVALID_PARAMETER;
            }

            // The length byte keeps only the low eight bits of the character count, so 300
            // characters give 44. For CODE128, getCode128SubsetData may overwrite it with the
            // packed length.
            barcodeAttribute[18] = (byte)data.Length;

            // An unknown alignment zeroes the first two bytes, so the header starts with three
            // zero bytes.
            switch ((MPosAlignment)alignment)
            {
                case MPosAlignment.LEFT:
                    barcodeAttribute[2] = 0;
                    break;
                case MPosAlignment.CENTER:
                    barcodeAttribute[2] = 1;
                    break;
                case MPosAlignment.RIGHT:
                    barcodeAttribute[2] = 2;
                    break;
                default:
                    barcodeAttribute[0] = 0;
                    barcodeAttribute[1] = 0;
                    break;
            }

            // Width is cast to a byte and then kept between 1 and 6: 0 becomes 1, and 9 becomes 6.
            barcodeAttribute[5] = (byte)width;
            if (barcodeAttribute[5] < 1) barcodeAttribute[5] = 1;
            else if (barcodeAttribute[5] > 6) barcodeAttribute[5] = 6;

            // Height is cast to a byte and raised to 1 when it is 0, so 0 and 256 both give 1, and
            // 300 gives 44.
            barcodeAttribute[8] = (byte)height;
            if (barcodeAttribute[8] < 1) barcodeAttribute[8] = 1;
            else if (barcodeAttribute[8] > 255) barcodeAttribute[8] = 255;

            // Only the four defined text positions are copied into the HRI byte; any other value
            // leaves it at 0.
            switch ((MPosBarcodeTextPosition)textPosition)
            {
                case MPosBarcodeTextPosition.HRI_NOT_PRINTED:
                case MPosBarcodeTextPosition.HRI_ABOVE_BARCODE:
                case MPosBarcodeTextPosition.HRI_BELOW_BARCODE:
                case MPosBarcodeTextPosition.HRI_ABOVE_AND_BELOW_BARCODE:
                    barcodeAttribute[11] = (byte)textPosition;
                    break;
            }

            retValue = 0;
            try
            {
                byte[] parsedCodeData = null;
                // CODE128 data goes through getCode128SubsetData, which can pack "{C" digit
                // strings and update index 18; input shorter than two characters throws there and
                // ends in the catch below. Other symbologies are sent as ASCII.
                if (symbology == (int)MPos1dCodeType.CODE128)
                {
                    parsedCodeData = getCode128SubsetData(data, barcodeAttribute);
                }
                else
                {
                    parsedCodeData = Encoding.ASCII.GetBytes(data);
                }

                // Header and data are sent in one write, header first.
                byte[] totalData = new byte[barcodeAttribute.Length + parsedCodeData.Length];
                Buffer.BlockCopy(barcodeAttribute, 0, totalData, 0, barcodeAttribute.Length);
                Buffer.BlockCopy(parsedCodeData, 0, totalData, barcodeAttribute.Length, parsedCodeData.Length);

                retValue = await MPosConnection.writeAsync(totalData);

            }
            catch (Exception e)
            {
                MPosDebug.WriteLine("PrinterImplementation print1DBarcode : Exception = " + e.ToString());
            }

            MPosDebug.WriteLine("PrinterImplementation print1DBarcode : written bytes = " + retValue.ToString());
            MPosDebug.WriteLine("PrinterImplementation print1DBarcode : END");

            if (retValue <= 0)
                return MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;

            return MPosResultCodes.MPOS_OK;
        }   // print1DBarcode

        /**
         * @brief       This function is to output text data to device.
         * @param[in]   string data, MPosFontAttribute attribute
         * @retval      int Returns one of the #MPosResultCodes.
         * @attention   none
         **/
        public async Task<int> printText(string data, MPosFontAttribute attribute)
        {
            int retValue = 0;

            MPosDebug.WriteLine("PrinterImplementation printText : START", debugId);
            MPosDebug.WriteLine("PrinterImplementation printText : data = " + data, debugId);
            if ((IsOpen == false) || (MPosConnection == null))
            {
                MPosDebug.WriteLine("PrinterImplementation printText : MPOS_FAIL_NO_OPEN", debugId);
                MPosDebug.WriteLine("PrinterImplementation printText : END", debugId);
                return MPosResultCodes.MPOS_FAIL_NO_OPEN;
            }

            retValue = 0;
            try
            {

                // With no attribute, the string can carry inline formatting: ESC characters
                // separate pieces, and each piece can start with a token that getEscapeCharCmd
                // understands.
                if (attribute == null)
                {
                    byte[] parsedData = null;
                    byte[] tempData = null;
                    byte[] tempData2 = null;
                    byte[] encodedText = null;

                    if (data.ToCharArray().Any(x => x == (char)27))
                    {
                        // Example: "Hi" ESC "|bCBold" ESC "N" splits into "Hi", "|bCBold" and "N".
                        // The first piece is sent as text; the second gives the emphasis-on bytes
                        // followed by "Bold"; the last gives the reset sequence with no text. All
                        // are appended in order, and the ESC characters themselves are not sent.
                        foreach (string str in data.Split((char)27))
                        {
                            MPosDebug.WriteLine("PrinterImplementation printText : part = " + str + " , length = " + str.Length, debugId);
                            // Empty pieces come from a leading ESC or from two ESC characters in a
                            // row, and are skipped.
                            if (str.Length == 0)
                                continue;

                            // An optional '|' right after ESC is skipped, so "ESC|bC" and "ESCbC"
                            // behave alike. Text before the first ESC is sent as it is.
                            var afterEsc = (parsedData != null) || (data[0] == (char)27);
                            var strTemp = (afterEsc && str.Substring(0, 1).CompareTo("|") == 0) ? str.Substring(1, str.Length - 1) : str;
                            // When no token matches, tempData is null and strTemp is unchanged, so
                            // the whole piece is printed as text.
                            tempData = afterEsc ? getEscapeCharCmd(ref strTemp) : null;
                            // Text is encoded with the default attribute's code page. A piece that
                            // held only a token leaves an empty string, so encodedText is null.
                            encodedText = getEncodedTextData(strTemp);

                            // The first piece allocates parsedData, possibly with zero length,
                            // which makes afterEsc true for each later piece.
                            if (parsedData == null)
                            {
                                parsedData = new byte[((tempData == null) ? 0 : tempData.Length) + ((encodedText == null) ? 0 : encodedText.Length)];

                                if (tempData != null)
                                {
                                    Buffer.BlockCopy(tempData, 0, parsedData, 0, tempData.Length);
                                }
                                if (encodedText != null)
                                {
                                    Buffer.BlockCopy(encodedText, 0, parsedData, ((tempData == null) ? 0 : tempData.Length), encodedText.Length);
                                }
                            }
                            else
                            {
                                // Later pieces grow the buffer by copying into a new array sized
                                // for the old data, the command bytes and the text, so the bytes
                                // go out in the same order as the string.
                                tempData2 = new byte[((parsedData == null) ? 0 : parsedData.Length) + ((tempData == null) ? 0 : tempData.Length) + ((encodedText == null) ? 0 : encodedText.Length)];

                                Buffer.BlockCopy(parsedData, 0, tempData2, 0, parsedData.Length);
                                if (tempData != null)
                                {
                                    Buffer.BlockCopy(tempData, 0, tempData2, parsedData.Length, tempData.Length);

                                }
                                if (encodedText != null)
                                {
                                    Buffer.BlockCopy(encodedText, 0, tempData2, parsedData.Length + ((tempData == null) ? 0 : tempData.Length), encodedText.Length);
                                }

                                parsedData = tempData2;
                            }
                        }
                        // All pieces are written in one call after the loop.
                        retValue = await MPosConnection.writeAsync(parsedData);

                    }
                    else                            // no escape commands
                    {
                        // A string without ESC is encoded and written as it is; any tokens in it
                        // are not interpreted.
                        var parsedText = getEncodedTextData(data);
                        retValue = await MPosConnection.writeAsync(parsedText);

                    }
                }
                else                                // original normal text
                {
                    // With an attribute, the attribute command block goes first and the text
                    // follows in the attribute's code page; inline tokens are not interpreted.
                    // Empty text makes getEncodedTextData return null, the length access then
                    // throws, and the catch turns this into MPOS_FAIL_ERROR_FAILURE.
                    var parsedText = getEncodedTextData(data, attribute);
                    var parsedAttribute = getFontAttributeCommand(attribute);
                    byte[] totalData = new byte[parsedAttribute.Length + parsedText.Length];
                    Buffer.BlockCopy(parsedAttribute, 0, totalData, 0, parsedAttribute.Length);
                    Buffer.BlockCopy(parsedText, 0, totalData, parsedAttribute.Length, parsedText.Length);

                    retValue = await MPosConnection.writeAsync(totalData);
                }
            }
            catch (Exception e)
            {
                MPosDebug.WriteLine("PrinterImplementation printText : Exception = " + e.ToString(), debugId);
            }

            MPosDebug.WriteLine("PrinterImplementation printText : written bytes = " + retValue.ToString(), debugId);
            MPosDebug.WriteLine("PrinterImplementation printText : END", debugId);

            if (retValue <= 0)
                return MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;

            return MPosResultCodes.MPOS_OK;
        }   // printText

        /**
         * @brief       This function is to output text data to device.
         * @param[in]   byte[] data, MPosFontAttribute attribute
         * @retval      int Returns one of the #MPosResultCodes.
         * @attention   none
         **/
        public async Task<int> printText(byte[] data, MPosFontAttribute attribute)
        {
            int retValue = 0;

            MPosDebug.WriteLine("PrinterImplementation printText : START", debugId);
            if ((IsOpen == false) || (MPosConnection == null))
            {
                MPosDebug.WriteLine("PrinterImplementation printText : MPOS_FAIL_NO_OPEN", debugId);
                MPosDebug.WriteLine("PrinterImplementation printText : END");
                return MPosResultCodes.MPOS_FAIL_NO_OPEN;
            }

            retValue = 0;
            try
            {
                // Raw bytes are written unchanged when no attribute is given; otherwise the block
                // from getFontAttributeCommand is placed in front of them.
                if (attribute == null)
                {
                    retValue = await MPosConnection.writeAsync(data);
                }
                else
                {
                    byte[] parsedAttribute = getFontAttributeCommand(attribute);
                    byte[] parsedData = new byte[parsedAttribute.Length + data.Length];

                    Buffer.BlockCopy(parsedAttribute, 0, parsedData, 0, parsedAttribute.Length);
                    Buffer.BlockCopy(data, 0, parsedData, parsedAttribute.Length, data.Length);

                    retValue = await MPosConnection.writeAsync(parsedData);
                }
            }
            catch (Exception e)
            {
                MPosDebug.WriteLine("PrinterImplementation printText : Exception = " + e.ToString(), debugId);
            }

            MPosDebug.WriteLine("PrinterImplementation printText : written bytes = " + retValue.ToString(), debugId);
            MPosDebug.WriteLine("PrinterImplementation printText : END", debugId);

            if (retValue <= 0)
                return MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;

            return MPosResultCodes.MPOS_OK;
        }   // printText


        /**
         * @brief       This function is to print designated bitmap file (.jpg .png .bmp .gif on the UI Component Bitmap).
         * @param[in]   string filePath, int width, int alignment, int brightness, bool isDithering, bool isCompress
         * @retval      int Returns one of the #MPosResultCodes.
         * @attention   This function receives file path of designated image file.
         **/
        public async Task<int> printBitmapFile(string filePath, int width, int alignment, int brightness, bool isDithering, bool isCompress)
        {
            int retValue = 0;
            byte[] printData = null;
            Guid pictureGuid;

            MPosDebug.WriteLine("PrinterImplementation printBitmap : START");
            if ((IsOpen == false) || (MPosConnection == null))
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmap : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation printBitmap : END");
                return MPosResultCodes.MPOS_FAIL_NO_OPEN;
            }

            MPosDebug.WriteLine("PrinterImplementation printBitmap : filePath = " + filePath + ", width = " + width.ToString());
            MPosDebug.WriteLine("PrinterImplementation printBitmap : alignment = " + alignment.ToString() + ", brightness = " + brightness.ToString());
            MPosDebug.WriteLine("PrinterImplementation printBitmap : isDithering = " + isDithering.ToString() + ", isCompress = " + isCompress.ToString());

            // The decoder is picked by searching the upper-cased path for an extension anywhere in
            // it, in the order JPG, JPEG, GIF, PNG, BMP; for example, "logo.png" picks the PNG
            // decoder.
            string imageFileName = filePath.ToUpper();
            if (imageFileName.Contains(".JPG"))
            {
                pictureGuid = BitmapDecoder.JpegDecoderId;
            }
            else if (imageFileName.Contains(".JPEG"))
            {
                pictureGuid = BitmapDecoder.JpegDecoderId;
            }
            else if (imageFileName.Contains(".GIF"))
            {
                pictureGuid = BitmapDecoder.GifDecoderId;
            }
            else if (imageFileName.Contains(".PNG"))
            {
                pictureGuid = BitmapDecoder.PngDecoderId;
            }
            else if (imageFileName.Contains(".BMP"))
            {
                pictureGuid = BitmapDecoder.BmpDecoderId;
            }
            else
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmap : MPOS_FAIL_NOT_SUPPORTED_IMAGE_TYPE");
                MPosDebug.WriteLine("PrinterImplementation printBitmap : END");
                // An unsupported extension throws instead of returning a result code, and this
                // happens before the width check.
                throw new Exception("NOT SUPPORTED IMAGE TYPE");
            }

            // Width 0 is rejected, -2 keeps the image's own size, and any other value is taken as
            // the target width in pixels.
            if (width == 0) // if width is zero, then do nothing.
            {
                {
                    MPosDebug.WriteLine("PrinterImplementation printBitmap : MPOS_FAIL_INVALID_PARAMETER");
                    MPosDebug.WriteLine("PrinterImplementation printBitmap : END");
                    return MPosResultCodes.MPOS_FAIL_INVALID_PARAMETER;
                }
            }

            retValue = 0;

            try
            {
                StorageFile sourceFile;

                // A path containing one of the application URI schemes is opened as a URI;
                // anything else is treated as a file system path.
                if (filePath.Contains("ms-appx:///") || filePath.Contains("ms-appdata:///") || filePath.Contains("ms-appx-web:///"))
                {
                    sourceFile = await StorageFile.GetFileFromApplicationUriAsync(new Uri(filePath));
                }
                else
                {
                    sourceFile = await StorageFile.GetFileFromPathAsync(filePath);
                }

                // The stream is released in the finally block below, whether decoding and writing
                // succeed or not.
                IRandomAccessStream imageStream = await sourceFile.OpenAsync(FileAccessMode.Read);

                uint scaledImageWidth = 0;
                uint scaledImageHeight = 0;

                try
                {
                    var decoder = await BitmapDecoder.CreateAsync(pictureGuid, imageStream);

                    if (width == -2) // if width is -2, then print original width.
                    {
                        scaledImageWidth = decoder.PixelWidth;
                        scaledImageHeight = decoder.PixelHeight;
                    }
                    else
                    {
                        // Height is scaled with integer arithmetic to keep the aspect ratio: an
                        // 800 × 600 image at width 400 gives 600 × 400 / 800 = 300.
                        scaledImageWidth = (uint)width;
                        scaledImageHeight = (uint)(decoder.PixelHeight * scaledImageWidth / decoder.PixelWidth);
                    }

                    var transform = new BitmapTransform { ScaledWidth = scaledImageWidth, ScaledHeight = scaledImageHeight };

                    // Pixels are requested as 8-bit BGRA with straight alpha at the scaled size,
                    // ignoring EXIF orientation and colour management; the raw bytes go to the
                    // command builder.
                    var pixelData =
                        await decoder.GetPixelDataAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Straight,
                                transform, ExifOrientationMode.IgnoreExifOrientation,
                                ColorManagementMode.DoNotColorManage);

                    byte[] sourcePixels = pixelData.DetachPixelData();
                    // isCompress chooses between MPosImagePrintCommand.getRleCmd and getGSv0Cmd;
                    // both receive the same pixels, size, brightness, alignment and dithering
                    // flag.
                    if (isCompress == true)
                    {
                        printData = MPosImagePrintCommand.getRleCmd(sourcePixels, scaledImageWidth, scaledImageHeight, (uint)brightness, alignment, isDithering);

                    }
                    else
                    {
                        printData = MPosImagePrintCommand.getGSv0Cmd(sourcePixels, scaledImageWidth, scaledImageHeight, (uint)brightness, alignment, isDithering);
                    }
                    // Nothing is written when the builder returns null, and that leads to failure
                    // at the end.
                    if (printData != null)
                    {
                        retValue = await MPosConnection.writeAsync(printData);
                    }
                }
                finally
                {
                    if (imageStream != null)
                    {
                        imageStream.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmap : Exception Code = 0x" + e.HResult.ToString("X2"));
                MPosDebug.WriteLine("PrinterImplementation printBitmap : Exception = " + e.ToString());
                MPosDebug.WriteLine("PrinterImplementation printBitmap : END");
                // Only the access-denied and file-not-found HRESULTs are rethrown to the caller;
                // other exceptions are logged and end in MPOS_FAIL_ERROR_FAILURE.
                if (e.HResult == unchecked((int)0x80070005))    // access denied
                    throw e;
                else if (e.HResult == unchecked((int)0x80070002))    // file not found
                    throw e;
            }

            MPosDebug.WriteLine("PrinterImplementation printBitmap : written bytes = " + retValue.ToString());
            MPosDebug.WriteLine("PrinterImplementation printBitmap : END");

            // Unlike the other print methods, MPOS_OK here needs every byte of printData to be
            // written.
            if (printData == null || retValue != printData.Length)
                return MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;

            return MPosResultCodes.MPOS_OK;
        }

        /**
         * @brief       This function to change the number of CommandMode
         * @param       commandMode (cash, point, general, sbpl, escpos)
         * @retval      int Returns one of the #MPosResultCodes.
         * @attention   Return value is 0(MPOS_OK) if the CommandMode is valid. otherwise, return value is nonzero.
         */
        public int selectCommandMode(int commandMode)
        {
            MPosDebug.WriteLine("PrinterImplementation selectCommandMode : START", debugId);
            MPosDebug.WriteLine("PrinterImplementation selectCommandMode : commandMode = " + commandMode.ToString(), debugId);
            // Any value defined in MPosCommandMode is accepted, including UNKNOWN, which
            // openService later refuses. The new mode reaches the connection only at the next
            // openService.
            if (Enum.GetValues(typeof(MPosCommandMode)).Cast<int>().Any(x => x == commandMode))
            {
                CommandMode = (MPosCommandMode)commandMode;
                MPosDebug.WriteLine("PrinterImplementation selectCommandMode : END", debugId);
                return MPosResultCodes.MPOS_OK;
            }

            MPosDebug.WriteLine("PrinterImplementation selectCommandMode : MPOS_FAIL_INVALID_PARAMETER", debugId);
            MPosDebug.WriteLine("PrinterImplementation selectCommandMode : END", debugId);

            return MPosResultCodes.MPOS_FAIL_INVALID_PARAMETER;
        }   // selectCommandMode

        /**
         * @brief       This function selects the physical device port.
         * @param       int interfaceType, string address
         * @retval      int Returns one of the #MPosResultCodes.
         * @attention   none
         */
        public int selectInterface(int interfaceType, String address)
        {
            MPosDebug.WriteLine("PrinterImplementation selectInterface : START", debugId);
            MPosDebug.WriteLine("PrinterImplementation selectInterface : interfaceType = " + interfaceType.ToString(), debugId);
            // address must be non-null, because ToString is called on it here before any check.
            MPosDebug.WriteLine("PrinterImplementation selectInterface : address = " + address.ToString(), debugId);
            // Interface and address cannot change while the device is open: close it, select the
            // interface, then open it again.
            if (IsOpen == true)
            {
                MPosDebug.WriteLine("PrinterImplementation selectInterface : MPOS_FAIL_OPENED", debugId);
                MPosDebug.WriteLine("PrinterImplementation selectInterface : END", debugId);
                return MPosResultCodes.MPOS_FAIL_OPENED;
            }
            // Only values defined in MPosInterfaceType are accepted; the address is stored as
            // given and used at the next openService.
            if (Enumerable.Any(Enum.GetValues(typeof(MPosInterfaceType)).Cast<int>(), x => x == interfaceType))
            {
                InterfaceType = (MPosInterfaceType)interfaceType;
                ConnectionString = address;
                MPosDebug.WriteLine("PrinterImplementation selectInterface : END", debugId);
                return MPosResultCodes.MPOS_OK;
            }

            MPosDebug.WriteLine("PrinterImplementation selectInterface : MPOS_FAIL_INVALID_PARAMETER", debugId);
            MPosDebug.WriteLine("PrinterImplementation selectInterface : END", debugId);

            return MPosResultCodes.MPOS_FAIL_INVALID_PARAMETER;
        }   // selectInterface

        /**
         * @brief       This function alters the character set to be used for printing.
         * @param[in]   int Character Set
         * @retval      int Returns one of the #MPosResultCodes.
         * @attention   none
         **/
        public async Task<int> setCharacterset(int characterset)
        {
            int retValue = 0;

            MPosDebug.WriteLine("PrinterImplementation setCharacterset : START", debugId);
            // A value is valid if it is defined in MPosCodePage or lies between 0 and 100, so 60
            // passes even when it is not an enum member.
            bool isCharacterset = Enumerable.Any(Enum.GetValues(typeof(MPosCodePage)).Cast<int>(), x => x == characterset);
            if (characterset >= 0 && characterset <= 100) isCharacterset = true;    // custom code page(gbk24, gbk27, gbk31, gbk34, gbk35, mac49, mac50, mac51, r720, paki4)
            if (isCharacterset == false)
            {

                MPosDebug.WriteLine("PrinterImplementation setCharacterset : END", debugId);
                return MPosResultCodes.MPOS_FAIL_INVALID_PARAMETER;
            }

            // Validation comes before the open check, so an invalid value on a closed device
            // returns MPOS_FAIL_INVALID_PARAMETER rather than MPOS_FAIL_NO_OPEN.
            if ((IsOpen == false) || (MPosConnection == null))
            {
                MPosDebug.WriteLine("PrinterImplementation setCharacterset : MPOS_FAIL_NO_OPEN", debugId);
                MPosDebug.WriteLine("PrinterImplementation setCharacterset : END", debugId);
                return MPosResultCodes.MPOS_FAIL_NO_OPEN;
            }

            byte[] characterTableCmd = { 0x1B, 0x74, 0 };

            // MPosCodePage values are translated into table numbers; for example, PC850 sends 2
            // and GBK24 sends 49, not the enum value itself.
            switch ((MPosCodePage)characterset)
            {
                case MPosCodePage.PC437: //PC437 USA, standard Europe 
                    characterTableCmd[2] = 0;
                    break;
                case MPosCodePage.PC932: //Katakana 
                    characterTableCmd[2] = 1;
                    break;
                case MPosCodePage.PC850: //PC850 Multilingual 
                    characterTableCmd[2] = 2;
                    break;
                case MPosCodePage.PC860: //PC860 Portuguese 
                    characterTableCmd[2] = 3;
                    break;
                case MPosCodePage.PC863: //PC863 Canadian French 
                    characterTableCmd[2] = 4;
                    break;
                case MPosCodePage.PC865: //PC865 Nordic 
                    characterTableCmd[2] = 5;
                    break;
                case MPosCodePage.WPC1252: //WPC1252 
                    characterTableCmd[2] = 16;
                    break;
                case MPosCodePage.PC866: //PC866 Cyrillic #2 
                    characterTableCmd[2] = 17;
                    break;
                case MPosCodePage.PC852: //Latin2 
                    characterTableCmd[2] = 18;
                    break;
                case MPosCodePage.SPC858: //PC858 Euro 
                    characterTableCmd[2] = 19;
                    break;
                case MPosCodePage.PC862: //PC862 Hebrew 
                    characterTableCmd[2] = 21;
                    break;
                case MPosCodePage.ARABIC: //PC864 Arabic 
                    characterTableCmd[2] = 22;
                    break;
                case MPosCodePage.THAI42: //Thai 
                    characterTableCmd[2] = 23;
                    break;
                case MPosCodePage.WPC1253: //WPC1253 
                    characterTableCmd[2] = 24;
                    break;
                case MPosCodePage.WPC1254: //WPC1254 
                    characterTableCmd[2] = 25;
                    break;
                case MPosCodePage.WPC1257: //WPC1257 
                    characterTableCmd[2] = 26;
                    break;
                case MPosCodePage.FARSI: // Farsi 
                    characterTableCmd[2] = 27;
                    break;
                case MPosCodePage.WPC1251: // WPC1251 
                    characterTableCmd[2] = 28;
                    break;
                case MPosCodePage.PC737: // PC737
                    characterTableCmd[2] = 29;
                    break;
                case MPosCodePage.WPC775: // WPC775
                    characterTableCmd[2] = 30;
                    break;
                case MPosCodePage.THAI14: // Thai14
                    characterTableCmd[2] = 31;
                    break;
                case MPosCodePage.HEBREW: // Hebrew
                    characterTableCmd[2] = 33;
                    break;
                case MPosCodePage.WPC1255: // WPC1255
                    characterTableCmd[2] = 34;
                    break;
                case MPosCodePage.WPC1256: // WPC1256
                    characterTableCmd[2] = 35;
                    break;
                case MPosCodePage.PC855: // PC855
                    characterTableCmd[2] = 36;
                    break;
                case MPosCodePage.PC857: // PC857
                    characterTableCmd[2] = 37;
                    break;
                case MPosCodePage.IBMCKU2: // IBM Cyrillic Russian
                    characterTableCmd[2] = 38;
                    break;
                case MPosCodePage.IRVUSA: // IRV USA
                    characterTableCmd[2] = 39;
                    break;
                case MPosCodePage.WPC1256_2: // WPC1256(Arabic2)
                    characterTableCmd[2] = 40;
                    break;
                case MPosCodePage.WPC1258: // WPC1258(Vietnam)
                    characterTableCmd[2] = 41;
                    break;
                case MPosCodePage.KHMERCAMBODIA: // Khmer (Cambodia)
                    characterTableCmd[2] = 42;
                    break;
                case MPosCodePage.WPC1250: // WPC1250
                    characterTableCmd[2] = 47;
                    break;
                case MPosCodePage.ISO88605T: // ISO 8859-6(Latin/Arabic, Monotype)
                    characterTableCmd[2] = 48;
                    break;
                case MPosCodePage.GBK24: // GBK24
                    characterTableCmd[2] = 49;
                    break;
                case MPosCodePage.GBK27: // GBK27
                    characterTableCmd[2] = 50;
                    break;
                case MPosCodePage.GBK31: // GBK31
                    characterTableCmd[2] = 51;
                    break;
                default:
                    // A value that matches no case, such as one from the 0 to 100 range accepted
                    // above, is sent as its own low byte, so 60 sends 60.
                    characterTableCmd[2] = (byte)characterset;
                    break;
            }

            retValue = await MPosConnection.writeAsync(characterTableCmd);

            MPosDebug.WriteLine("PrinterImplementation setCharacterset : written bytes = " + retValue.ToString(), debugId);
            MPosDebug.WriteLine("PrinterImplementation setCharacterset : END", debugId);

            if (retValue <= 0)
                return MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;

            return MPosResultCodes.MPOS_OK;
        }   // setCharacterset

        /**
         * @brief       This function alters the international character set to be used for printing.
         * @param[in]   int International Character Set
         * @retval      int Returns one of the #MPosResultCodes.
         * @attention   none
         **/
        public async Task<int> setInternationalCharacterset(int internationalCharacterset)
        {
            int retValue = 0;

            MPosDebug.WriteLine("PrinterImplementation setInternationalCharacterset : START", debugId);

            // Only values defined in MPosICS are accepted, and this is checked before the open
            // check.
            if (Enumerable.Any(Enum.GetValues(typeof(MPosICS)).Cast<int>(), x => x == internationalCharacterset) == false)
            {
                MPosDebug.WriteLine("PrinterImplementation setInternationalCharacterset : END", debugId);
                return MPosResultCodes.MPOS_FAIL_INVALID_PARAMETER;
            }

            if ((IsOpen == false) || (MPosConnection == null))
            {
                MPosDebug.WriteLine("PrinterImplementation setInternationalCharacterset : MPOS_FAIL_NO_OPEN", debugId);
                MPosDebug.WriteLine("PrinterImplementation setInternationalCharacterset : END", debugId);
                return MPosResultCodes.MPOS_FAIL_NO_OPEN;
            }

            // The value is sent as the third byte without translation.
            byte[] characterTableCmd = { 0x1B, 0x52, 0 };
            characterTableCmd[2] = (byte)internationalCharacterset;

            retValue = await MPosConnection.writeAsync(characterTableCmd);


            MPosDebug.WriteLine("PrinterImplementation setInternationalCharacterset : written bytes = " + retValue.ToString(), debugId);
            MPosDebug.WriteLine("PrinterImplementation setInternationalCharacterset : END", debugId);

            if (retValue <= 0)
                return MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;

            return MPosResultCodes.MPOS_OK;
        }   // setInternationalCharacterset

        /**
         * @brief       This function to set which is valid, page mode or standard mode.
         * @param[in]   int pageMode
         * @retval      int Returns one of the #MPosResultCodes.
         * @attention   none
         **/
        public async Task<int> setPagemode(int pageMode)
        {
            int retValue = 0;
            byte[] writeData = null;

            MPosDebug.WriteLine("PrinterImplementation setPagemode : START");
            // Unlike setCharacterset, this method checks the open state before the parameter.
            if ((IsOpen == false) || (MPosConnection == null))
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemode : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation setPagemode : END");
                return MPosResultCodes.MPOS_FAIL_NO_OPEN;
            }

            MPosDebug.WriteLine("PrinterImplementation setTransaction : setPagemode = " + pageMode.ToString());
            if (Enum.GetValues(typeof(MPosPageMode)).Cast<int>().Any(x => x == pageMode) == false)
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemode : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("PrinterImplementation setPagemode : END");
                return MPosResultCodes.MPOS_FAIL_INVALID_PARAMETER;
            }

            // Convert.ToBoolean turns 0 into false (leave page mode) and any other valid value
            // into true (enter page mode).
            var pageModeIn = Convert.ToBoolean(pageMode);

            // Entering page mode throws, rather than returning a code, when the connection is
            // already in transaction mode or page mode; leaving is not checked.
            if (pageModeIn == true)
            {
                if (MPosConnection.TransactionModeInOut == true)
                {
                    MPosDebug.WriteLine("PrinterImplementation setPagemode : MPOS_TRANSACTION_ALREADY_IN");
                    MPosDebug.WriteLine("PrinterImplementation setPagemode : END");
                    throw new Exception("TRANSACTION_MODE_ALREADY_IN");
                }

                if (MPosConnection.PageModeInOut == true)
                {
                    MPosDebug.WriteLine("PrinterImplementation setPagemode : MPOS_PAGEMODE_ALREADY_IN");
                    MPosDebug.WriteLine("PrinterImplementation setPagemode : END");
                    throw new Exception("PAGE_MODE_ALREADY_IN");
                }
            }

            // Both the local flag and the connection flag are updated; the page-mode setters test
            // the connection flag.
            PageModeInOut = pageModeIn;
            MPosConnection.PageModeInOut = pageModeIn;

            // Entering only stores the bytes through setBufferStored and writes nothing.
            // setPagemodePrintArea, setPagemodeDirection and setPagemodePosition store more bytes
            // the same way.
            if (MPosConnection.PageModeInOut == true)
            {
                MPosConnection.setBufferStored(new byte[] { 0x1B, 0x4C }, true);
                MPosDebug.WriteLine("PrinterImplementation setPagemode : END");
                return MPosResultCodes.MPOS_OK;
            }

            // Leaving appends one more byte to the stored buffer, then writes the whole buffer in
            // one call and clears it.
            MPosConnection.setBufferStored(new byte[] { 0x0c }, true);

            retValue = MPosResultCodes.MPOS_OK;
            int writtenBytes = 0;

            writeData = MPosConnection.getBufferStored();
            if (writeData != null)
            {
                writtenBytes = await MPosConnection.writeAsync(writeData);
                // Any shortfall in written bytes makes the result MPOS_FAIL_ERROR_FAILURE, but the
                // buffer is cleared either way.
                if (writtenBytes != writeData.Length)
                {
                    retValue = MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;
                }
                MPosConnection.clearBufferStored();
            }

            MPosDebug.WriteLine("PrinterImplementation setPagemode : writtenBytes = " + writtenBytes.ToString());
            MPosDebug.WriteLine("PrinterImplementation setPagemode : END");

            return retValue;
        }   // setPagemode

        /**
        * @brief       This function is to set printing area in page mode.
        * @param[in]   int x x position in page  (unit: dot)
        *              int y y position in page  (unit: dot)
        *              int width  width in page  (unit: dot)
        *              int height height in page  (unit: dot)
        * @retval      int Returns one of the #MPosResultCodes.
        * @attention   none
        **/
        public int setPagemodePrintArea(int x, int y, int width, int height)
        {
            MPosDebug.WriteLine("PrinterImplementation setPagemodePrintArea : START");
            if ((IsOpen == false) || (MPosConnection == null))
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemodePrintArea : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation setPagemodePrintArea : END");
                return MPosResultCodes.MPOS_FAIL_NO_OPEN;
            }

            // Requires page mode on the connection and throws otherwise, so setPagemode with a
            // nonzero mode has to come first.
            if (MPosConnection.PageModeInOut == false)
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemodePrintArea : MPOS_FAIL");
                MPosDebug.WriteLine("PrinterImplementation setPagemodePrintArea : END");
                throw new Exception("NOT IN PAGE MODE");
            }

            // Each value is two bytes, low byte first: x 0, y 0, width 576 and height 200 give
            // 0,0, 0,0, 64,2, 200,0.
            byte[] printArea = new byte[10];

            //ESC W xL xH yL yH dxL dxH dyL dyH (set print area(page mode))
            printArea[0] = 0x1B;
            printArea[1] = 0x57;
            printArea[2] = (byte)(x % 256);
            printArea[3] = (byte)(x / 256);
            printArea[4] = (byte)(y % 256);
            printArea[5] = (byte)(y / 256);
            printArea[6] = (byte)(width % 256);
            printArea[7] = (byte)(width / 256);
            printArea[8] = (byte)(height % 256);
            printArea[9] = (byte)(height / 256);

            // Only stored; it is sent when setPagemode leaves page mode.
            MPosConnection.setBufferStored(printArea, true);

            MPosDebug.WriteLine("PrinterImplementation setPagemodePrintArea : END");

            return MPosResultCodes.MPOS_OK;
        }   // setPagemodePrintArea

        /**
         * @brief       This function is to set printing direction in page mode.
         * @param[in]   int direction direction in page (direction:0 - left to right, direction:1 - bottom to top, direction:2 - right to left, direction:3 - top to bottom)
         * @retval      int Returns one of the #MPosResultCodes.
         * @attention   none
         **/
        public int setPagemodeDirection(int direction)
        {
            MPosDebug.WriteLine("PrinterImplementation setPagemodeDirection : START");
            if ((IsOpen == false) || (MPosConnection == null))
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemodeDirection : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation setPagemodeDirection : END");
                return MPosResultCodes.MPOS_FAIL_NO_OPEN;
            }
            if (MPosConnection.PageModeInOut == false)
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemodeDirection : MPOS_FAIL");
                MPosDebug.WriteLine("PrinterImplementation setPagemodeDirection : END");
                throw new Exception("NOT IN PAGE MODE");
            }

            byte[] directionCmd = new byte[] { 0x1B, 0x54, 0 };

            // The four named directions are sent as their own numeric value; anything else returns
            // MPOS_FAIL_INVALID_PARAMETER and stores nothing.
            switch ((MPosPageModeDirection)direction)
            {
                case MPosPageModeDirection.TOP_TO_BOTTOM:
                case MPosPageModeDirection.BOTTOM_TO_TOP:
                case MPosPageModeDirection.RIGHT_TO_LEFT:
                case MPosPageModeDirection.LEFT_TO_RIGHT:
                    directionCmd[2] = (byte)direction;
                    MPosConnection.setBufferStored(directionCmd, true);
                    break;
                default:
                    MPosDebug.WriteLine("PrinterImplementation setPagemodeDirection : END");
                    return MPosResultCodes.MPOS_FAIL_INVALID_PARAMETER;
            }

            MPosDebug.WriteLine("PrinterImplementation setPagemodeDirection : END");

            return MPosResultCodes.MPOS_OK;
        }   // setPagemodeDirection

        /**
         * @brief       This function is to set printing position in page mode.
         * @param[in]   int x, int y
         * @retval      int Returns one of the #MPosResultCodes.
         * @attention   none
         **/
        public int setPagemodePosition(int x, int y)
        {
            MPosDebug.WriteLine("PrinterImplementation setPagemodePosition : START");
            if ((IsOpen == false) || (MPosConnection == null))
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemodePosition : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation setPagemodePosition : END");
                return MPosResultCodes.MPOS_FAIL_NO_OPEN;
            }
            if (MPosConnection.PageModeInOut == false)
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemodePosition : MPOS_FAIL");
                MPosDebug.WriteLine("PrinterImplementation setPagemodePosition : END");
                throw new Exception("NOT IN PAGE MODE");
            }

            // x goes into the first command as two bytes, low byte first. y is doubled before it
            // goes into the second command, so y 150 gives 300, sent as 44 and 1.
            byte[] posCmd = new byte[] { 0x1B, 0x24, 0, 0, 0x1D, 0x24, 0, 0 };

            posCmd[2] = (byte)(x % 256);
            posCmd[3] = (byte)(x / 256);
            posCmd[6] = (byte)(y * 2 % 256);
            posCmd[7] = (byte)(y * 2 / 256);

            // Stored with the other page-mode commands until setPagemode leaves page mode.
            MPosConnection.setBufferStored(posCmd, true);

            MPosDebug.WriteLine("PrinterImplementation setPagemodePosition : END");

            return MPosResultCodes.MPOS_OK;
        }   // setPagemodePosition

        /**
         * @brief       This function is to set which is valid, transaction mode or standard mode.
         * @param[in]   int transactionMode
         * @retval      int Returns one of the #MPosResultCodes.
         * @attention   none
         **/
        public async Task<int> setTransaction(int transactionMode)
        {
            int retValue = 0;
            byte[] writeData = null;

            MPosDebug.WriteLine("PrinterImplementation setTransaction : START", debugId);

            if ((IsOpen == false) || (MPosConnection == null))
            {
                MPosDebug.WriteLine("PrinterImplementation setTransaction : MPOS_FAIL_NO_OPEN", debugId);
                MPosDebug.WriteLine("PrinterImplementation setTransaction : END", debugId);
                return MPosResultCodes.MPOS_FAIL_NO_OPEN;
            }

            MPosDebug.WriteLine("PrinterImplementation setTransaction : transactionMode = " + transactionMode.ToString(), debugId);
            if (Enum.GetValues(typeof(MPosTransactionMode)).Cast<int>().Any(x => x == transactionMode) == false)
            {
                MPosDebug.WriteLine("PrinterImplementation setTransaction : MPOS_FAIL_INVALID_PARAMETER", debugId);
                MPosDebug.WriteLine("PrinterImplementation setTransaction : END", debugId);
                return MPosResultCodes.MPOS_FAIL_INVALID_PARAMETER;
            }

            // 0 means leave transaction mode, and any other valid value means enter it.
            var transactionModeIn = Convert.ToBoolean(transactionMode);

            // Entering throws when the connection is already in page mode or transaction mode;
            // leaving is not checked.
            if (transactionModeIn == true)
            {
                if (MPosConnection.PageModeInOut == true)
                {
                    MPosDebug.WriteLine("PrinterImplementation setTransaction : MPOS_PAGEMODE_ALREADY_IN", debugId);
                    MPosDebug.WriteLine("PrinterImplementation setTransaction : END", debugId);
                    throw new Exception("PAGEMODE_ALREADY_IN");
                }
                if (MPosConnection.TransactionModeInOut == true)
                {
                    MPosDebug.WriteLine("PrinterImplementation transactionMode : MPOS_TRANSACTION_ALREADY_IN", debugId);
                    MPosDebug.WriteLine("PrinterImplementation transactionMode : END", debugId);
                    throw new Exception("TRANSACTION MODE ALREADY IN");
                }
            }

            TransactionModeInOut = transactionModeIn;
            MPosConnection.TransactionModeInOut = transactionModeIn;

            // Entering only sets the two flags and writes or stores nothing here. Leaving writes
            // whatever the connection has stored.
            if (MPosConnection.TransactionModeInOut == true)
            {
                MPosDebug.WriteLine("PrinterImplementation setTransaction : END", debugId);

                return MPosResultCodes.MPOS_OK;
            }

            retValue = MPosResultCodes.MPOS_OK;
            int writtenBytes = 0;

            writeData = MPosConnection.getBufferStored();
            if (writeData != null)
            {
                writtenBytes = await MPosConnection.writeAsync(writeData);
                // A short write gives MPOS_FAIL_ERROR_FAILURE; the stored buffer is cleared in
                // both cases.
                if (writtenBytes != writeData.Length)
                {
                    retValue = MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;
                }
                MPosConnection.clearBufferStored();
            }

            MPosDebug.WriteLine("PrinterImplementation setTransaction : writtenBytes = " + writtenBytes.ToString(), debugId);
            MPosDebug.WriteLine("PrinterImplementation setTransaction : END", debugId);

            return retValue;
        }   // setTransaction
    }   // MPosDevicePrinterImplementation
}   // Plugin.BravoRia
