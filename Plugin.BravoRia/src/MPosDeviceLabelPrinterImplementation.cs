/*
 * Builds text command lines for a label printer and sends them over a shared connection. Each draw
 * method logs its inputs and checks them through checkDrawParameters. It then clamps the numeric
 * fields, joins the fields with commas, and hands the line to sendDrawCommand, which frames the
 * data and writes it. Several public overloads only forward to overloads that take the same
 * arguments in another order. openService must succeed before drawing or printing, because it sets
 * MPosConnection and IsOpen, and closeService clears both. print sends its copy-count command
 * through directIO.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
	internal partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
	{
		/// <summary>
		/// Validation runs before clamping, so an hri or rotation outside its enum is rejected
		/// while out-of-range sizes are silently corrected. Example: xPos -5 is sent as 0.
		/// </summary>
		public async Task<int> drawBarcodeCode49(string data, int xPos, int yPos, int widthNarrow, int widthWide, int height, int hri, int startingMode, int rotation)
		{
			MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCode49 : START", debugId);
			MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCode49 : data = " + data + ", xPos = " + xPos.ToString() + ", yPos = " + yPos.ToString(), debugId);
			MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCode49 : widthNarrow = " + widthNarrow.ToString() + ", widthWide = " + widthWide.ToString() + ", height = " + height.ToString(), debugId);
			MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCode49 : hri = " + hri.ToString() + ", startingMode = " + startingMode.ToString() + ", rotation = " + rotation.ToString(), debugId);

			// Only hri and rotation are checked against enums; every other numeric field is
			// clamped below instead of rejected.
			int checkResult = checkDrawParameters("drawBarcodeCode49", isMember(typeof(MPosLabelHRI), hri) && isMember(typeof(MPosLabelRotation), rotation));
			if (checkResult != MPosResult.MPOS_SUCCESS)
			{
				return checkResult;
			}

			// Positions are raised to 0, the sizes to 1, and the starting mode is kept within 0..7.
			xPos = Math.Max(xPos, 0);
			yPos = Math.Max(yPos, 0);
			widthNarrow = Math.Max(widthNarrow, 1);
			widthWide = Math.Max(widthWide, 1);
			height = Math.Max(height, 1);
			// Example: startingMode 9 becomes 7 and -2 becomes 0.
			startingMode = Math.Min(Math.Max(startingMode, 0), 7);

			// Example: B310,20,C,2,5,50,1,0,0,'data' followed by CRLF; "C" selects Code 49.
			string printCommand = "B3" + xPos.ToString() + "," + yPos.ToString() + ",C,";
			printCommand += widthNarrow.ToString() + "," + widthWide.ToString() + "," + height.ToString() + ",";
			printCommand += hri.ToString() + "," + startingMode.ToString() + "," + rotation.ToString() + ",";

			// The barcode data goes out as UTF-8 bytes, unlike drawText, which uses the code page
			// from getEncodedTextData.
			return await sendDrawCommand("drawBarcodeCode49", printCommand, Encoding.UTF8.GetBytes(data));
		}


		/// <summary>
		/// Forwards to an overload that takes mode first; the arguments keep their values and only
		/// their order changes.
		/// </summary>
		public async Task<int> drawBarcodeCodaBlock(string data, int xPos, int yPos, int widthNarrow, int widthWide, int height, bool securityLevel, int numberOfCharactersPerRow, char mode, int numberOfRowToEncode)
		{
			return await drawBarcodeCodaBlock(mode, data, xPos, yPos, widthNarrow, widthWide, height, securityLevel, numberOfCharactersPerRow, numberOfRowToEncode);
		}


		public async Task<int> drawBarcodeMSI(string data, int xPos, int yPos, int narrowWidth, int wideWidth, int height, int checkDigitSelection, bool printCheckDigit, int hri, int rotation)
		{
			MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMSI : START", debugId);
			MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMSI : data = " + data + ", xPos = " + xPos.ToString() + ", yPos = " + yPos.ToString(), debugId);
			MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMSI : narrowWidth = " + narrowWidth.ToString() + ", wideWidth = " + wideWidth.ToString() + ", height = " + height.ToString(), debugId);
			MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMSI : checkDigitSelection = " + checkDigitSelection.ToString() + ", printCheckDigit = " + printCheckDigit.ToString(), debugId);
			MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMSI : hri = " + hri.ToString() + ", rotation = " + rotation.ToString(), debugId);

			// The && chain stops at the first value that is not an enum member, and the result is
			// MPOS_FAIL_INVALID_PARAMETER whichever of the three failed.
			int checkResult = checkDrawParameters("drawBarcodeMSI", isMember(typeof(MPosLabelCheckDigitSelection), checkDigitSelection)
				&& isMember(typeof(MPosLabelHRI), hri) && isMember(typeof(MPosLabelRotation), rotation));
			if (checkResult != MPosResult.MPOS_SUCCESS)
			{
				return checkResult;
			}

			xPos = Math.Max(xPos, 0);
			yPos = Math.Max(yPos, 0);
			narrowWidth = Math.Max(narrowWidth, 1);
			wideWidth = Math.Max(wideWidth, 1);
			height = Math.Max(height, 1);

			// Example: B310,20,M,2,5,50,1,1,2,0,'data' followed by CRLF; "M" selects MSI.
			string printCommand = "B3" + xPos.ToString() + "," + yPos.ToString() + ",M,";
			printCommand += narrowWidth.ToString() + "," + wideWidth.ToString() + "," + height.ToString() + ",";
			// The bool becomes the digit 1 or 0, each followed by the comma that separates it from
			// hri.
			printCommand += checkDigitSelection.ToString() + "," + (printCheckDigit == true ? "1," : "0,");
			printCommand += hri.ToString() + "," + rotation.ToString() + ",";

			return await sendDrawCommand("drawBarcodeMSI", printCommand, Encoding.UTF8.GetBytes(data));
		}


		public async Task<int> drawBarcodePlessey(string data, int xPos, int yPos, int narrowWidth, int wideWidth, int height, bool printCheckDigit, int hri, int rotation)
		{
			return await drawBarcodePlessey(rotation, hri, data, xPos, yPos, narrowWidth, wideWidth, height, printCheckDigit);
		}


		public async Task<int> drawBarcodeTLC39(string data, int xPos, int yPos, int narrowWidth, int wideWidth, int height, int rowHeightOfMicroPDF417, int narrowWidthOfMicroPDF417, int rotation)
		{
			return await drawBarcodeTLC39(rotation, data, xPos, yPos, narrowWidth, wideWidth, height, rowHeightOfMicroPDF417, narrowWidthOfMicroPDF417);
		}


		public async Task<int> drawBarcodeRSS(string data, int xPos, int yPos, int barcodeType, int magnification, int separatorHeight, int barcodeHeight, int segmentWidth, int rotation)
		{
			return await drawBarcodeRSS(barcodeType, rotation, data, xPos, yPos, magnification, separatorHeight, barcodeHeight, segmentWidth);
		}


		/// <summary>
		/// Maps the flags to drawText's codes: fontType -1 selects the V command, reverse becomes 1
		/// or 0, bold becomes 'E' and italic 'I', with '\0' meaning off.
		/// </summary>
		public async Task<int> drawTextVectorFont(string data, int xPos, int yPos, char fontSelection, int fontWidth, int fontHeight, int rightSpace, int rotation, bool reverse, bool bold, bool italic, bool rightToLeft, int alignment)
		{
			return await drawText(-1, data, xPos, yPos, fontSelection, fontWidth, fontHeight, rightSpace, rotation, (reverse == true ? 1 : 0), (bold == true ? 'E' : '\0' ), (italic == true ? 'I' : '\0' ), (rightToLeft == true ? 1 : 0), alignment);
		}


		/// <summary>
		/// Same mapping as the vector-font method but with fontType -2, so the line starts with T;
		/// there is no italic parameter.
		/// </summary>
		public async Task<int> drawTextDeviceFont(string data, int xPos, int yPos, char fontSelection, int fontWidth, int fontHeight, int rightSpace, int rotation, bool reverse, bool bold, bool rightToLeft, int alignment)
		{
			return await drawText(-2, data, xPos, yPos, fontSelection, fontWidth, fontHeight, rightSpace, rotation, (reverse == true ? 1 : 0), (bold == true ? 'E' : '\0'), (rightToLeft == true ? 1 : 0), alignment);
		}


		/// <summary>
		/// Supplies '\0' for italic, so a device-font style field can hold only E or N.
		/// </summary>
		private async Task<int> drawText(int fontType, string data, int xPos, int yPos, char fontSelection, int fontWidth, int fontHeight, int rightSpace, int rotation, int reverse, char bold, int rightToLeft, int alignment)
		{
			return await drawText(fontType, data, xPos, yPos, fontSelection, fontWidth, fontHeight, rightSpace, rotation, reverse, bold, '\0', rightToLeft, alignment);
		}


		/// <summary>
		/// Draws a text line: "V" for the vector font (fontType -1), "T" for the device font (-2).
		/// The text is encoded in the code page chosen with setTextEncoding.
		/// </summary>
		private async Task<int> drawText(int fontType, string data, int xPos, int yPos, char fontSelection, int fontWidth, int fontHeight, int rightSpace, int rotation, int reverse, char bold, char italic, int rightToLeft, int alignment)
		{
			MPosDebug.WriteLine("LabelPrinterImplementation drawText : START", debugId);
			MPosDebug.WriteLine("LabelPrinterImplementation drawText : fontType = " + fontType.ToString() + ", data = " + data + ", xPos = " + xPos.ToString() + ", yPos = " + yPos.ToString(), debugId);
			MPosDebug.WriteLine("LabelPrinterImplementation drawText : fontSelection = " + fontSelection.ToString() + ", fontWidth = " + fontWidth.ToString() + ", fontHeight = " + fontHeight.ToString() + ", rightSpace = " + rightSpace.ToString(), debugId);
			MPosDebug.WriteLine("LabelPrinterImplementation drawText : rotation = " + rotation.ToString() + ", reverse = " + reverse.ToString() + ", rightToLeft = " + rightToLeft.ToString() + ", alignment = " + alignment.ToString(), debugId);

			int checkResult = checkDrawParameters("drawText", isMember(typeof(MPosLabelRotation), rotation) && isMember(typeof(MPosAlignment), alignment));
			if (checkResult != MPosResult.MPOS_SUCCESS)
			{
				return checkResult;
			}

			xPos = Math.Max(xPos, 0);
			yPos = Math.Max(yPos, 0);
			fontWidth = Math.Max(fontWidth, 1);
			fontHeight = Math.Max(fontHeight, 1);

			// Example: V10,20,U,25,25,0,0,N,EI,0,1,'text' followed by CRLF. The style field holds the
			// bold and italic letters that are on, or N when neither is.
			string style = (bold == '\0' ? "" : bold.ToString()) + (italic == '\0' ? "" : italic.ToString());
			// Any fontType other than -1 produces T, not only -2.
			string printCommand = (fontType == -1 ? "V" : "T") + xPos.ToString() + "," + yPos.ToString() + ",";
			printCommand += fontSelection.ToString() + "," + fontWidth.ToString() + "," + fontHeight.ToString() + "," + rightSpace.ToString() + ",";
			printCommand += rotation.ToString() + "," + (reverse == 1 ? "R," : "N,") + (style == "" ? "N" : style) + ",";
			printCommand += rightToLeft.ToString() + "," + alignment.ToString() + ",";

			// The text bytes come from getEncodedTextData rather than a fixed encoding, so the
			// code page set earlier decides what is sent.
			return await sendDrawCommand("drawText", printCommand, getEncodedTextData(data));
		}


		/// <summary>
		/// The checks the draw commands share: MPOS_FAIL_OPENED when the printer is not open,
		/// MPOS_FAIL_INVALID_PARAMETER when a value is no member of its enum, else MPOS_SUCCESS.
		/// </summary>
		private int checkDrawParameters(string name, bool parametersValid)
		{
			// The open check comes first, so a closed printer reports MPOS_FAIL_OPENED even when
			// the parameters are also invalid.
			if (IsOpen == false)
			{
				MPosDebug.WriteLine("LabelPrinterImplementation " + name + " : MPOS_FAIL_OPENED", debugId);
				MPosDebug.WriteLine("LabelPrinterImplementation " + name + " : END", debugId);
				return MPosResult.MPOS_FAIL_OPENED;
			}
			if (parametersValid == false)
			{
				MPosDebug.WriteLine("LabelPrinterImplementation " + name + " : MPOS_FAIL_INVALID_PARAMETER", debugId);
				MPosDebug.WriteLine("LabelPrinterImplementation " + name + " : END", debugId);
				return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
			}
			return MPosResult.MPOS_SUCCESS;
		}


		private static bool isMember(Type enumType, int value)
		{
			// Compares against the enum's defined values only; a number that is not one of them,
			// such as a combination of two members, returns false.
			return Enum.GetValues(enumType).Cast<int>().Any(x => x == value);
		}


		/// <summary>
		/// Sends a draw command line: its fields, then the data between single quotes, then CRLF.
		/// </summary>
		private async Task<int> sendDrawCommand(string name, string printCommand, byte[] data)
		{
			MPosDebug.WriteLine("LabelPrinterImplementation " + name + " : printCommand = " + printCommand, debugId);

			// Example framing: "B310,20,M,..." plus "'" in ASCII, then the data bytes, then "'"
			// and CR LF. The data bytes are inserted as given, with no escaping.
			byte[] printData = MPosConnection.dataCombine(Encoding.ASCII.GetBytes(printCommand + "'"), data, Encoding.ASCII.GetBytes("'\r\n"));
			// Any count of zero or less maps to MPOS_FAIL_WRITE; the count is logged but not
			// compared to printData.Length.
			int writtenBytes = await MPosConnection.writeAsync(printData, 3, false);
			MPosDebug.WriteLine("PrinterImplementation " + name + " : written bytes = " + writtenBytes.ToString(), debugId);
			MPosDebug.WriteLine("PrinterImplementation " + name + " : END", debugId);

			if (writtenBytes <= 0)
			{
				return MPosResult.MPOS_FAIL_WRITE;
			}
			return MPosResult.MPOS_SUCCESS;
		}


		public async Task<int> openService(uint timeout)
		{
			MPosDebug.WriteLine("LabelPrinterImplementation openService : START", this.debugId);
			MPosDebug.WriteLine("LabelPrinterImplementation openService : ConnectionString = " + this.ConnectionString, this.debugId);
			MPosDebug.WriteLine("LabelPrinterImplementation openService : CommandMode = " + this.CommandMode, this.debugId);

			// A second call while open returns MPOS_SUCCESS without rebuilding the connection or
			// querying the printer again.
			if (IsOpen == true)
			{
				MPosDebug.WriteLine("LabelPrinterImplementation openService : MPOS_ALREADY_OPEN", this.debugId);
				MPosDebug.WriteLine("LabelPrinterImplementation openService : END", this.debugId);
				return MPosResult.MPOS_SUCCESS;
			}

			// AUTO mode is refused with MPOS_FAIL_PARAM before any connection is built.
			if (CommandMode == MPosCommandMode.AUTO)
			{
				MPosDebug.WriteLine("MPosDeviceLabelPrinterImplementation openService : END", this.debugId);
				return MPosResult.MPOS_FAIL_PARAM;
			}

			// The built connection is kept in the shared MPosConnection that the draw commands,
			// directIO and closeService all use.
			MPosConnection = MPosConnectionBuilder.Current.Build(InterfaceType, ConnectionString, DeviceID);
			if (MPosConnection == null)
			{
				MPosDebug.WriteLine("LabelPrinterImplementation openService : MPosConnectionBuilder.Current.Build failed.", this.debugId);
				MPosDebug.WriteLine("LabelPrinterImplementation openService : END", this.debugId);
				return MPosResult.MPOS_FAIL_PARAM;
			}
			// The command mode is copied onto the connection before openAsync, so the connection
			// is opened in that mode.
			MPosConnection.CommandMode = CommandMode;

			try
			{
				if (await MPosConnection.openAsync(timeout) == true)
				{
					byte[] inputData;
					byte[] responseData;

					// ASKII code "^PI2\r\n" = Firmware Version
					await MPosConnection.writeAsync(Encoding.ASCII.GetBytes("^PI2\r\n"), 3000, false);
					// The last two bytes of the reply are dropped before decoding, so a reply
					// ending in CR LF yields the bare text. A null reply leaves FirmwareVersion
					// untouched and does not stop the open.
					inputData = await MPosConnection.readAsync(3000);
					if (inputData != null)
					{
						responseData = new byte[inputData.Length - 2];
						Buffer.BlockCopy(inputData, 0, responseData, 0, responseData.Length);
						FirmwareVersion = System.Text.Encoding.ASCII.GetString(responseData);
						MPosDebug.WriteLine("LabelPrinterImplementation openService : FirmwareVersion = " + this.FirmwareVersion, debugId);
					}

					// ASKII code "CB@^PI0\r\n" = ModelName
					await MPosConnection.writeAsync(Encoding.ASCII.GetBytes("CB@^PI0\r\n"), 3000, false);
					inputData = await MPosConnection.readAsync(3000);
					if (inputData != null)
					{
						responseData = new byte[inputData.Length - 2];
						Buffer.BlockCopy(inputData, 0, responseData, 0, responseData.Length);
						ModelName = System.Text.Encoding.ASCII.GetString(responseData);
						MPosDebug.WriteLine("LabelPrinterImplementation openService : ModelName = " + this.ModelName, debugId);

						// The model name, not the firmware reply, decides success: IsOpen becomes
						// true only when the name contains SLP-, SRP- or SPP-. Any other name
						// closes the connection and returns MPOS_FAIL_UNKNOWN.
						if ((ModelName.Contains("SLP-") == true) || (ModelName.Contains("SRP-") == true) || (ModelName.Contains("SPP-") == true))
						{
							IsOpen = true;
							MPosDebug.WriteLine("LabelPrinterImplementation openService : END", this.debugId);
							return MPosResult.MPOS_SUCCESS;
						}
					}
					// Reached when the model name is missing or does not match; the connection is
					// closed and cleared so a later openService builds a fresh one.
					await MPosConnection.closeAsync(3000);
					MPosConnection = null;
				}
			}
			catch (Exception ex)
			{
				int lineNumber = 0;
				// Extracts the number that follows the last ":line " marker in the stack trace for
				// the log; it stays 0 when the marker is absent or does not parse.
				int indexOfLineNumber = (ex.StackTrace.LastIndexOf(":line "));
				if (indexOfLineNumber != -1)
				{
					int.TryParse(ex.StackTrace.Substring(indexOfLineNumber + ":line ".Length), out lineNumber);
				}
				MPosDebug.WriteLine("LabelPrinterImplementation openService : lineNumber = " + lineNumber, this.debugId);
				if (MPosConnection != null)
				{
					await MPosConnection.closeAsync(3000);
					MPosConnection = null;
				}
			}

			MPosDebug.WriteLine("LabelPrinterImplementation openService : END", this.debugId);
			// Every failure after the connection is built ends here, whether openAsync returned
			// false, the model check failed or an exception was caught.
			return MPosResult.MPOS_FAIL_UNKNOWN;
		}


		public async Task<int> closeService(uint closeTimeout)
		{
			MPosDebug.WriteLine("LabelPrinterImplementation closeService : START", this.debugId);

			// IsOpen is cleared before the awaited close, so draw calls made meanwhile already
			// fail the open check. The method returns MPOS_SUCCESS even when nothing was open.
			IsOpen = false;

			if (MPosConnection != null)
			{
				await MPosConnection.closeAsync(closeTimeout);
				MPosConnection = null;
			}

			MPosDebug.WriteLine("LabelPrinterImplementation closeService : END", this.debugId);
			return MPosResult.MPOS_SUCCESS;
		}


		public async Task<int> directIO(byte[] data)
		{
			byte[] response;
			MPosDebug.WriteLine("LabelPrinterImplementation directIO : START", this.debugId);

			int ret;
			// Both the flag and the connection must be set; the failure code comes from
			// MPosResultCodes, not MPosResult.
			if ((IsOpen == false) || (MPosConnection == null))
			{
				MPosDebug.WriteLine("LabelPrinterImplementation directIO : MPOS_FAIL_NO_OPEN", this.debugId);
				MPosDebug.WriteLine("LabelPrinterImplementation directIO : END", this.debugId);
				return MPosResultCodes.MPOS_FAIL_NO_OPEN;
			}


			int writtenBytes = 0;
			// With null data nothing is written and writtenBytes stays 0, so the result is
			// MPOS_FAIL_ERROR_FAILURE, yet the read below still runs when a handler is attached.
			if (data != null)
			{
				MPosDebug.WriteLine("LabelPrinterImplementation directIO : data.Length = " + data.Length, this.debugId);
				writtenBytes = await MPosConnection.writeAsync(data, 3, false);
				MPosDebug.WriteLine("LabelPrinterImplementation directIO : written bytes = " + writtenBytes, this.debugId);
			}

			MPosDebug.WriteLine("LabelPrinterImplementation directIO : END", this.debugId);


			// The printer's reply is read and passed to the dataEvent handler only when one is
			// attached; otherwise no read happens and any reply is left unread.
			if (this.dataEvent != null)
			{
				response = await MPosConnection.readAsync(3);
				this.dataEvent(response);
			}


			if (writtenBytes > 0)
			{
				ret = MPosResult.MPOS_SUCCESS;
			}
			else
			{
				ret = MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;
			}


			return ret;
		}


		/// <summary>
		/// Example: numberOfCopies 2 sends "^PR2\r\n". The count is not validated, and the result
		/// is directIO's, so a closed printer returns MPOS_FAIL_NO_OPEN.
		/// </summary>
		public async Task<int> print(int numberOfCopies)
		{
			int ret;

			// ^PR[Number of copies]
			string command = "^PR" + numberOfCopies + "\r\n";

			var data = Encoding.ASCII.GetBytes(command);

			ret = await directIO(data);

			return ret;
		}
	}
}
