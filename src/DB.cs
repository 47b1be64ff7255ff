namespace CalneTia
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Xml.Serialization;

    /// <summary>
    /// A project: its languages of each family, saved and opened as XML. The plugged sounders
    /// are listed here too, but are not saved.
    /// </summary>
    public class DB
    {
        public string WorkspacePath = "";
        // Language is 1-based.
        public byte Language = 1;
        public byte nLanguage = 1;
        public SounderConfig[] ConvLanguages = new SounderConfig[0];
        public SounderConfig[] AddLanguages = new SounderConfig[0];
        [XmlIgnore]
        public USBDevice[] PluggedSounders = new USBDevice[0];

        public void AddConvLanguage(SounderConfig config) { ConvLanguages = Append(ConvLanguages, config); }
        public void AddAddLanguage(SounderConfig config) { AddLanguages = Append(AddLanguages, config); }
        public void ClearConvLanguages() { ConvLanguages = new SounderConfig[0]; }
        public void ClearAddLanguages() { AddLanguages = new SounderConfig[0]; }
        public void AddSounder(USBDevice sounder) { PluggedSounders = Append(PluggedSounders, sounder); }
        public void ClearPluggedSounders() { PluggedSounders = new USBDevice[0]; }

        public void Save(string path)
        {
            using (StreamWriter writer = new StreamWriter(path))
            {
                new XmlSerializer(typeof(DB)).Serialize(writer, this);
            }
        }

        public static DB Open(string path)
        {
            using (StreamReader reader = new StreamReader(path))
            {
                return (DB)new XmlSerializer(typeof(DB)).Deserialize(reader);
            }
        }

        private static T[] Append<T>(T[] items, T item)
        {
            T[] result = new T[items.Length + 1];
            items.CopyTo(result, 0);
            result[items.Length] = item;
            return result;
        }

        /// <summary>The messages of one language of one family.</summary>
        public class SounderConfig
        {
            public string LanguageName = "Language";
            public SoundItem[] Files = new SoundItem[0];
            public long MinMemSize = 0x80000000;
            public long TotalSize;
            public long TotalLength;

            public void AddSoundFile(SoundItem item) { Files = Append(Files, item); }

            public void RemoveSoundFile(SoundItem item)
            {
                int index = Array.IndexOf(Files, item);
                if (index < 0) return;
                SoundItem[] result = new SoundItem[Files.Length - 1];
                Array.Copy(Files, 0, result, 0, index);
                Array.Copy(Files, index + 1, result, index, Files.Length - index - 1);
                Files = result;
            }

            public void ClearFiles() { Files = new SoundItem[0]; }

            /// <summary>One message. Paths are relative to the family's System folder.</summary>
            public class SoundItem
            {
                public string FileType = "";
                public string inputFilePath = "";
                public string encodedFilePath = "";
                public string decodedFilePath = "";
                public long inputFileSize;
                public long encodedFileSize;
                public long decodedFileSize;
                public bool Encoded;
                public bool PlayTone;
                // Index of the Repeat combo: "1", "2", "3", infinite.
                public short Repeat;
                public byte ConfigByte1;
                public byte ConfigByte2;
                public bool isToneMessage;
                public bool isSilenceSound;
                public string callCode = "";

                public SoundItem() { }

                public SoundItem(string FileType) { this.FileType = FileType; }

                /// <summary>Forgets the message's files; its type and repeat stay.</summary>
                public void Clean()
                {
                    inputFilePath = "";
                    encodedFilePath = "";
                    decodedFilePath = "";
                    inputFileSize = 0;
                    encodedFileSize = 0;
                    decodedFileSize = 0;
                    Encoded = false;
                    PlayTone = false;
                }
            }
        }

        /// <summary>A plugged sounder, described by the info struct that it answers.</summary>
        public class USBDevice
        {
            public enum StructId : byte { SysConf = 0x10 }

            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct InfoStruct
            {
                public byte UID;
                public byte Version;
                public byte NFiles;
                public byte DeviceID;
                public int TotalAudio;
            }

            public bool DeviceCheck;
            public string USBPath;
            public string USBVID;
            public string USBPID;
            public string USBDeviceID;
            public string DeviceUID;
            public string DeviceVersion;
            public string DeviceNFiles;
            public string DeviceTotalAudio;

            /// <summary>Odd UIDs are Conventional sounders, even ones Addressable.</summary>
            public string DeviceClass
            {
                get { return (Convert.ToInt32(DeviceUID, 16) & 1) == 1 ? "Conventional" : "Addressable"; }
            }

            public USBDevice(bool check, string path, string vid, string pid, string deviceId, ref byte[] info, int length, short index, ProgramData programData)
            {
                InfoStruct parsed = (InfoStruct)StartForm.RawDeserialize(info, 0, typeof(InfoStruct));
                DeviceCheck = check;
                USBPath = path;
                USBVID = vid;
                USBPID = pid;
                DeviceUID = parsed.UID.ToString("x2");
                DeviceVersion = parsed.Version.ToString("x2");
                DeviceNFiles = parsed.NFiles.ToString();
                DeviceTotalAudio = parsed.TotalAudio.ToString();
                USBDeviceID = parsed.DeviceID != 0 ? parsed.DeviceID.ToString() : deviceId;
            }
        }
    }
}
