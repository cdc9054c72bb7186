/*
 * Declares Xamarin.iOS binding definitions that expose a native Objective-C printer library to C#.
 * Interfaces marked with BaseType and Export map each Objective-C selector to a C# member, and the
 * enums and struct mirror the native integer constants and font layout. BGATELookup finds devices:
 * each refresh call returns a result code, and the matching get call returns an NSArray.
 * MPOSControllerDevices offers static calls that open or close the service, pick an interface type
 * with an address, and set a command mode. MPOSControllerPrinter derives from it and adds static
 * calls for text, bitmaps, barcodes, page mode and transactions, most of which return a
 * __MPOS_RESULTS_ code.
 */
using System;

using ObjCRuntime;
using Foundation;
using UIKit;

namespace Plugin.BravoRia.iOS
{
	// @interface BGATELookup : NSObject
	[BaseType (typeof(NSObject))]
	interface BGATELookup
	{
		// -(id)initWithTimeout:(float)timeout withRetryCount:(float)retry;
		[Export ("initWithTimeout:withRetryCount:")]
		IntPtr Constructor (float timeout, float retry);

		// -(NSArray *)getBluetoothDevicesList;
		[Export ("getBluetoothDevicesList")]
		NSArray GetBluetoothDevicesList ();

		// -(int)refreshBluetoothDevicesList;
		[Export ("refreshBluetoothDevicesList")]
		__MPOS_RESULTS_ RefreshBluetoothDevicesList ();

		// -(NSArray *)getEthernetDevicesList;
		[Export ("getEthernetDevicesList")]
		NSArray GetEthernetDevicesList ();

		// -(int)refreshEthernetDevicesList;
		[Export ("refreshEthernetDevicesList")]
		__MPOS_RESULTS_ RefreshEthernetDevicesList ();

		// -(NSArray *)getWifiDevicesList;
		[Export ("getWifiDevicesList")]
		NSArray GetWifiDevicesList ();

		// -(int)refreshWifiDevicesList;
		[Export ("refreshWifiDevicesList")]
		__MPOS_RESULTS_ RefreshWifiDevicesList ();

		// -(NSInteger)testInteger;
		[Export ("testInteger")]
		nint TestInteger ();
	}

	// @interface MPOSControllerDevices : NSObject
	[BaseType (typeof(NSObject))]
	interface MPOSControllerDevices
	{
		// +(int)openService;
		[Static]
		[Export ("openService", ArgumentSemantic.Strong)]
		__MPOS_RESULTS_ OpenService ();

		// +(int)closeService;
		[Static]
		[Export ("closeService", ArgumentSemantic.Strong)]
		__MPOS_RESULTS_ CloseService ();

		// +(int)selectInterface:(NSInteger)interfaceType address:(NSString *)address;
		[Static]
		[Export ("selectInterface:address:", ArgumentSemantic.Strong)]
		__MPOS_RESULTS_ SelectInterface (__MPOS_INTERACE_TYPE_ interfaceType, string address);

		// +(int)selectCommandMode:(int)commandMode;
		[Static]
		[Export ("selectCommandMode:", ArgumentSemantic.Strong)]
		__MPOS_RESULTS_ SelectCommandMode (__MPOS_COMMAND_MODE commandMode);
	}

	/// <summary>
	/// Status returned by checkPrinterStatus. Zero means normal, and the nonzero values are
	/// distinct bits, so a combined value such as 6 splits by bitwise AND into paper empty (2) and
	/// paper near end (4).
	/// </summary>
	public enum MPOS_PRINTER_STATUS : int
	{
		MPOS_STATUS_NORMAL = 0,
		MPOS_STATUS_PRINTER_COVEROPEN = 1,
		MPOS_STATUS_PRINTER_PAPEREMPTY = 2,
		MPOS_STATUS_PRINTER_PAPER_NEAREND = 4,
		MPOS_STATUS_PRINTER_ERROR = 8,
	}

	public enum __MPOS_ALIGNMENT : int
	{
		/// <summary>
		/// The default of -1 lies outside the explicit range 0 to 2, so it can never be confused
		/// with left, center or right.
		/// </summary>
		MPOS_ALIGNMENT_DEFAULT = -1,
		MPOS_ALIGNMENT_LEFT = 0,
		MPOS_ALIGNMENT_CENTER = 1,
		MPOS_ALIGNMENT_RIGHT = 2,
	}

