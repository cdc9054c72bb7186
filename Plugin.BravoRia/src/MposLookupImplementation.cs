/*
 * Finds MPOS devices over Wi-Fi, Ethernet or Bluetooth and keeps the results in one shared
 * instance. A caller first awaits refreshDeivcesList for an interface type, which hands off to a
 * per-interface refresh, and then reads the result through getDeviceList. Bluetooth results come
 * from the paired RFCOMM devices and fill _pairedDeviceCollection. Wi-Fi and Ethernet start a
 * network discovery whose replies arrive through networkInfoReceived, which parses each reply and
 * adds it to _networkDeviceCollection. Wi-Fi and Ethernet share that one collection, so refreshing
 * either clears what the other found, and the getters hand back the live collections themselves,
 * or null when they are empty.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Windows.Networking;
using Windows.Networking.Connectivity;
using Windows.Networking.Sockets;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Rfcomm;
using System.Text;

using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
	/// <summary>
	/// Implementation of MposLookup
	/// </summary>
	public sealed class MposLookupImplementation : MposLookup
	{
        /// <summary>
		/// Member variable 'instance' for Singleton pattern.
		/// </summary>
		static MposLookupImplementation instance = null;

		/// <summary>
		/// Mutex object to lock up when operate MPosLookup Singleton pattern
		/// </summary>
		static Object syncRoot = new Object();

		/// <summary>
		/// Member variable '_pairedDeviceCollection' for bluetooth lookup device object.
		/// </summary>
		private ObservableCollection<MposConnectionInformation> _pairedDeviceCollection = new ObservableCollection<MposConnectionInformation>();

        /// <summary>
		/// Member variable '_networkDeviceCollection' for network lookup device object.
		/// </summary>
		private ObservableCollection<MposConnectionInformation> _networkDeviceCollection = new ObservableCollection<MposConnectionInformation>();
       

		/// <summary>
		/// Constructor for singleton object.
		/// </summary>
		private MposLookupImplementation()
		{
		}

		/// <summary>
		/// Property 'Instance' to create the single instance of MPosLookupImplementation
		/// </summary>
		public static MposLookupImplementation Instance
		{
			get
			{
				// The lock is taken on every read, so two threads reading Instance at the same
				// moment still create only one object, and every later caller gets that same
				// object.
				lock (syncRoot)
				{

					if (instance == null) 
					{
						instance = new MposLookupImplementation();
					}

					return instance;
				}
			}
		}

        /// <summary>
        /// networkInfoReceived Callback
        /// </summary>
        private void networkInfoReceived(byte[] byData)
        {
            MPosDebug.WriteLine("MposLookupImplementation networkInfoReceived : START");

            if (byData == null)
            {
                return;
            }

            MPosDebug.WriteLine("MposLookupImplementation networkInfoReceived : Length = " + byData.Length.ToString());

            // Replies shorter than 30 bytes are dropped. A reply of 30 or more bytes is first
            // tested for the Ethernet signature; only if that fails and it has at least 47 bytes
            // is it tested for the 18-byte Wi-Fi signature. A reply of 30 to 46 bytes without the
            // Ethernet signature, or any reply matching neither signature, adds nothing.
            if (byData.Length >= 30)
            {

                // The first four bytes are compared as characters to mark an Ethernet reply;
                // MPosEthernetInfo then reads the fields from the whole buffer.
                if ((byData[0] == 'I') && (byData[1] == 'M') && (byData[2] == 'I') && (byData[3] == 'N'))
                {
                    //Ethernet
                    MPosEthernetInfo mPosEthernetInfo = new MPosEthernetInfo(byData);

                    MposConnectionInformation connectionInfo = new MposConnectionInformation();
                    connectionInfo.IntefaceType = MPosInterfaceType.MPOS_IF_ETHERNET;
                    // The four IP bytes are joined as decimals with a dot after each, so bytes 1,
                    // 2, 3, 4 give "1.2.3.4." and the trailing dot is cut further down.
                    for (int i = 0; i < 4; i++)
                    {
                        connectionInfo.IpAddress = connectionInfo.IpAddress + mPosEthernetInfo.Ip[i].ToString() + ".";
                    }

                    // Each of the six MAC bytes becomes two uppercase hex digits plus a colon, so
                    // a byte of 10 gives "0A:"; the last colon is cut further down.
                    for (int i = 0; i < 6; i++)
                    {
                        connectionInfo.MacAddress = connectionInfo.MacAddress + mPosEthernetInfo.MacAddr[i].ToString("X2") + ":";
                    }
                    connectionInfo.IpAddress = connectionInfo.IpAddress.Remove(connectionInfo.IpAddress.Length - 1, 1);
                    connectionInfo.MacAddress = connectionInfo.MacAddress.Remove(connectionInfo.MacAddress.Length - 1, 1);

                    // The port comes as two bytes with the high byte first, so bytes 35 and 140
                    // give 35*256+140 = 9100.
                    connectionInfo.PortNumber = ((mPosEthernetInfo.Port[0] * 256) + mPosEthernetInfo.Port[1]).ToString();

                    connectionInfo.Name = "Ethernet (" + connectionInfo.MacAddress + ")";

                    // A reply whose MAC text matches a device already in the list is dropped, so
                    // the first reply per device wins and repeated replies during one discovery
                    // wait add nothing. The check runs across Ethernet and Wi-Fi entries alike,
                    // because both kinds live in the same collection.
                    bool exist = false;
                    if (_networkDeviceCollection.Any(x => x.MacAddress == connectionInfo.MacAddress))
                    {
                        exist = true;
                    }
                    if (false == exist)
                    {
                        _networkDeviceCollection.Add(connectionInfo);
                    }
                }
                else if (byData.Length >= 47)
                {
                    if ((byData[0] == 0x5F) && (byData[1] == 0x5F) && (byData[2] == 0x5b) && (byData[3] == 0x49)
                        && (byData[4] == 0x5F) && (byData[5] == 0x46) && (byData[6] == 0x5D) && (byData[7] == 0x5F) && (byData[8] == 0x5F) && (byData[9] == 0x5b)
                        && (byData[10] == 0x52) && (byData[11] == 0x45) && (byData[12] == 0x47) && (byData[13] == 0x5f) && (byData[14] == 0x52) && (byData[15] == 0x53)
                        && (byData[16] == 0x50) && (byData[17] == 0x5D))
                    {

                        // Address, MAC and port are built exactly as in the Ethernet branch; only
                        // the signature, the interface type and the naming differ.
                        MPosWifiInfo wifiInfo = new MPosWifiInfo(byData);
                        MposConnectionInformation connectionInfo = new MposConnectionInformation();
                        connectionInfo.IntefaceType = MPosInterfaceType.MPOS_IF_WIFI;
                        for (int i = 0; i < 4; i++)
                        {
                            connectionInfo.IpAddress = connectionInfo.IpAddress + wifiInfo.Ip[i].ToString() + ".";
                        }

                        for (int i = 0; i < 6; i++)
                        {
                            connectionInfo.MacAddress = connectionInfo.MacAddress + wifiInfo.MacAddr[i].ToString("X2") + ":";
                        }
                        connectionInfo.IpAddress = connectionInfo.IpAddress.Remove(connectionInfo.IpAddress.Length - 1, 1);
                        connectionInfo.MacAddress = connectionInfo.MacAddress.Remove(connectionInfo.MacAddress.Length - 1, 1);

                        connectionInfo.PortNumber = ((wifiInfo.Port[0] * 256) + wifiInfo.Port[1]).ToString();

                        connectionInfo.Name = "WiFi (" + connectionInfo.MacAddress + ")";
                        // With a system name, the name becomes its UTF-8 text with trailing NUL
                        // padding removed, followed by the MAC in parentheses with no space before
                        // it. Without one, the name stays "WiFi (MAC)".
                        if (wifiInfo.SystemName != null)
                        {
                            connectionInfo.Name = Encoding.UTF8.GetString(wifiInfo.SystemName).TrimEnd('\0');
                            connectionInfo.Name = connectionInfo.Name + "(" + connectionInfo.MacAddress + ")";
                        }

                        bool exist = false;
                        if (_networkDeviceCollection.Any(x => x.MacAddress == connectionInfo.MacAddress))
                        {
                            exist = true;
                        }
                        if (false == exist)
                        {
                            _networkDeviceCollection.Add(connectionInfo);
                        }
                    }
                }
            }

            MPosDebug.WriteLine("MposLookupImplementation networkInfoReceived : END");

        }

        /// <summary>
        /// refreshBluetoothDevicesList
        /// </summary>
        private async Task<int> refreshBluetoothDevicesList(int timeout = 3)
		{
            int count = 0;

            MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList : START");

            ObservableCollection<MPosRfcommDevice> resultCollection = null;

            // If the watcher returns null, the list from the previous scan is left untouched and 0
            // is returned, which refreshDeivcesList reports as not found.
            resultCollection = await MposRfcommDeviceWatcher.getRfcommDeviceCollection();

			if (resultCollection == null) 
			{
                MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList : resultCollection is null");
                MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList : END");
				return count;
			}

            // The list is cleared only after a non-null result, so a successful scan replaces the
            // old list entirely rather than adding to it.
            _pairedDeviceCollection.Clear();

            foreach (var rfcommDevice in resultCollection)
			{
				if (rfcommDevice == null)
				{
					continue;
				}

				BluetoothDevice bluetoothDevice = null;
				// Each device is opened by its id. Entries that are null, that yield no
				// BluetoothDevice, or that have no HostName are skipped and not counted.
				bluetoothDevice = await BluetoothDevice.FromIdAsync(rfcommDevice.Id);
                
				if (bluetoothDevice != null)
				{
					if (bluetoothDevice.HostName != null)
					{
						MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList: HostName = " + bluetoothDevice.HostName.ToString());
                        string macAddress = bluetoothDevice.HostName.ToString();
                        // The HostName text may arrive wrapped in parentheses. When both appear,
                        // the first and last characters are cut, so "(AB:CD)" becomes "AB:CD".
                        // This relies on the parentheses sitting at the two ends.
                        if (macAddress.Contains("(") && macAddress.Contains(")"))
                        {
                            macAddress = macAddress.Substring(1, macAddress.Length - 2);
                        }

						// Each kept device is stored with its Bluetooth name, its device id and
						// the cleaned address as MacAddress.
						_pairedDeviceCollection.Add(new MposConnectionInformation()
						{
							IntefaceType = MPosInterfaceType.MPOS_IF_BLUETOOTH,
							Name = bluetoothDevice.Name,
							BluetoohDeviceId = bluetoothDevice.DeviceId,
                            MacAddress = macAddress
						});

						MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList: BluetoothAddress = " + bluetoothDevice.BluetoothAddress.ToString());
						MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList: ClassOfDevice = " + bluetoothDevice.ClassOfDevice.ToString());
						MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList: ConnectionStatus = " + bluetoothDevice.ConnectionStatus.ToString());
						MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList: DeviceId = " + bluetoothDevice.DeviceId.ToString());
						MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList: HostName = " + bluetoothDevice.HostName.ToString());
						MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList: Name = " + bluetoothDevice.Name.ToString());
						var rfcommServices = bluetoothDevice.RfcommServices;
						if (rfcommServices != null)
						{
							MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList: rfcommServices.Count = " + rfcommServices.Count.ToString());
						}
						bluetoothDevice = null;
					}
				}
			}
            MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList : Count = " + _pairedDeviceCollection.Count.ToString());
            MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList : END");
            // Returns how many devices were added; refreshDeivcesList turns that number into a
            // result code.
            return _pairedDeviceCollection.Count;
        }

        /// <summary>
        /// refreshWifiDevicesList
        /// </summary>
        private async Task<int> refreshWifiDevicesList(int timeout = 3)
        {
            MPosDebug.WriteLine("MposLookupImplementation refreshWifiDevicesList : START");

            // Clearing here also drops any Ethernet results, since both network types share this
            // collection.
            _networkDeviceCollection.Clear();

            MPosNetworkDeviceDiscovery networkDiscovery = new MPosNetworkDeviceDiscovery(MPosInterfaceType.MPOS_IF_WIFI, timeout);
            // Replies are parsed by networkInfoReceived as they arrive. This method only waits
            // timeout seconds (3 gives 3000 ms) and then counts what has been collected, so the
            // count covers only replies parsed within that wait.
            networkDiscovery.dataEvent += networkInfoReceived;
            networkDiscovery.startDiscover();
            await Task.Delay(timeout * 1000);

            MPosDebug.WriteLine("MposLookupImplementation refreshWifiDevicesList : Count = " + _networkDeviceCollection.Count.ToString());
            MPosDebug.WriteLine("MposLookupImplementation refreshWifiDevicesList : END");
            return _networkDeviceCollection.Count;

        }

        /// <summary>
        /// refreshEthernetDevicesList
        /// </summary>
        private async Task<int> refreshEthernetDevicesList(int timeout = 3)
        {
            MPosDebug.WriteLine("MposLookupImplementation refreshEthernetDevicesList : START");

            _networkDeviceCollection.Clear();

            // Same flow as the Wi-Fi scan, except that discovery is started for the Ethernet
            // interface type.
            MPosNetworkDeviceDiscovery networkDiscovery = new MPosNetworkDeviceDiscovery(MPosInterfaceType.MPOS_IF_ETHERNET, timeout);
            networkDiscovery.dataEvent += networkInfoReceived;
            networkDiscovery.startDiscover();
            await Task.Delay(timeout * 1000);

            MPosDebug.WriteLine("MposLookupImplementation refreshEthernetDevicesList : Count = " + _networkDeviceCollection.Count.ToString());
            MPosDebug.WriteLine("MposLookupImplementation refreshEthernetDevicesList : END");
            return _networkDeviceCollection.Count;

        }

        /// <summary>
        /// refreshDeivcesList
        /// </summary>
        public async Task<int> refreshDeivcesList(int interfaceType, int timeout = 3)
        {
            int count = 0;

            do
            {
                MPosDebug.WriteLine("MposLookupImplementation refreshDeivcesList : START");

                // The int is accepted only if it equals a defined MPosInterfaceType value; any
                // other value returns 1001 at once and leaves both lists untouched.
                bool isExist = Enum.GetValues(typeof(MPosInterfaceType)).Cast<int>().Any(x => x == interfaceType);
                if (false == isExist)
                {
                    MPosDebug.WriteLine("MposLookupImplementation refreshDeivcesList : END");
                    return 1001;
                }

                // A negative timeout is raised to 0, so the network scans then wait no time before
                // counting.
                if (timeout < 0)
                {
                    timeout = 0;
                }

                // An exception from any refresh is logged and swallowed. Because count is assigned
                // only after the await returns, it stays 0, and the call reports not found instead
                // of throwing.
                try
                {
                    // A defined enum value that has no case here leaves count at 0.
                    switch ((MPosInterfaceType)interfaceType)
                    {
                        case MPosInterfaceType.MPOS_IF_WIFI:
                            {
                                count = await refreshWifiDevicesList(timeout);
                                break;
                            }
                        case MPosInterfaceType.MPOS_IF_ETHERNET:
                            {
                                count = await refreshEthernetDevicesList(timeout);
                                break;
                            }
                        case MPosInterfaceType.MPOS_IF_BLUETOOTH:
                            {
                                count = await refreshBluetoothDevicesList(timeout);
                                break;
                            }
                    }
                }
                catch (Exception ex)
                {
                    MPosDebug.WriteLine("MposLookupImplementation refreshDeivcesList : ex = " + ex.ToString());
                }
                MPosDebug.WriteLine("MposLookupImplementation refreshDeivcesList : count = " + count.ToString());
                MPosDebug.WriteLine("MposLookupImplementation refreshDeivcesList : END");

                // Success means at least one device was found. Zero devices and failures both end
                // as MPOS_FAIL_NOT_FOUND.
                if (count > 0)
                {
                    return MPosResultCodes.MPOS_OK;
                }

            } while (false);

            return MPosResultCodes.MPOS_FAIL_NOT_FOUND;
        }


        /// <summary>
        /// getBluetoothDevicesList
        /// </summary>
        public ObservableCollection<MposConnectionInformation> getBluetoothDevicesList()
		{
            MPosDebug.WriteLine("MposLookupImplementation getBluetoothDevicesList : START");
			// Returns the live collection, so a later refresh changes what the caller already
			// holds. An empty list is returned as null, not as an empty collection.
			if (_pairedDeviceCollection.Count > 0)
			{
                MPosDebug.WriteLine("MposLookupImplementation getBluetoothDevicesList : Count = " + _pairedDeviceCollection.Count.ToString());
                MPosDebug.WriteLine("MposLookupImplementation getBluetoothDevicesList : END");
                return _pairedDeviceCollection;
			}
            MPosDebug.WriteLine("MposLookupImplementation getBluetoothDevicesList : END");
            return null;
        }

        /// <summary>
        /// getEthernetDeviceList
        /// </summary>
        public ObservableCollection<MposConnectionInformation> getEthernetDeviceList()
        {
            MPosDebug.WriteLine("MposLookupImplementation getEthernetDeviceList : START");
            MPosDebug.WriteLine("MposLookupImplementation getEthernetDeviceList : Count = " + _networkDeviceCollection.Count.ToString());
            // The Ethernet and Wi-Fi getters return the same shared collection, so each one shows
            // whatever the last network refresh of either kind found.
            if (_networkDeviceCollection.Count > 0)
            {
                MPosDebug.WriteLine("MposLookupImplementation getEthernetDeviceList : END");
                return _networkDeviceCollection;
            }
            MPosDebug.WriteLine("MposLookupImplementation getEthernetDeviceList : END");
            return null;
        }

        /// <summary>
        /// getWifiDevicesList
        /// </summary>
        public ObservableCollection<MposConnectionInformation> getWifiDevicesList()
        {
            MPosDebug.WriteLine("MposLookupImplementation getWifiDevicesList : START");
            MPosDebug.WriteLine("MposLookupImplementation getWifiDevicesList : Count = " + _networkDeviceCollection.Count.ToString());
            if (_networkDeviceCollection.Count > 0)
            {
                MPosDebug.WriteLine("MposLookupImplementation getWifiDevicesList : END");
                return _networkDeviceCollection;
            }
            MPosDebug.WriteLine("MposLookupImplementation getWifiDevicesList : END");
            return null;
        }

        /// <summary>
        /// getDeviceList
        /// </summary>
        public ObservableCollection<MposConnectionInformation> getDeviceList(int interfaceType)
        {
            ObservableCollection<MposConnectionInformation> resultCollection = null;
            MPosDebug.WriteLine("MposLookupImplementation getDeviceList : START");

            // An unknown type gives null, the same result as an empty list, so a null here does
            // not tell the two cases apart.
            bool isExist = Enum.GetValues(typeof(MPosInterfaceType)).Cast<int>().Any(x => x == interfaceType);
            if (false == isExist)
            {
                MPosDebug.WriteLine("MposLookupImplementation getDeviceList : END");
                return null;
            }

            switch ((MPosInterfaceType)interfaceType)
            {
                case MPosInterfaceType.MPOS_IF_WIFI:
                    {
                        resultCollection = getWifiDevicesList();
                        break;
                    }
                case MPosInterfaceType.MPOS_IF_ETHERNET:
                    {
                        resultCollection = getEthernetDeviceList();
                        break;
                    }
                case MPosInterfaceType.MPOS_IF_BLUETOOTH:
                    {
                        resultCollection = getBluetoothDevicesList();
                        break;
                    }
            }
            MPosDebug.WriteLine("MposLookupImplementation getDeviceList : END");
            return resultCollection;
        }
    }
}
