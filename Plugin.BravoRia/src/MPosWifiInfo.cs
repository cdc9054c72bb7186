/*
 * Decodes a raw byte reply into network settings. It uses the same field order as the Ethernet
 * decoder but starts at offset 18 and adds Http, a two-byte Mask and an optional 64-byte
 * SystemName. Null or short input leaves every property unset.
 */
using System;

namespace Plugin.BravoRia
{
    class MPosWifiInfo
    {
        public byte[] MacAddr { get; set; }
        public byte[] Ip { get; set; }
        public byte[] Subnet { get; set; }
        public byte[] Gateway { get; set; }
        public byte[] Port { get; set; }
        public byte Baudrate { get; set; }
        public byte[] FwVer { get; set; }
        public byte Dhcp { get; set; }
        public byte[] InactivityTime { get; set; }
        public byte Http { get; set; }
        public byte[] Mask { get; set; }
        public byte[] SystemName { get; set; }

        public MPosWifiInfo(byte[] data)
        {
            // The fields through Mask end at index 46, hence the 47-byte minimum.
            if (data == null || data.Length < 47)
                return;

            MacAddr = new byte[6];
            Ip = new byte[4];
            Subnet = new byte[4];
            Gateway = new byte[4];
            Port = new byte[2];
            FwVer = new byte[2];
            InactivityTime = new byte[2];
            Mask = new byte[2];
            SystemName = new byte[64];
            
            // The first 18 bytes are skipped.
            int i = 18;

            System.Buffer.BlockCopy(data, i, MacAddr, 0, 6);
            i += 6;
            System.Buffer.BlockCopy(data, i, Ip, 0, 4);
            i += 4;
            System.Buffer.BlockCopy(data, i, Subnet, 0, 4);
            i += 4;
            System.Buffer.BlockCopy(data, i, Gateway, 0, 4);
            i += 4;
            System.Buffer.BlockCopy(data, i, Port, 0, 2);
            i += 2;
            Baudrate = data[i];
            i += 1;
            System.Buffer.BlockCopy(data, i, FwVer, 0, 2);
            i += 2;
            Dhcp = data[i];
            i += 1;
            System.Buffer.BlockCopy(data, i, InactivityTime, 0, 2);
            i += 2;
            Http = data[i];
            i += 1;
            System.Buffer.BlockCopy(data, i, Mask, 0, 2);
            i += 2;

            // i is 47 here and SystemName would fill 47..110, so it needs at least 111 bytes plus
            // the high bit of Mask[0]. E.g. Mask[0] = 0x81 with 111 bytes copies it, while 0x01
            // sets it to null.
            if ((Mask[0] & 0x80) != 0 && data.Length >= 111 )
            {
                System.Buffer.BlockCopy(data, i, SystemName, 0, 64);
            }
            else
            {
                SystemName = null;
            }
        }
    }
}