	/// <summary>
	/// Value passed to MPOSControllerDevices.SelectCommandMode.
	/// </summary>
	public enum __MPOS_COMMAND_MODE : int
	{
		MPOS_COMMAND_MODE_DEFAULT = 0,
		MPOS_COMMAND_MODE_BYPASS = 1,
	}

	/// <summary>
	/// Every member here is static, so callers invoke them on the type rather than on an instance.
	/// PrinterModelName is a read-only static property, while the rest return a result code or, for
	/// checkPrinterStatus, a status value.
	/// </summary>
	[BaseType (typeof (MPOSControllerDevices))]
	interface MPOSControllerPrinter
	{
		// +(int)printText:(NSString *)strText;
		[Static]
		[Export ("printText:", ArgumentSemantic.Strong)]
		__MPOS_RESULTS_ PrintText (string strText);

		// +(int)printText:(NSString *)strText fontAttributes:(struct __MPOS_FONT_ATTRIBUTES)fontAttributes;
		[Static]
		[Export ("printText:fontAttributes:", ArgumentSemantic.Strong)]
		__MPOS_RESULTS_ PrintText (string strText, __MPOS_FONT_ATTRIBUTES fontAttributes);

		// +(int)printBitmapWithPath:(NSString *)path width:(NSInteger)width level:(NSInteger)level;
		[Static]
		[Export ("printBitmapWithPath:width:level:", ArgumentSemantic.Strong)]
		__MPOS_RESULTS_ PrintBitmapWithPath (string path, nint width, nint level);

		// +(int)printBitmapWithUIImage:(UIImage *)uiImage width:(NSInteger)width level:(NSInteger)level;
		[Static]
		[Export ("printBitmapWithUIImage:width:level:", ArgumentSemantic.Strong)]
		__MPOS_RESULTS_ PrintBitmapWithUIImage (UIImage uiImage, nint width, nint level);

		// +(int)directIO:(NSData *)data;
		[Static]
		[Export ("directIO:", ArgumentSemantic.Strong)]
		__MPOS_RESULTS_ DirectIO (NSData data);

		// +(int)print1DBarcode:(NSString *)data symbology:(NSInteger)symbology height:(NSInteger)height barWidth:(NSInteger)barWidth alignment:(NSInteger)alignment textPosition:(NSInteger)textPosition;
		[Static]
		[Export ("print1DBarcode:symbology:height:barWidth:alignment:textPosition:", ArgumentSemantic.Strong)]
		__MPOS_RESULTS_ Print1DBarcode (string data, nint symbology, nint height, nint barWidth, nint alignment, nint textPosition);

		// +(int)printPDF417:(NSString *)data symbol:(NSInteger)symbol alignment:(NSInteger)alignment columnNumber:(NSInteger)columnNumber rowNumber:(NSInteger)rowNumber moduleWidth:(NSInteger)moduleWidth moduleHeight:(NSInteger)moduleHeight eccLevel:(NSInteger)eccLevel;
		[Static]
		[Export ("printPDF417:symbol:alignment:columnNumber:rowNumber:moduleWidth:moduleHeight:eccLevel:", ArgumentSemantic.Strong)]
		__MPOS_RESULTS_ PrintPDF417 (string data, nint symbol, nint alignment, nint columnNumber, nint rowNumber, nint moduleWidth, nint moduleHeight, nint eccLevel);

		// +(int)printQRCode:(NSString *)data model:(NSInteger)model alignment:(NSInteger)alignment moduleSize:(NSInteger)moduleSize eccLevel:(NSInteger)eccLevel;
		[Static]
		[Export ("printQRCode:model:alignment:moduleSize:eccLevel:", ArgumentSemantic.Strong)]
		__MPOS_RESULTS_ PrintQRCode (string data, nint model, nint alignment, nint moduleSize, nint eccLevel);

		// +(int)setPagemode:(NSInteger)mode;
		[Static]
		[Export ("setPagemode:", ArgumentSemantic.Strong)]
		__MPOS_RESULTS_ SetPagemode (nint mode);

		// +(int)setPagemodeDirection:(NSInteger)direction;
		[Static]
		[Export ("setPagemodeDirection:", ArgumentSemantic.Strong)]
		__MPOS_RESULTS_ SetPagemodeDirection (nint direction);

