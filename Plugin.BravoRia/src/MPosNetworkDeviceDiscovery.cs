/*
 * Broadcasts a UDP discovery probe from each local address whose adapter matches the chosen
 * interface type, and passes every nonempty reply datagram, unparsed, to dataEvent subscribers.
 * startDiscover walks the host names and picks the probe text and port pair from the adapter's
 * IANA type. It binds a fresh DatagramSocket per address and sends through sendMessage. It then
 * keeps that socket open for SearchTime seconds so socketOnMessageReceived can collect the
 * replies. Subscribe to dataEvent before calling startDiscover, or early replies are dropped.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Windows.Networking;
using Windows.Networking.Connectivity;
using Windows.Networking.Sockets;
using System.Runtime.InteropServices;
using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
	class MPosNetworkDeviceDiscovery
	{
		public int SearchTime { get; set; }
		public MPosInterfaceType InterfaceType { get; set; }
		
		public MPosNetworkDeviceDiscovery(MPosInterfaceType type, int time = 3)
		{
			InterfaceType = type;
			SearchTime = time;
		}
				
		/// <summary>
		/// Declared async void, so callers cannot await completion. Addresses are probed one after
		/// another, so the total run takes about SearchTime seconds per matching address, e.g. 3 s
		/// × 2 addresses = 6 s.
		/// </summary>
		public async void startDiscover()
		{
			foreach (var hostName in NetworkInformation.GetHostNames())
			{
				if (hostName.IPInformation == null)
					continue;

				MPosDebug.WriteLine("StartDiscover : DisplayName = " + hostName.DisplayName);
				MPosDebug.WriteLine("StartDiscover : IanaInterfaceType = " + hostName.IPInformation.NetworkAdapter.IanaInterfaceType);

				// IANA type 6 is Ethernet and 71 is IEEE 802.11. Any other InterfaceType value
				// breaks out of the whole loop and probes nothing.
				if (InterfaceType == MPosInterfaceType.ETHERNET)
				{
					if (hostName.IPInformation.NetworkAdapter.IanaInterfaceType != 6u)
						continue;
				}
				else if (InterfaceType == MPosInterfaceType.WLAN)
				{
					if (hostName.IPInformation.NetworkAdapter.IanaInterfaceType != 71u)
						continue;
				}
				else
				{
					break;
				}
				
				using (var socket = new DatagramSocket())
				{
					socket.MessageReceived += socketOnMessageReceived;
	
					switch (hostName.IPInformation.NetworkAdapter.IanaInterfaceType)
					{
						case 71:
							MPosDebug.WriteLine("StartDiscover : Wireless");
							await sendMessage("__[I_F]__[PRT_REG]", 9000, 3337, socket, hostName.IPInformation.NetworkAdapter);
							break;
						case 6:
							MPosDebug.WriteLine("StartDiscover : Ethernet");
							await sendMessage("FIND", 48780, 48781, socket, hostName.IPInformation.NetworkAdapter);
							break;
					}
	
					// The using block disposes the socket when this delay ends, which stops its
					// receive handler, so replies that arrive later are lost.
					await Task.Delay(SearchTime * 1000);
				}
			}
		}
		
		public event Action<byte[]> dataEvent;

		private async Task<uint> sendMessage(string message, int localPort, int remotePort, DatagramSocket listenerSocket, NetworkAdapter adapter = null)
		{
			uint writtenBytes = 0;

			if (listenerSocket == null)
				return writtenBytes;

			try
			{
				// Binding to the fixed local port, on the given adapter when one is passed, lets
				// replies reach this socket. Any bind or send failure is caught, and the method
				// then returns 0.
				if (adapter == null)
					await listenerSocket.BindServiceNameAsync(localPort.ToString());
				else
					await listenerSocket.BindServiceNameAsync(localPort.ToString(), adapter);

				using (var outputStream = await listenerSocket.GetOutputStreamAsync(new HostName("255.255.255.255"), remotePort.ToString()))
				{
					using (var writer = new Windows.Storage.Streams.DataWriter(outputStream))
					{
						byte[] bytes = Encoding.UTF8.GetBytes(message);
						writer.WriteBytes(bytes);
						writtenBytes = await writer.StoreAsync();
						MPosDebug.WriteLine("SendMessage : writtenBytes = " + writtenBytes);
					}
				}
			}
			catch (Exception e)
			{
				SocketError.GetStatus(e.HResult);
			}

			return writtenBytes;
		}

		private void socketOnMessageReceived(DatagramSocket socket, DatagramSocketMessageReceivedEventArgs eventArguments)
		{
			MPosDebug.WriteLine("SocketOnMessageReceived : START");

			try
			{
				uint bufLength = (uint)eventArguments.GetDataReader().UnconsumedBufferLength;

				if (bufLength > 0)
				{
					MPosDebug.WriteLine("SocketOnMessageReceived : bufLength = " + bufLength);

					byte[] dataBuffer = new byte[bufLength];

					eventArguments.GetDataReader().ReadBytes(dataBuffer);

					if (dataEvent != null)
					{
						dataEvent(dataBuffer);
					}
				}
			}
			catch (Exception e)
			{
				SocketError.GetStatus(e.HResult);
			}

			MPosDebug.WriteLine("SocketOnMessageReceived : END");
		}
	}
}
