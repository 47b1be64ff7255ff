// Stand-in for the HidLibrary package, which is not served here. It holds only the members that
// USBComm and StartForm call, and simulates the sounders: one device for each subfolder of the
// folder that the environment variable SOUNDERS names. Each folder's sounder.txt gives its ids
// (lines "key=value": vendor, product, uid, version in hex; firmware 1 or 2; id), and the
// simulated sounder keeps what it is sent in that folder (system.bin, memory.bin).
namespace HIDLibrary
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    public static class HidDevices
    {
        public static IEnumerable<HidDevice> Enumerate(int vendorId, int productId)
        {
            List<HidDevice> devices = new List<HidDevice>();
            string root = Environment.GetEnvironmentVariable("SOUNDERS");
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root)) return devices;
            string[] folders = Directory.GetDirectories(root);
            Array.Sort(folders, StringComparer.Ordinal);
            foreach (string folder in folders)
            {
                if (!File.Exists(Path.Combine(folder, "sounder.txt"))) continue;
                HidDevice device = new HidDevice(Path.GetFullPath(folder));
                if (device.Attributes.VendorId == vendorId && device.Attributes.ProductId == productId) devices.Add(device);
            }
            return devices;
        }
    }

    public class HidDeviceAttributes
    {
        public int VendorId;
        public int ProductId;
        public string VendorHexId { get { return "0x" + VendorId.ToString("X4"); } }
        public string ProductHexId { get { return "0x" + ProductId.ToString("X4"); } }
    }

    public class HidDeviceData
    {
        /// <summary>
        /// This stub has only two read states; HidLibrary's enum also has WaitTimedOut, WaitFail,
        /// ReadError and NotConnected.
        /// </summary>
        public enum ReadStatus { Success, NoDataRead }
        public byte[] Data;
        public ReadStatus Status;
        public HidDeviceData(byte[] data, ReadStatus status) { Data = data; Status = status; }
    }

    /// <summary>A simulated sounder answering each 64-byte report with one report.</summary>
    public class HidDevice
    {
        private readonly Dictionary<string, string> settings = new Dictionary<string, string>();
        private readonly Queue<byte[]> answers = new Queue<byte[]>();
        private bool loading;

        public string DevicePath { get; private set; }
        public HidDeviceAttributes Attributes { get; private set; }
        public bool IsOpen { get; private set; }

        public HidDevice(string folder)
        {
            DevicePath = folder;
            foreach (string line in File.ReadAllLines(Path.Combine(folder, "sounder.txt")))
            {
                int eq = line.IndexOf('=');
                if (eq > 0) settings[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            Attributes = new HidDeviceAttributes { VendorId = Hex("vendor"), ProductId = Hex("product") };
        }

        private int Hex(string key) { return Convert.ToInt32(settings[key], 16); }

        public void OpenDevice() { IsOpen = Directory.Exists(DevicePath); }

        public void CloseDevice() { IsOpen = false; }

        public bool Write(byte[] report)
        {
            if (!IsOpen || report.Length < 4) return false;
            byte[] answer = new byte[64];
            answer[0] = report[0];
            answer[2] = report[2];
            byte[] payload = new byte[Math.Min(report[2], report.Length - 4)];
            Array.Copy(report, 4, payload, 0, payload.Length);
            switch (report[0])
            {
                case 0x00: break;
                case 0x01:
                    // Only a firmware-2 sounder knows the identification command.
                    if (settings["firmware"] != "2") answer[1] = 0xFF;
                    else Array.Copy(Encoding.ASCII.GetBytes("SND2"), 0, answer, 4, 4);
                    break;
                case 0x02:
                    if (Encoding.ASCII.GetString(report, 4, 4) == "GCFG") Info().CopyTo(answer, 4);
                    else answer[1] = 0xFE;
                    break;
                case 0x03:
                    // Keyed struct: key in the first 4 payload bytes, the data after it.
                    WriteAt("system.bin", report[1] * 56, payload, 4);
                    break;
                case 0x05:
                    WriteAt("system.bin", report[1] * 60, payload, 0);
                    break;
                case 0x06:
                    using (FileStream memory = new FileStream(Path.Combine(DevicePath, "memory.bin"), loading ? FileMode.Append : FileMode.Create))
                        memory.Write(payload, 0, payload.Length);
                    loading = true;
                    break;
                case 0x07:
                    loading = false;
                    break;
                case 0x10:
                    if (report[1] == 0) Info().CopyTo(answer, 4);
                    break;
                default:
                    answer[1] = 0xFE;
                    break;
            }
            answers.Enqueue(answer);
            return true;
        }

        public HidDeviceData Read()
        {
            if (!IsOpen || answers.Count == 0) return new HidDeviceData(new byte[0], HidDeviceData.ReadStatus.NoDataRead);
            return new HidDeviceData(answers.Dequeue(), HidDeviceData.ReadStatus.Success);
        }

        private void WriteAt(string file, int position, byte[] payload, int skip)
        {
            if (payload.Length <= skip) return;
            using (FileStream stream = new FileStream(Path.Combine(DevicePath, file), FileMode.OpenOrCreate))
            {
                stream.Position = position;
                stream.Write(payload, skip, payload.Length - skip);
            }
        }

        /// <summary>UID, version, number of files, device ID, total audio bytes (4, little endian).</summary>
        private byte[] Info()
        {
            int files = 0;
            long total = 0;
            string memory = Path.Combine(DevicePath, "memory.bin");
            if (File.Exists(memory))
            {
                byte[] head = new byte[4096];
                int read;
                using (FileStream stream = File.OpenRead(memory)) read = stream.Read(head, 0, head.Length);
                string[] records = Encoding.ASCII.GetString(head, 0, read).Split(new[] { "\r\n" }, StringSplitOptions.None);
                foreach (string record in records)
                {
                    if (record.StartsWith("#Nf") && record.Length >= 5) files = Convert.ToInt32(record.Substring(3, 2), 16);
                    else if (record.StartsWith("#F") && record.Length >= 9) total += Convert.ToInt64(record.Substring(3, 6), 16);
                    else if (!record.StartsWith("#")) break;
                }
            }
            byte[] info = new byte[8];
            info[0] = (byte)Hex("uid");
            info[1] = (byte)Hex("version");
            info[2] = (byte)files;
            info[3] = (byte)Convert.ToInt32(settings["id"]);
            BitConverter.GetBytes((int)total).CopyTo(info, 4);
            return info;
        }
    }
}
