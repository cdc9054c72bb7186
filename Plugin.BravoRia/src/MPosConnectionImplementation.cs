/*
 * Keeps one printer connection over a Windows StreamSocket, reached by TCP for Ethernet and WiFi
 * or by Bluetooth, and moves raw command bytes across it. openAsync works out the host and service
 * and hands them to connectSocketAsync, which builds the socket, Reader and Writer; readAsync,
 * writeAsync and closeAsync then run through readSocketAsync, writeSocketAsync and closeSocket. A
 * static semaphore shared by every instance lets only one connect, read, write or close touch a
 * socket at a time. In Native command mode each write gets a header in front, and while page or
 * transaction mode is on, non-status writes are gathered in a stored buffer instead of being sent.
 * openAsync must succeed before reads or writes, because both return early while Socket is null.
 */
#define PRINTER_SDK
#define DEBUG_LOG
#define DEV_EVOLVING
using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Networking;
using Windows.Networking.Sockets;
using Windows.Storage.Streams;
using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
	internal partial class MPosConnectionImplementation : IMPosConnection
	{
		/// <summary>
		/// Static, so one lock object serves all instances; openAsync and closeAsync hold it only
		/// while they start connectSocketAsync or closeSocket.
		/// </summary>
		private static object openCloseSync = new object();

		/// <summary>
		/// Static with a count of 1, so across all instances only one socket connect, read, write
		/// or close runs at a time; each WaitAsync in this class is paired with a Release in a
		/// finally block.
		/// </summary>
		private static SemaphoreSlim SocketSemaphore = new SemaphoreSlim(1, 1);

		/// <summary>
		/// Command bytes held back while page or transaction mode is on, null when nothing is
		/// stored. In Native mode each write is stored with its header already in front, so the
		/// buffer is a run of framed commands. closeAsync and clearBufferStored reset it to null.
		/// </summary>
		private byte[] _dataStored;

		/// <summary>
		/// Tag from DebugHelper.GetId that goes with every log line, so lines from different
		/// instances can be told apart.
		/// </summary>
		private string debugId;

		/// <summary>
		/// Defaults to -1 when the constructor gets no id; within this class it is only logged by
		/// writeAsync.
		/// </summary>
		public int DeviceId { get; private set; }

		public MPosInterfaceType ConnectionType { get; private set; }

		public string ConnectionInfo { get; private set; }

		/// <summary>
		/// Native makes writeAsync and setBufferStored put the header from getMPosHeaderData in
		/// front of the data; the constructor starts in Native.
		/// </summary>
		public MPosCommandMode CommandMode { get; set; }

		/// <summary>
		/// Set by connectSocketAsync and reset to null by a failed connect or by closeSocket;
		/// readAsync and writeAsync treat null as not connected.
		/// </summary>
		public StreamSocket Socket { get; private set; }

        /// <summary>
        /// Wraps the socket's input stream; created only after ConnectAsync has succeeded.
        /// </summary>
        public DataReader Reader { get; private set; }

        /// <summary>
        /// Wraps the socket's output stream; created only after ConnectAsync has succeeded.
        /// </summary>
        public DataWriter Writer { get; private set; }

		/// <summary>
		/// While true, writeAsync stores non-status commands in the buffer instead of sending them.
		/// </summary>
		public bool PageModeInOut { get; set; }

		/// <summary>
		/// Has the same effect on writeAsync as PageModeInOut; either flag alone turns buffering
		/// on.
		/// </summary>
		public bool TransactionModeInOut { get; set; }

		/// <summary>
		/// Only records the settings; no socket exists until openAsync is called.
		/// </summary>
		public MPosConnectionImplementation(MPosInterfaceType connectionType, string connectionInfo, int deviceId = -1)
		{
			ConnectionType = connectionType;
			ConnectionInfo = connectionInfo;
			CommandMode = MPosCommandMode.Native;
			DeviceId = deviceId;
			_dataStored = null;
			debugId = DebugHelper.GetId(this);
		}

        /// <summary>
        /// Returns true on success and false on any connect failure, and throws only when the
        /// Bluetooth permission check is refused, which connectSocketAsync reports as 5001. The
        /// timeout is in seconds.
        /// </summary>
        public async Task<bool> openAsync(uint timeout = 3)
        {
            int status = MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;
            string hostName = ConnectionInfo;
            string serviceName = string.Empty;

            MPosDebug.WriteLine("ConnectionImplementation openAsync : START", debugId);

            switch (ConnectionType)
            {
                // For TCP, port 9100 is used unless ConnectionInfo is in "host:port" form;
                // "printer:6000" gives hostName "printer" and serviceName "6000", while "printer"
                // alone keeps 9100.
                case MPosInterfaceType.Ethernet:
                case MPosInterfaceType.WiFi:
                    serviceName = "9100";
                    if (ConnectionInfo.Contains(":"))
                    {
                        // Only the first two parts of the split are used, so any text after a
                        // second colon is dropped.
                        var vIpPort = ConnectionInfo.Split(':');
                        hostName = vIpPort[0];
                        serviceName = vIpPort[1];
                    }
                    else
                    {
                        hostName = ConnectionInfo;
                    }
                    MPosDebug.WriteLine("ConnectionImplementation openAsync : hostName = " + hostName, debugId);
                    MPosDebug.WriteLine("ConnectionImplementation openAsync : serviceName = " + serviceName, debugId);
                    break;
                // For Bluetooth, ConnectionInfo is passed whole as the host name and the service
                // name is "1"; any other interface type keeps an empty service name.
                case MPosInterfaceType.Bluetooth:
                    serviceName = "1";
                    MPosDebug.WriteLine("ConnectionImplementation openAsync : hostName = " + hostName, debugId);
                    MPosDebug.WriteLine("ConnectionImplementation openAsync : serviceName = " + serviceName, debugId);
                    break;
            }

            Task<int> task = null;
            // The lock covers only the synchronous start of connectSocketAsync, up to its first
            // await; awaiting the task happens after the lock is released, since an await cannot
            // sit inside a lock block.
            lock (openCloseSync)
            {
                task = connectSocketAsync(hostName, serviceName, timeout);
            }
            status = await task;

            if (status != MPosResultCodes.MPOS_OK)
            {
                MPosDebug.WriteLine("ConnectionImplementation openAsync : Err Code = " + status, debugId);
                MPosDebug.WriteLine("ConnectionImplementation openAsync : END", debugId);
                // 5001 is the code connectSocketAsync returns when Bluetooth permission is
                // refused.
                if (status == 5001)
                    throw new Exception("NOT DEVICE PERMISSION ALLOWED");
                return false;
            }
            MPosDebug.WriteLine("ConnectionImplementation openAsync : END", debugId);
            return true;
        }

		/// <summary>
		/// Once closeSocket finishes, the stored buffer is dropped, so page or transaction data not
		/// yet taken with getBufferStored is lost. Returns closeSocket's result.
		/// </summary>
		public async Task<bool> closeAsync(uint timeout = 3)
		{
			MPosDebug.WriteLine("ConnectionImplementation closeAsync : START", debugId);

            Task<bool> task = null;
            lock (openCloseSync)
            {
                task = closeSocket();
            }
            var status = await task;

            _dataStored = null;
			MPosDebug.WriteLine("ConnectionImplementation closeAsync : END", debugId);
            return status;
		}

        /// <summary>
        /// Returns null when there is no socket, when nothing arrives before the timeout, or when
        /// the read throws, because readSocketAsync then never calls the callback; otherwise it
        /// returns a copy of the bytes from one load of up to 4096 bytes.
        /// </summary>
        public async Task<byte[]> readAsync(uint timeout = 3)
        {
            byte[] readResult = null;
            MPosDebug.WriteLine("ConnectionImplementation readAsync : START", debugId);
            if (Socket == null)
            {
                MPosDebug.WriteLine("ConnectionImplementation readAsync : Socket is null", debugId);
                MPosDebug.WriteLine("ConnectionImplementation readAsync : END", debugId);
                return null;
            }          

            await SocketSemaphore.WaitAsync();
            MPosDebug.WriteLine("ConnectionImplementation readAsync : Semaphore ENTER", debugId);

            // readSocketAsync hands its bytes back only through this callback; its own return
            // value, the byte count, is ignored here.
            Action<byte[]> resultAction = (readData) =>
            {
                readResult = new byte[readData.Length];
                Buffer.BlockCopy(readData, 0, readResult, 0, readData.Length);
            };

            try
            {
                readResult = null;
                await readSocketAsync(resultAction, timeout);
            }
            finally
            {
                MPosDebug.WriteLine("ConnectionImplementation readAsync : Semaphore LEAVE", debugId);
                SocketSemaphore.Release();
            }

            MPosDebug.WriteLine("ConnectionImplementation readAsync : END", debugId);
            return readResult;
		}

        /// <summary>
        /// Returns how many of the caller's bytes were accepted, and 0 when there is no socket or
        /// data is null. The socket check comes before buffering, so even buffered writes need an
        /// open connection.
        /// </summary>
        public async Task<int> writeAsync(byte[] data, uint timeout = 3, bool isStatusCmd = false)
        {
            int writeResult = 0;
            MPosDebug.WriteLine("ConnectionImplementation writeAsync : START", debugId);
            if (Socket == null)
            {
                MPosDebug.WriteLine("ConnectionImplementation writeAsync : Socket is null", debugId);
                MPosDebug.WriteLine("ConnectionImplementation writeAsync : END", debugId);
                return writeResult;
            }
            if (data == null)
            {
                MPosDebug.WriteLine("ConnectionImplementation writeAsync : data is null", debugId);
                MPosDebug.WriteLine("ConnectionImplementation writeAsync : END", debugId);
                return writeResult;
            }

            MPosDebug.WriteLine("ConnectionImplementation writeAsync : CommandMode = " + CommandMode.ToString(), debugId);
            MPosDebug.WriteLine("ConnectionImplementation writeAsync : PageModeInOut = " + PageModeInOut.ToString(), debugId);
            MPosDebug.WriteLine("ConnectionImplementation writeAsync : TransactionModeInOut = " + TransactionModeInOut.ToString(), debugId);
            MPosDebug.WriteLine("ConnectionImplementation writeAsync : DeviceId = " + DeviceId.ToString(), debugId);
            MPosDebug.WriteLine("ConnectionImplementation writeAsync : data length = " + data.Length.ToString(), debugId);

            // The result counts the caller's bytes, so the frame header is left out of it.
            int headerLength = 0;
            // Native framing: for 10 caller bytes and a header of h bytes, the new array is h + 10
            // bytes long, header first.
            if (CommandMode == MPosCommandMode.Native)
            {
                var headerData = getMPosHeaderData((uint)data.Length);
                headerLength = headerData.Length;
                var cmdData = new byte[data.Length + headerData.Length];
                Buffer.BlockCopy(headerData, 0, cmdData, 0, headerData.Length);
                Buffer.BlockCopy(data, 0, cmdData, headerData.Length, data.Length);
                data = cmdData;
                MPosDebug.WriteLine("ConnectionImplementation writeAsync : new data  length = " + data.Length.ToString(), debugId);
            }

            // Page Mode || Transaction Mode
            if ((TransactionModeInOut && !isStatusCmd) || (PageModeInOut && !isStatusCmd))
            {
                // Status commands skip buffering even when a mode is on and go straight to the
                // socket; every other command is appended to _dataStored, header included in
                // Native mode, and nothing is sent.
                if (_dataStored != null)
                {
                    byte[] pbDataStored = new byte[_dataStored.Length + data.Length];
                    Buffer.BlockCopy(_dataStored, 0, pbDataStored, 0, _dataStored.Length);
                    Buffer.BlockCopy(data, 0, pbDataStored, _dataStored.Length, data.Length);
                    _dataStored = pbDataStored;
                } 
                else
                {
                    _dataStored = data;
                }
                MPosDebug.WriteLine("ConnectionImplementation writeAsync : Data size to add  (" + data.Length.ToString() + ") bytes", debugId);
                MPosDebug.WriteLine("ConnectionImplementation writeAsync : stored data size to add  (" + _dataStored.Length.ToString() + ") bytes", this.debugId);
                MPosDebug.WriteLine("ConnectionImplementation writeAsync : END", this.debugId);
                // Reports the caller's length as accepted even though nothing went over the
                // socket.
                return data.Length - headerLength;
            }

            await SocketSemaphore.WaitAsync();
            MPosDebug.WriteLine("ConnectionImplementation writeAsync : Semaphore ENTER", this.debugId);
            try
            {
                // writeSocketAsync counts header bytes too, so the header length is taken off; a
                // full write of h + 10 bytes returns 10, and if fewer bytes than the header went
                // out the negative difference is turned into 0 by Math.Max.
                writeResult = Math.Max(0, await writeSocketAsync(data, timeout) - headerLength);
            }
            finally
            {
                MPosDebug.WriteLine("ConnectionImplementation writeAsync : Semaphore LEAVE", this.debugId);
                SocketSemaphore.Release();
            }

            MPosDebug.WriteLine("ConnectionImplementation writeAsync : bytesWritten = " + writeResult.ToString(), this.debugId);
            MPosDebug.WriteLine("ConnectionImplementation writeAsync : END", this.debugId);
            return writeResult;
        }

        /// <summary>
        /// Returns MPOS_OK, MPOS_FAIL_ERROR_FAILURE, or 5001 when Bluetooth permission is refused;
        /// any exception while creating or connecting the socket is caught and turned into the
        /// failure code.
        /// </summary>
        private async Task<int> connectSocketAsync(string hostName, string serviceName, uint timeout)
        {
			int status = MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;
			bool result = true;
			MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : START", this.debugId);
            MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : hostName = " + hostName.ToString(), this.debugId);
            MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : serviceName = " + serviceName.ToString(), this.debugId);

            if (ConnectionType == MPosInterfaceType.Bluetooth)
            {
                // The permission check runs before the socket and semaphore are touched, so a
                // refusal returns without creating anything.
                result = await new MPosPermissionChecker().checkBluetoothPermission(hostName);
                if (result == false)
                {
                    MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : NO PERMISSION", this.debugId);
                    MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : END", this.debugId);

                    return 5001;
                }
            }


			try
			{
                Socket = new StreamSocket();
                // Set before ConnectAsync; the 1024 bytes match the chunk size writeSocketAsync
                // sends per store.
                Socket.Control.OutboundBufferSizeInBytes = 1024;

                MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : SocketSemaphore BEFORE ENTER", this.debugId);
                // Connect waits on the same semaphore as reads, writes and closes, so it cannot
                // overlap one of them on any instance.
                await SocketSemaphore.WaitAsync();
                MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : SocketSemaphore ENTERED", this.debugId);

                var cts = new CancellationTokenSource();
                // The timeout is in seconds: the default 3 becomes 3000 ms. When it fires, the
                // awaited task is cancelled and throws, which the catch below turns into failure.
                cts.CancelAfter((int)timeout * 1000);

                MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : ConnectAsync-1", this.debugId);
                await Socket.ConnectAsync(new HostName(hostName), serviceName).AsTask(cts.Token);
                MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : ConnectAsync-2", this.debugId);
                MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : OutboundBufferSizeInBytes = " + Socket.Control.OutboundBufferSizeInBytes.ToString(), this.debugId);
                MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : NoDelay = " + Socket.Control.NoDelay.ToString(), this.debugId);

                Writer = new DataWriter(Socket.OutputStream);
                Reader = new DataReader(Socket.InputStream);

                await Task.Delay(100);

                status = MPosResultCodes.MPOS_OK;
            }
			catch (Exception ex)
			{
                // On failure, whatever was created is detached, disposed and set to null in the
                // same order as closeSocket, leaving Socket null so later reads and writes return
                // early.
                if(Writer != null)
                {
                    MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : Writer DetachStream/Dispose", this.debugId);
                    Writer.DetachStream();
                    Writer.Dispose();
                    Writer = null;
                }
                if (Reader != null)
                {
                    MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : Reader DetachStream/Dispose", this.debugId);
                    Reader.DetachStream();
                    Reader.Dispose();
                    Reader = null;
                }
                if (Socket != null)
                {
                    MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : Socket Dispose", this.debugId);
                    Socket.Dispose();
                    Socket = null;
                }
                MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : Exception = " + ex.ToString(), this.debugId);
				// This one HResult only adds an extra log line; the status is failure either way.
				if (ex.HResult == -2147014848)
				{
					MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : there is no other RFCOMM connection to the same device", this.debugId);
				}
				status = MPosResultCodes.MPOS_FAIL_ERROR_FAILURE;
			}
			finally
			{
                MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : SocketSemaphore LEAVE", this.debugId);
                SocketSemaphore.Release();
            }

			MPosDebug.WriteLine("ConnectionImplementation connectSocketAsync : END", this.debugId);
			return status;
		}

        /// <summary>
        /// Waits 100 ms, then loads at most 4096 bytes and passes them to resultAction. Returns the
        /// count delivered, or 0 when nothing arrived, the timeout fired or anything threw;
        /// exceptions are only logged.
        /// </summary>
        private async Task<int> readSocketAsync(Action<byte[]> resultAction, uint timeout)
        {
			MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : START", this.debugId);
			if(Socket != null)
			{
                try
                {
                    await Task.Delay(100);
                    var cts = new CancellationTokenSource();
                    cts.CancelAfter((int)timeout * 1000);

                    // Partial lets LoadAsync finish as soon as some bytes are there instead of
                    // waiting for all 4096.
                    Reader.InputStreamOptions = InputStreamOptions.Partial;

                    MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : LoadAsync-1", this.debugId);
                    // If more than 4096 bytes are waiting, only this load is taken; the rest stays
                    // unread until the next readAsync.
                    uint inBufferCnt = await Reader.LoadAsync(4096).AsTask(cts.Token);
                    MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : LoadAsync-2", this.debugId);
                    MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : inBufferCnt = " + inBufferCnt.ToString(), this.debugId);

                    if (inBufferCnt > 0)
					{
						byte[] readData = new byte[inBufferCnt];

						MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : ReadBytes-1", this.debugId);
						// ReadBytes fills the whole array, whose length equals inBufferCnt, so
						// every loaded byte is consumed.
						Reader.ReadBytes(readData);
						MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : ReadBytes-2", this.debugId);

						resultAction(readData);
						MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : Length = " + readData.Length.ToString(), this.debugId);
						MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : END", this.debugId);
						return readData.Length;
					}
				}
				catch (Exception ex)
				{
					MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : Exception = " + ex.ToString(), this.debugId);
					MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : ex.HResult = 0x" + ex.HResult.ToString("X2"), this.debugId);
				}
			}
			MPosDebug.WriteLine("ConnectionImplementation readSocketAsync : END", this.debugId);
			return 0;
		}

        /// <summary>
        /// Sends data in pieces of at most 1024 bytes, each stored and flushed in turn, and returns
        /// the total StoreAsync reported; 2500 bytes go as 1024, 1024 and 452. An exception,
        /// including a timeout, ends the loop and is only logged, so the result is whatever was
        /// written before it.
        /// </summary>
        private async Task<int> writeSocketAsync(byte[] data, uint timeout)
        {
			MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : START", this.debugId);
			MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : timeout = " + timeout.ToString(), this.debugId);

			int chunkSize = 1024;
			uint bytesWrittenTotal = 0;
			uint bytesWritten = 0; 
            try
			{
				if (Socket != null && data != null)
				{
					int subIdx = 0;
					int restCount = data.Length;

					while (restCount > 0)
					{
						byte[] subData = null;
						int chunkLength = 0;

						MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : nRestCount = " + restCount.ToString(), debugId);

						if (restCount > chunkSize)
						{
							chunkLength = chunkSize;
						}
						else
						{
							chunkLength = restCount;
						}
						subData = new byte[chunkLength];
						Buffer.BlockCopy(data, subIdx, subData, 0, chunkLength);

						// Each chunk gets its own token source, so the timeout applies per chunk
						// rather than to the whole write.
						using (var cts = new CancellationTokenSource())
						{
							cts.CancelAfter((int)timeout * 1000);

							Writer.WriteBytes(subData);

							// The cancellation token covers StoreAsync only; FlushAsync is awaited
							// without it.
							bytesWritten = await Writer.StoreAsync().AsTask(cts.Token);
							MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : writtenBytes = " + bytesWritten.ToString(), debugId);

							await Writer.FlushAsync();

							bytesWrittenTotal += bytesWritten;
							// The offset and remaining count move by the number StoreAsync
							// reported, not by chunkLength.
							subIdx += (int)bytesWritten;
							restCount -= (int)bytesWritten;
						}
					}
				}
			}
			catch (Exception ex)
			{
				MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : Exception = " + ex.ToString(), this.debugId);
				MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : ex.HResult = " + ex.HResult.ToString(), this.debugId);
			}
			MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : total writtenBytes = " + bytesWrittenTotal.ToString(), this.debugId);

			MPosDebug.WriteLine("ConnectionImplementation writeSocketAsync : END", this.debugId);
			return (int)bytesWrittenTotal;
		}

        /// <summary>
        /// Under the semaphore, disposes Writer, then Reader, then Socket, skipping any that are
        /// already null, so closing twice only repeats the waits. Waits 250 ms after releasing the
        /// semaphore and returns true when it gets that far.
        /// </summary>
        private async Task<bool> closeSocket()
        {
            MPosDebug.WriteLine("ConnectionImplementation closeSocket : START", this.debugId);
            try
            {
                await SocketSemaphore.WaitAsync();
                MPosDebug.WriteLine("ConnectionImplementation closeSocket : Semaphore ENTER", this.debugId);
                if (Writer != null)
                {
                    MPosDebug.WriteLine("ConnectionImplementation closeSocket : Writer DetachStream/Dispose", this.debugId);
                    // DetachStream before Dispose keeps disposing the DataWriter from closing the
                    // socket's stream; the socket itself is disposed last.
                    Writer.DetachStream();
                    Writer.Dispose();
                    Writer = null;
                }
                if (Reader != null)
                {
                    MPosDebug.WriteLine("ConnectionImplementation closeSocket : Reader DetachStream/Dispose", this.debugId);
                    Reader.DetachStream();
                    Reader.Dispose();
                    Reader = null;
                }
                if (Socket != null)
                {
                    MPosDebug.WriteLine("ConnectionImplementation closeSocket : Socket Dispose", this.debugId);
                    Socket.Dispose();
                    Socket = null;
                }
            }
            finally
            {
                MPosDebug.WriteLine("ConnectionImplementation closeSocket : Semaphore LEAVE", this.debugId);
                SocketSemaphore.Release();
            }
            await Task.Delay(250);

            MPosDebug.WriteLine("ConnectionImplementation closeSocket : END", this.debugId);
            return true;
        }
        /// <summary>
        /// Appends data to the stored buffer, framing it with a header first when CommandMode is
        /// Native and addHeader is true. Passing null data clears the buffer, since the else branch
        /// then assigns null whether or not something was stored.
        /// </summary>
        public void setBufferStored(byte[] data, bool addHeader = true)
		{
            if (_dataStored != null) 
            {
                MPosDebug.WriteLine("setBufferStored : old buffer size = " + _dataStored.Length.ToString(), debugId);
            }
            if(data != null)
            {
                MPosDebug.WriteLine("setBufferStored : buffer size to add= " + data.Length.ToString(), debugId);
            }
            // Only this branch keeps the existing bytes; with nothing stored yet, the else branch
            // starts the buffer from the new data alone.
            if (_dataStored != null && data != null) {
                byte[] newDataBuffer = null;
                byte[] cbSrc = null;

                byte[] headerData = null;
                byte[] cmdData = null;
                if (CommandMode == MPosCommandMode.Native & addHeader)
                {
                    headerData = getMPosHeaderData((uint)data.Length);
                    cmdData = new byte[data.Length + headerData.Length];
                    Buffer.BlockCopy(headerData, 0, cmdData, 0, headerData.Length);
                    Buffer.BlockCopy(data, 0, cmdData, headerData.Length, data.Length);
                    cbSrc = cmdData;
                }
                else {
                    cbSrc = data;
                }

                newDataBuffer = new byte[_dataStored.Length + cbSrc.Length];
                Buffer.BlockCopy(_dataStored, 0, newDataBuffer, 0, _dataStored.Length);
                Buffer.BlockCopy(cbSrc, 0, newDataBuffer, _dataStored.Length, cbSrc.Length);

                _dataStored = newDataBuffer;
            } else {
                // & binds tighter than &&, so this reads data != null && (Native & addHeader);
                // dataCombine puts the header in front of the data.
                _dataStored = (data != null && CommandMode == MPosCommandMode.Native & addHeader) ? dataCombine(getMPosHeaderData((uint)data.Length), data) : data;
            }
            MPosDebug.WriteLine("setBufferStored : current buffer size = " + (_dataStored?.Length ?? 0).ToString(), debugId);

        }

        /// <summary>
        /// Returns a new array holding src1, src2 and, when given, src3 in that order, and null
        /// when src1 or src2 is null; a null src3 gives the two-part result.
        /// </summary>
        public byte[] dataCombine(byte[] src1, byte[] src2, byte[] src3 = null)
		{
			byte[] xbData = null;

			if (src1 == null || src2 == null)
			{
				return null;
			}
			if (src3 != null)
			{
				xbData = new byte[src1.Length + src2.Length + src3.Length];
				Buffer.BlockCopy(src1, 0, xbData, 0, src1.Length);
				Buffer.BlockCopy(src2, 0, xbData, src1.Length, src2.Length);
				Buffer.BlockCopy(src3, 0, xbData, src1.Length + src2.Length, src3.Length);

				return xbData;
			}
			else
			{
				xbData = new byte[src1.Length + src2.Length];
				Buffer.BlockCopy(src1, 0, xbData, 0, src1.Length);
				Buffer.BlockCopy(src2, 0, xbData, src1.Length, src2.Length);
				return xbData;
			}

		}

		/// <summary>
		/// Returns the stored array itself, not a copy, or null when nothing is stored; this class
		/// never sends these bytes over the socket.
		/// </summary>
		public byte[] getBufferStored()
		{
			return _dataStored;
		}

		/// <summary>
		/// Drops anything gathered in page or transaction mode; the next buffered write starts a
		/// fresh buffer.
		/// </summary>
		public void clearBufferStored()
		{
			_dataStored = null;
		}
	}
}
