using System;
using System.Buffers.Binary;

namespace Plugin.BravoRia
{
    internal partial class MPosConnectionImplementation
    {
        /// <summary>
        /// Size of the frame header that Native command mode puts before every block.
        /// </summary>
        internal const int MPosHeaderLength = 12;

        /// <summary>
        /// The Native frame header, 12 bytes:
        ///   0..3   "MPOS" (ASCII), marks the start of a frame
        ///   4..7   DeviceId, 32-bit signed, little-endian (-1 when no device is chosen)
        ///   8..11  length of the payload that follows, 32-bit unsigned, little-endian
        /// A payload may itself hold whole frames (page and transaction mode store framed blocks).
        /// </summary>
        private byte[] getMPosHeaderData(uint length)
        {
            byte[] header = new byte[MPosHeaderLength];
            header[0] = (byte)'M';
            header[1] = (byte)'P';
            header[2] = (byte)'O';
            header[3] = (byte)'S';
            BinaryPrimitives.WriteInt32LittleEndian(header.AsSpan(4), DeviceId);
            BinaryPrimitives.WriteUInt32LittleEndian(header.AsSpan(8), length);
            return header;
        }
    }
}
