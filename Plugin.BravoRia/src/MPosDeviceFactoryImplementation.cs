/*
 * Builds a printer device object for a requested device type. It first rejects any value that is
 * not a defined MPosDeviceType member by returning null, then picks the label or receipt printer
 * implementation, passing the type on to its constructor.
 */
using Plugin.BravoRia.Abstractions;
using System;
using System.Linq;

namespace Plugin.BravoRia
{
    public class MPosDeviceFactoryImplementation : IMPosDeviceFactory
    {
        public MPosControllerDevices createDevice(MPosDeviceType deviceType)
        {
            MPosControllerDevices device = null;

            MPosDebug.WriteLine("createDevice : START");
            MPosDebug.WriteLine("createDevice : deviceType = " + deviceType.ToString());

            // deviceTypeの値チェック
            int[] values = Enum.GetValues(typeof(MPosDeviceType)).Cast<int>().ToArray();
            // An integer cast to MPosDeviceType can hold a value with no named member, and the
            // switch below would not reject it, so this check returns null for it early.
            if (!values.Any(x => x == (int)deviceType))
            {
                // deviceTypeとして不正な値がが指定された場合
                MPosDebug.WriteLine("createDevice : END");
                return null;
            }

            switch (deviceType)
            {
                case MPosDeviceType.LabelPrinter:
                    device = new MPosDeviceLabelPrinterImplementation(deviceType);
                    break;
                case MPosDeviceType.ReceiptPrinter:
                    device = new MPosDevicePrinterImplementation(deviceType);
                    break;
                // A defined type with no case here also leaves device null, so callers must handle
                // null for both undefined and unsupported types.
                default:
                    break;
            }

            MPosDebug.WriteLine("createDevice : END");
            return device;
        }
    }
}
