/*
 * Decodes a raw byte reply into network settings by copying fixed-size slices from fixed offsets
 * into the properties. Null or short input leaves the arrays null and the byte properties 0.
 */
using System;

namespace Plugin.BravoRia
{
    class MPosEthernetInfo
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
        
        public MPosEthernetInfo(byte[] data) 
        {
            // The mandatory fields end at index 29, so an array shorter than 30 bytes would make
            // BlockCopy throw.
            if (data == null || data.Length < 30)
                return;

            MacAddr = new byte[6];
            Ip = new byte[4];
            Subnet = new byte[4];
            Gateway = new byte[4];
            Port = new byte[2];
            FwVer = new byte[2];
            InactivityTime = new byte[2];
            
            // The first four bytes are skipped. MAC then fills 4..9, IP 10..13, subnet 14..17,
            // gateway 18..21 and port 22..23.
            int i = 4;
            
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

            // i is 30 here, so Http is read only when a 31st byte exists; otherwise it stays 0.
            if (data.Length > 30)
            {
                Http = data[i];
            }
        }
    }
}