		// +(int)setPagemodePosition:(NSInteger)x y:(NSInteger)y;
		[Static]
		[Export ("setPagemodePosition:y:", ArgumentSemantic.Strong)]
		__MPOS_RESULTS_ SetPagemodePosition (nint x, nint y);

		// +(int)setPagemodePrintArea:(NSInteger)x y:(NSInteger)y width:(NSInteger)width height:(NSInteger)height;
		[Static]
		[Export ("setPagemodePrintArea:y:width:height:", ArgumentSemantic.Strong)]
		__MPOS_RESULTS_ SetPagemodePrintArea (nint x, nint y, nint width, nint height);

		// +(int)setTransaction:(int)mode;
		[Static]
		[Export ("setTransaction:", ArgumentSemantic.Strong)]
		__MPOS_RESULTS_ SetTransaction (__MPOS_TRANSACTION mode);

		// +(enum MPOS_PRINTER_STATUS)checkPrinterStatus;
		[Static]
		[Export ("checkPrinterStatus", ArgumentSemantic.Strong)]
		MPOS_PRINTER_STATUS checkPrinterStatus ();

		// +(NSString *)PrinterModelName;
		[Static]
		[Export ("PrinterModelName", ArgumentSemantic.Strong)]
		string PrinterModelName { get; }
	}

	/// <summary>
	/// Both 0 and 1 mean success, so a success check should accept either one. Failures run from
	/// 1000 to 1007, plus the generic 61440. Among them is a not-open failure that calls can report
	/// before the service is opened.
	/// </summary>
	public enum __MPOS_RESULTS_ : int
	{
		MPOS_SUCCESS = 0,
		MPOS_SUCCESS_ALREADY_OPEN = 1,
		MPOS_FAIL_INVALID_INTERFACE = 1000,
		MPOS_FAIL_NO_OPEN = 1001,
		MPOS_FAIL_NOT_SUPPORT = 1002,
		MPOS_FAIL_INVALID_PARAMETER = 1003,
		MPOS_FAIL_NO_RESPONSE = 1004,
		MPOS_FAIL_NO_DEVICE = 1005,
		MPOS_FAIL_NO_FILE = 1006,
		MPOS_FAIL_BUSY = 1007,
		MPOS_FAIL = 61440,
	}

	/// <summary>
	/// Interface types are distinct bits, 1, 2 and 4. Each is passed to SelectInterface together
	/// with an address string.
	/// </summary>
	public enum __MPOS_INTERACE_TYPE_ : int
	{
		MPOS_INTERFACE_WIFI = 1,
		MPOS_INTERFACE_ETHERNET = 2,
		MPOS_INTERFACE_BLUETOOTH = 4,
	}

	public enum __MPOS_FONT_TYPE : int
	{
		MPOS_FONT_TYPE_A = 0,
		MPOS_FONT_TYPE_B = 1,
		MPOS_FONT_TYPE_C = 2,
	}

	public enum __MPOS_FONT_UNDERLINE : int
	{
		MPOS_FONT_UNDERLINE_NONE = 0,
		MPOS_FONT_UNDERLINE_1 = 1,
		MPOS_FONT_UNDERLINE_2 = 2,
	}

	/// <summary>
	/// Mirrors the native struct that is passed by value to PrintText(string,
	/// __MPOS_FONT_ATTRIBUTES). Fields are laid out in declaration order, so reordering them or
	/// changing a type shifts the layout the native side reads.
	/// </summary>
	public struct __MPOS_FONT_ATTRIBUTES
	{
		public __MPOS_FONT_TYPE _fontType;

		/// <summary>
		/// nint takes the device's pointer size, which is 64 bits on 64-bit devices.
		/// </summary>
		public nint _fontSize;

		public bool _bold;

		public bool _reverse;

		public __MPOS_FONT_UNDERLINE _underLine;

		/// <summary>
		/// May hold MPOS_ALIGNMENT_DEFAULT (-1) as well as the explicit left, center or right
		/// values.
		/// </summary>
		public __MPOS_ALIGNMENT _alignment;

		public nint _textEncoding;

		public nint _printerCodePage;
	}

	/// <summary>
	/// Value passed to MPOSControllerPrinter.SetTransaction, where 1 is in and 0 is out.
	/// </summary>
	public enum __MPOS_TRANSACTION : int
	{
		MPOS_TRANSACTION_OUT = 0,
		MPOS_TRANSACTION_IN = 1,
	}
}
