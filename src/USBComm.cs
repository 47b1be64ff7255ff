namespace CalneTia
{
    using System;
    using System.Linq;
    using HIDLibrary;

    /// <summary>
    /// Talks to the plugged sounders (HID devices with the sounders' vendor and product id) in
    /// 64-byte reports. Host to device: [command, block, length, 0, payload(60)]; the device
    /// answers each report with [command, status (0 ok), length, 0, payload(60)].
    /// </summary>
    public class USBComm
    {
        public const int VendorId = 0x04D8;
        public const int ProductId = 0x003F;
        private const int ReportSize = 64;
        private const int PayloadSize = 60;
        private const byte CmdDummy = 0x00;
        private const byte CmdGetId = 0x01;
        private const byte CmdGetStruct = 0x02;
        private const byte CmdSetStruct = 0x03;

        public HidDevice[] HidDeviceList = new HidDevice[0];

        /// <summary>Lists the plugged sounders again.</summary>
        public void Connect()
        {
            HidDeviceList = HidDevices.Enumerate(VendorId, ProductId).ToArray();
        }

        public bool GFEProtocol_SendDummy(byte srcLength, ref byte[] src, byte destLength, ref byte[] dest, int device)
        {
            return Exchange(device, CmdDummy, 0, src, 0, srcLength, dest) == 0;
        }

        /// <summary>True when the sounder answers the identification command (firmware 2).</summary>
        public bool GFEProtocol_GetID(byte srcLength, ref byte[] src, byte destLength, ref byte[] dest, int device)
        {
            return Exchange(device, CmdGetId, 0, src, 0, srcLength, dest) == 0;
        }

        /// <summary>Reads the struct with the given key (e.g. "GCFG") into buffer.</summary>
        public bool QUANOMEXProtocol_GetDataStruct(ref byte[] buffer, int length, ref byte[] key, int keyLength, int device)
        {
            byte[] answer = new byte[ReportSize];
            if (Exchange(device, CmdGetStruct, 0, key, 0, keyLength, answer) != 0) return false;
            Array.Copy(answer, 4, buffer, 0, Math.Min(PayloadSize, length));
            return true;
        }

        /// <summary>Writes the struct with the given key (e.g. "SSYS"): the key, then 56 data bytes a report.</summary>
        public bool GFEProtocol_SendDataStruct(ref byte[] buffer, int length, ref byte[] key, byte keyLength, int device)
        {
            const int chunk = PayloadSize - 4;
            for (int block = 0; block * chunk < length; block++)
            {
                byte[] payload = new byte[PayloadSize];
                Array.Copy(key, payload, Math.Min(4, (int)keyLength));
                int count = Math.Min(chunk, length - block * chunk);
                Array.Copy(buffer, block * chunk, payload, 4, count);
                if (Exchange(device, CmdSetStruct, (byte)block, payload, 0, count + 4, null) != 0) return false;
            }
            return true;
        }

        /// <summary>
        /// Sends buffer with command cmd in numbered blocks of 60 bytes, from block on, and copies
        /// each answer back into the buffer. block ends as the number of the next block.
        /// </summary>
        public bool Transmitt(byte cmd, ref byte block, ref byte[] buffer, int length, int device)
        {
            for (int position = 0; position < length; position += PayloadSize)
            {
                int count = Math.Min(PayloadSize, length - position);
                byte[] answer = new byte[ReportSize];
                if (Exchange(device, cmd, block, buffer, position, count, answer) != 0) return false;
                Array.Copy(answer, 4, buffer, position, count);
                block++;
            }
            if (length == 0) return Exchange(device, cmd, block++, buffer, 0, 0, null) == 0;
            return true;
        }

        /// <summary>The index of the device with this path in HidDeviceList, or -1.</summary>
        public int IndexOf(string devicePath)
        {
            return Array.FindIndex(HidDeviceList, d => d.DevicePath == devicePath);
        }

        /// <summary>One report and its answer; returns the answer's status, 0xFF when nothing came.</summary>
        private byte Exchange(int device, byte cmd, byte block, byte[] data, int offset, int count, byte[] answer)
        {
            if (device < 0 || device >= HidDeviceList.Length) return 0xFF;
            HidDevice hid = HidDeviceList[device];
            byte[] report = new byte[ReportSize];
            report[0] = cmd;
            report[1] = block;
            report[2] = (byte)count;
            if (count > 0) Array.Copy(data, offset, report, 4, count);
            hid.OpenDevice();
            try
            {
                if (!hid.Write(report)) return 0xFF;
                HidDeviceData read = hid.Read();
                if (read.Status != HidDeviceData.ReadStatus.Success || read.Data.Length < ReportSize) return 0xFF;
                if (answer != null) Array.Copy(read.Data, answer, ReportSize);
                return read.Data[1];
            }
            finally
            {
                hid.CloseDevice();
            }
        }
    }
}
