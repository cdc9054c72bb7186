/*
 * Decides whether the app may use a Bluetooth RFCOMM device whose Id contains a given host name.
 * It takes the device collection from MposRfcommDeviceWatcher and logs details of each matching
 * device. It then reads that device's access status through DeviceAccessInformation. The method
 * returns false only when a matching device reports DeniedByUser. It returns true when no
 * collection is available, when nothing matches, or when every match has another status.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Plugin.BravoRia.Abstractions;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;

namespace Plugin.BravoRia
{
    class MPosPermissionChecker
    {
        public async Task<bool> checkBluetoothPermission(string hostName)
        {
            MPosDebug.WriteLine("checkBluetoothPermission : START");

            ObservableCollection<MPosRfcommDevice> resultCollection = null;

            resultCollection = await MposRfcommDeviceWatcher.getRfcommDeviceCollection();
            // A missing collection counts as permitted rather than denied, so callers get true
            // here.
            if (resultCollection is null)
            {
                MPosDebug.WriteLine("checkBluetoothPermission : resultCollection is null");
                MPosDebug.WriteLine("checkBluetoothPermission : END");
                return true;
            }
            foreach (MPosRfcommDevice rfcommDevice in resultCollection)
            {
                // hostName must not be null. A match needs the Id to contain the name fully
                // lower-cased or fully upper-cased; a mixed-case host name still matches an Id
                // holding it in either single case.
                if (rfcommDevice.Id.Contains(hostName.ToLower())
                    || rfcommDevice.Id.Contains(hostName.ToUpper()))
                {
                    // FromIdAsync can yield null for an Id, so the logging below is guarded while
                    // the access check still runs.
                    BluetoothDevice bluetoothDevice = await BluetoothDevice.FromIdAsync(rfcommDevice.Id);
                    if (bluetoothDevice is object)
                    {
                        MPosDebug.WriteLine("checkBluetoothPermission : BluetoothAddress = " + bluetoothDevice.BluetoothAddress.ToString());
                        MPosDebug.WriteLine("checkBluetoothPermission : ClassOfDevice = " + bluetoothDevice.ClassOfDevice.ToString());
                        MPosDebug.WriteLine("checkBluetoothPermission : ConnectionStatus = " + bluetoothDevice.ConnectionStatus.ToString());
                        MPosDebug.WriteLine("checkBluetoothPermission : DeviceId = " + bluetoothDevice.DeviceId.ToString());
                        MPosDebug.WriteLine("checkBluetoothPermission : HostName = " + bluetoothDevice.HostName.ToString());
                        MPosDebug.WriteLine("checkBluetoothPermission : Name = " + bluetoothDevice.Name.ToString());
                        MPosDebug.WriteLine("checkBluetoothPermission : SdpRecords = " + bluetoothDevice.SdpRecords.ToString());
                        var rfcommServices = bluetoothDevice.RfcommServices;
                        MPosDebug.WriteLine("checkBluetoothPermission: rfcommServices.Count = " + rfcommServices.Count.ToString());
                        bluetoothDevice = null;
                    }

                    var accessStatus = DeviceAccessInformation.CreateFromId(rfcommDevice.Id).CurrentStatus;
                    MPosDebug.WriteLine("checkBluetoothPermission: accessStatus = " + accessStatus.ToString());
                    switch (accessStatus)
                    {
                        // The first matching device denied by the user ends the whole search with
                        // false, and later devices are not checked.
                        case DeviceAccessStatus.DeniedByUser:
                            // 権限無しの場合
                            MPosDebug.WriteLine("checkBluetoothPermission: DeviceAccessStatus.DeniedByUser");
                            MPosDebug.WriteLine("checkBluetoothPermission: END");
                            return false;

                        case DeviceAccessStatus.Allowed:
                            // 正常に使用可能
                            MPosDebug.WriteLine("checkBluetoothPermission: DeviceAccessStatus.Allowed");
                            break;

                        // Unspecified and DeniedBySystem only log and let the loop go on, so they
                        // do not make the method return false.
                        case DeviceAccessStatus.Unspecified:
                            // まだ未確認でシステムから許可も拒否もされてない場合
                            MPosDebug.WriteLine("checkBluetoothPermission: DeviceAccessStatus.Unspecified");
                            break;

                        case DeviceAccessStatus.DeniedBySystem:
                            // 他の原因で拒否されている場合
                            MPosDebug.WriteLine("checkBluetoothPermission: DeviceAccessStatus.DeniedBySystem");
                            break;
                    }
                }
            }

            // Reached when no matching device was denied by the user, including when the host name
            // matched nothing.
            MPosDebug.WriteLine("checkBluetoothPermission : END");
            return true;
        }
    }
}
