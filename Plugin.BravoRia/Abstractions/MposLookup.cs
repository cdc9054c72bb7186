using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Plugin.BravoRia.Abstractions
{
    /// <summary>
    /// Finds printers: refreshDeivcesList searches one interface type, the get methods hand out
    /// what the last search found (null when nothing).
    /// </summary>
    public interface MposLookup
    {
        Task<int> refreshDeivcesList(int interfaceType, int timeout = 3);

        ObservableCollection<MposConnectionInformation> getDeviceList(int interfaceType);

        ObservableCollection<MposConnectionInformation> getWifiDevicesList();

        ObservableCollection<MposConnectionInformation> getEthernetDeviceList();

        ObservableCollection<MposConnectionInformation> getBluetoothDevicesList();
    }

    /// <summary>
    /// One device found by MposLookup.
    /// </summary>
    public class MposConnectionInformation
    {
        public MPosInterfaceType IntefaceType { get; set; }

        public string Name { get; set; }

        public string IpAddress { get; set; }

        public string PortNumber { get; set; }

        public string MacAddress { get; set; }

        public string BluetoohDeviceId { get; set; }
    }
}
