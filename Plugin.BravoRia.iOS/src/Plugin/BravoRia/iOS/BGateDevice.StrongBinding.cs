/*
 * Describes for the Xamarin.iOS binding generator an Objective-C class derived from NSObject whose
 * members are all string properties. Export maps each property to the selector of the same name.
 * The Strong semantic makes each setter keep a strong reference to the assigned value.
 */
using Foundation;
using ObjCRuntime;
using UIKit;
using ApiDefinition;
namespace Plugin.BravoRia.iOS {
	[BaseType (typeof(NSObject))]
	interface BGateDevice {

		[Export ("address", ArgumentSemantic.Strong)]
		string address { get; set; }

		[Export ("bt_deviceName", ArgumentSemantic.Strong)]
		string bt_deviceName { get; set; }

		[Export ("bt_serialNumber", ArgumentSemantic.Strong)]
		string bt_serialNumber { get; set; }

		/// <summary>
		/// mac declares only a getter, so no setter is bound and C# code cannot assign it.
		/// </summary>
		[Export ("mac", ArgumentSemantic.Strong)]
		string mac { get; }

		[Export ("macAddress", ArgumentSemantic.Strong)]
		string macAddress { get; set; }

		[Export ("wifi_baudrate", ArgumentSemantic.Strong)]
		string wifi_baudrate { get; set; }

		[Export ("wifi_dhcp", ArgumentSemantic.Strong)]
		string wifi_dhcp { get; set; }

		[Export ("wifi_gateway", ArgumentSemantic.Strong)]
		string wifi_gateway { get; set; }

		[Export ("wifi_inactivityTime", ArgumentSemantic.Strong)]
		string wifi_inactivityTime { get; set; }

		[Export ("wifi_port", ArgumentSemantic.Strong)]
		string wifi_port { get; set; }

		[Export ("wifi_subnetMask", ArgumentSemantic.Strong)]
		string wifi_subnetMask { get; set; }

		[Export ("wifi_version", ArgumentSemantic.Strong)]
		string wifi_version { get; set; }
	}

}
