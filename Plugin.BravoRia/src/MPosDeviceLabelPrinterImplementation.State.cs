/*
 * Holds the per-instance configuration of a label printer device: interface type, connection
 * string, command mode, code page and character set, plus read-only device details. The
 * constructor sets closed, unknown-interface defaults. selectInterface and selectCommandMode
 * accept raw integers, check them against the defined enum values and return MPosResultCodes
 * status codes instead of throwing. getEncodedTextData turns text into bytes using either an
 * explicit code page or the CodePage property.
 */
using System;
using System.Linq;
using System.Text;
using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
    partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    {
        /// <summary>
        /// Id from DebugHelper.GetId(this), passed to every MPosDebug.WriteLine call so that log
        /// lines can be told apart per instance.
        /// </summary>
        private string debugId;

        public MPosLabelCodePage CodePage { get; set; }
        public MPosICS ICS { get; set; }
        public string ModelName { get; private set; }
        public string FirmwareVersion { get; private set; }
        public int DeviceID { get; private set; }
        public MPosDeviceType DeviceType { get; private set; }
        public MPosInterfaceType InterfaceType { get; private set; }
        public bool IsOpen { get; private set; }
        public bool TransactionModeInOut { get; private set; }
        public MPosCommandMode CommandMode { get; private set; }
        public string ConnectionString { get; private set; }
        public IMPosConnection MPosConnection { get; private set; }

        /// <summary>
        /// Starts closed with DeviceID -1, an unknown interface and an empty connection string, so
        /// selectInterface is the step that supplies where to connect.
        /// </summary>
        public MPosDeviceLabelPrinterImplementation(MPosDeviceType deviceType)
        {
            IsOpen = false;
            DeviceID = -1;
            DeviceType = deviceType;
            InterfaceType = MPosInterfaceType.TYPE_MPOS_UNKNOWN;
            ConnectionString = "";
            MPosConnection = null;
            CodePage = MPosLabelCodePage.MPOS_LABELCCP_1252;
            ICS = MPosICS.MPOS_LABELICS_USA1ALT;

            debugId = DebugHelper.GetId(this);
        }

        public bool isOpen()
        {
            return IsOpen;
        }

        public event Action<uint> statusUpdateEvent;

        public event Action<byte[]> dataEvent;

        /// <summary>
        /// Returns null for an empty string, and data must not be null because Length is read
        /// first. Passing codepage -1 (the default) uses the CodePage property instead.
        /// </summary>
        private byte[] getEncodedTextData(string data, int codepage = -1)
        {
            byte[] encodedData = null;
            if (data.Length <= 0)
            {
                return null;
            }

            // On .NET Core, non-Unicode code pages such as 437 are only available once
            // CodePagesEncodingProvider is registered; without it GetEncoding throws.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            if (codepage < 0)
            {
                // The enum's underlying number is passed straight to Encoding.GetEncoding as a
                // code page number, so each MPosLabelCodePage value must equal a real code page
                // id.
                codepage = (int)CodePage;
            }

            // For this code page the input text is ignored, and the fixed message encoded with
            // code page 437 is returned instead.
            if ((MPosLabelCodePage)codepage == MPosLabelCodePage.MPOS_LABELCCP_864)
            {
                encodedData = Encoding.GetEncoding(437).GetBytes("NOT SUPPORTED CODEPAGE");
            }
            else
            {
                encodedData = Encoding.GetEncoding(codepage).GetBytes(data);
            }

            MPosDebug.WriteLine("LabelPrinterImplementation getEncodedTextData : encodedData.Length = " + encodedData.Length.ToString(), debugId);
            return encodedData;
        }

        public int selectCommandMode(int commandMode)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation selectCommandMode : START", debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation selectCommandMode : commandMode = " + commandMode.ToString(), debugId);

            // Accepts only integers equal to a defined MPosCommandMode value. Any other value
            // returns MPOS_FAIL_INVALID_PARAMETER and leaves CommandMode unchanged.
            if (Enum.GetValues(typeof(MPosCommandMode)).Cast<int>().Any(x => x == commandMode))
            {
                CommandMode = (MPosCommandMode)commandMode;
                MPosDebug.WriteLine("LabelPrinterImplementation selectCommandMode : END", debugId);
                return MPosResultCodes.MPOS_OK;
            }

            MPosDebug.WriteLine("LabelPrinterImplementation selectCommandMode : MPOS_FAIL_INVALID_PARAMETER", debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation selectCommandMode : END", debugId);
            return MPosResultCodes.MPOS_FAIL_INVALID_PARAMETER;
        }

        public int selectInterface(int interfaceType, string address)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation selectInterface : START", debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation selectInterface : interfaceType = " + interfaceType.ToString(), debugId);
            // address must not be null, since ToString is called on it here before any check.
            MPosDebug.WriteLine("LabelPrinterImplementation selectInterface : address = " + address.ToString(), debugId);

            // The interface cannot change while the device is open; InterfaceType and
            // ConnectionString keep their current values.
            if (IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation selectInterface : MPOS_FAIL_OPENED", debugId);
                MPosDebug.WriteLine("LabelPrinterImplementation selectInterface : END", debugId);
                return MPosResultCodes.MPOS_FAIL_OPENED;
            }

            if (Enum.GetValues(typeof(MPosInterfaceType)).Cast<int>().Any(x => x == interfaceType))
            {
                InterfaceType = (MPosInterfaceType)interfaceType;
                // The address is stored exactly as given, with no format check at this point.
                ConnectionString = address;
                MPosDebug.WriteLine("LabelPrinterImplementation selectInterface : END", debugId);
                return MPosResultCodes.MPOS_OK;
            }

            MPosDebug.WriteLine("LabelPrinterImplementation selectInterface : MPOS_FAIL_INVALID_PARAMETER", debugId);
            MPosDebug.WriteLine("LabelPrinterImplementation selectInterface : END", debugId);
            return MPosResultCodes.MPOS_FAIL_INVALID_PARAMETER;
        }
    }
}
