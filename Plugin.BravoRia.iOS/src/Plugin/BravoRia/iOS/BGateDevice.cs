/*
 * Binding definition for an NSObject-derived Objective-C class whose members are string
 * properties, each mapped by Export to the selector of the same name. No argument semantic is
 * named, so setters get the generator's default.
 */
using Foundation;
using ObjCRuntime;
using UIKit;

using ApiDefinition;
namespace Plugin.BravoRia.iOS{
	[BaseType(typeof(NSObject))]
	interface BGateDevice {
		[Export("address")]
		string address { get; set; }

		[Export("bt_deviceName")]
		string bt_deviceName { get; set; }

		[Export("bt_serialNumber")]
		string bt_serialNumber { get; set; }

		/// <summary>
		/// This property is read-only, so the generated class exposes a getter only and binds no
		/// set selector.
		/// </summary>
		[Export("mac")]
		string mac { get; }

		[Export("macAddress")]
		string macAddress { get; set; }

		[Export("wifi_baudrate")]
		string wifi_baudrate { get; set; }

		[Export("wifi_dhcp")]
		string wifi_dhcp { get; set; }

		[Export("wifi_gateway")]
		string wifi_gateway { get; set; }

		[Export("wifi_inactivityTime")]
		string wifi_inactivityTime { get; set; }

		[Export("wifi_port")]
		string wifi_port { get; set; }

		[Export("wifi_subnetMask")]
		string wifi_subnetMask { get; set; }

		[Export("wifi_version")]
		string wifi_version { get; set; }
	}
}
