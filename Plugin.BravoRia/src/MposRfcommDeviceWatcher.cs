using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth.Rfcomm;
using Windows.Devices.Enumeration;

namespace Plugin.BravoRia
{
    /// <summary>
    /// One paired RFCOMM serial-port service; Id is its device interface id.
    /// </summary>
    internal class MPosRfcommDevice
    {
        public string Id { get; set; }
    }

    internal static class MposRfcommDeviceWatcher
    {
        /// <summary>
        /// The RFCOMM serial-port devices the system has paired with; an empty collection when
        /// there are none.
        /// </summary>
        public static async Task<ObservableCollection<MPosRfcommDevice>> getRfcommDeviceCollection()
        {
            var devices = new ObservableCollection<MPosRfcommDevice>();
            var selector = RfcommDeviceService.GetDeviceSelector(RfcommServiceId.SerialPort);
            foreach (var info in await DeviceInformation.FindAllAsync(selector))
            {
                devices.Add(new MPosRfcommDevice() { Id = info.Id });
            }
            return devices;
        }
    }
}
