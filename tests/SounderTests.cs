/*
 * Tests the sounder side: finding plugged sounders, checking them, loading configuration and
 * sounds into them, and generating an Intel HEX file. It also tests the static helpers that read a
 * device's info bytes and write the configuration text. Ui.Sounders makes folders that the program
 * reads as a conventional and an addressable sounder. Calling timer1_Tick, which the form's timer
 * would otherwise raise, reads them into MainDB.PluggedSounders and the device grids. The
 * configuration text is a list of "#" lines: #Vr with a version, #St, #Id, #Nf with the number of
 * files in hex, then one #F record per message.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace CalneTia.Tests
{
    public class SounderTests
    {
        /// <summary>
        /// Plugged sounders as MainDB holds them after a timer tick.
        /// </summary>
        private static DB.USBDevice[] Plugged { get { return Ui.Static<DB>("MainDB").PluggedSounders; } }

        [Fact]
        public void DeviceListShowsBothSoundersAndEachFamilyGridItsOwn()
        {
            string sounders = Ui.Sounders();
            using (StartForm form = Ui.Start(sounders))
            {
                Ui.Call(form, "timer1_Tick", null, EventArgs.Empty);
                DataGridView list = Ui.Get<DataGridView>(form, "dataGridViewPlugged");
                Assert.Equal(2, list.Rows.Count);
                DataGridViewRow conventional = list.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[0].Value == "1");
                // The device row holds the ID, the family name, the file count and duration (0 and
                // "00:00" while the sounder is empty), "02", the sounder's folder and the checked
                // flag.
                Assert.Equal(new object[] { "1", "Conventional sounder", "0", "00:00", "02", Path.Combine(sounders, "conventional"), true },
                    conventional.Cells.Cast<DataGridViewCell>().Take(7).Select(c => c.Value));
                // Each family's grid lists only its own sounder: ID 1 on the conventional grid, ID
                // 2 on the addressable grid.
                Assert.Equal("1", Ui.Get<DataGridView>(form, "USBDataGridView_Conv")[0, 0].Value);
                Assert.Equal("2", Ui.Get<DataGridView>(form, "USBDataGridView_Add")[0, 0].Value);
                Assert.True(Ui.Get<Button>(form, "buttonLoadAdd").Enabled);
            }
            using (StartForm form = Ui.Start(""))
            {
                Ui.Call(form, "timer1_Tick", null, EventArgs.Empty);
                // With no sounders the list is empty and the load button is disabled.
                Assert.Equal(0, Ui.Get<DataGridView>(form, "dataGridViewPlugged").Rows.Count);
                Assert.False(Ui.Get<Button>(form, "buttonLoadConv").Enabled);
            }
        }

        [Fact]
        public void UncheckedSounderStaysUncheckedAcrossRefreshes()
        {
            using (StartForm form = Ui.Start(Ui.Sounders()))
            {
                Ui.Call(form, "timer1_Tick", null, EventArgs.Empty);
                // A click on column 1 of the first conventional device row unchecks that sounder.
                Ui.Click(form, "USBDataGridView_Conv", "uSB_DevicesDataGridView_Conv_CellContentClick", 1, 0);
                Ui.Call(form, "timer1_Tick", null, EventArgs.Empty);
                Ui.Call(form, "LoadUSB_DB");
                // The unchecked state must survive a refresh, a reload of the USB database and
                // another refresh, and only for the sounder that was unchecked.
                Ui.Call(form, "timer1_Tick", null, EventArgs.Empty);
                Assert.False(Plugged.Single(d => d.DeviceClass == "Conventional").DeviceCheck);
                Assert.True(Plugged.Single(d => d.DeviceClass == "Addressable").DeviceCheck);
                Assert.Equal(false, Ui.Get<DataGridView>(form, "USBDataGridView_Conv")[1, 0].Value);
            }
        }

        [Fact]
        public void LoadWritesTheConfigAndSoundsIntoTheCheckedSounders()
        {
            string sounders = Ui.Sounders("0a");
            using (StartForm form = Ui.Start(sounders))
            {
                Ui.Call(form, "timer1_Tick", null, EventArgs.Empty);
                string wav = Ui.Wav(Path.Combine(Ui.Folder(), "fire.wav"), 1);
                Ui.Import(form, 1, wav);
                Ui.Call(form, "buttonLoadConv_Click", null, EventArgs.Empty);
                byte[] memory = File.ReadAllBytes(Path.Combine(sounders, "conventional", "memory.bin"));
                string config = File.ReadAllText(Ui.Get<StartForm.Conventional>(typeof(StartForm), "Conv").ConvWorkplacePath + "configOUT1.cfg");
                // memory.bin begins with the configuration text: version 0a, St ff, ID 01 and 0f,
                // that is 15, files.
                Assert.StartsWith("#Vr0a\r\n#Stff\r\n#Id01\r\n#Nf0f\r\n", Encoding.ASCII.GetString(memory));
                // After the configuration text comes the one-second message as a 16044-byte WAV
                // file, header included.
                Assert.Equal(config.Length + 16044, memory.Length);
                Assert.True(File.Exists(Path.Combine(sounders, "addressable", "system.bin")));
                // The addressable sounder gets a system.bin but no memory.bin.
                Assert.False(File.Exists(Path.Combine(sounders, "addressable", "memory.bin")));
                DataGridViewRow row = Ui.Get<DataGridView>(form, "dataGridViewPlugged").Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[0].Value == "1");
                // The refreshed device row shows the 15 files and the one second that were loaded.
                Assert.Equal("15", row.Cells[2].Value);
                Assert.Equal("00:01", row.Cells[3].Value);
                // The button text is back to "Load" once loading ends.
                Assert.Equal("Load", Ui.Get<Button>(form, "buttonLoadConv").Text);
            }
        }

        [Fact]
        public void LoadStopsWithAMessageWhenNothingFitsOrIsChecked()
        {
            using (StartForm form = Ui.Start(Ui.Sounders("0a", "01")))
            {
                Ui.Call(form, "timer1_Tick", null, EventArgs.Empty);
                Ui.Import(form, 1, Ui.Wav(Path.Combine(Ui.Folder(), "long.wav"), 40));
                Ui.Call(form, "buttonLoadConv_Click", null, EventArgs.Empty);
                // 40 s as PCM is 640000 bytes, past the 500 KBytes the message names. The load
                // stops and the device timer is running again.
                Assert.Contains("exceed the sounder memory of 500 KBytes", string.Join("|", Ui.Messages));
                Assert.True(Ui.Get<Timer>(form, "timer1").Enabled);
                // Unchecking the only addressable sounder leaves no sounder to load into.
                Ui.Click(form, "USBDataGridView_Add", "USBDataGridView_Add_CellContentClick", 1, 0);
                Ui.Call(form, "buttonLoadAdd_Click", null, EventArgs.Empty);
                Assert.Contains("Check at least one", string.Join("|", Ui.Messages));
                // After both refusals the conventional load button is usable again, and the
                // addressable one reads "Load".
                Assert.True(Ui.Get<Button>(form, "buttonLoadConv").Enabled);
                Assert.Equal("Load", Ui.Get<Button>(form, "buttonLoadAdd").Text);
            }
        }

        [Fact]
        public void GenerateINH32WritesTheConfigAndAnIntelHexFile()
        {
            string hex = Path.Combine(Ui.Folder(), "sounder.hex");
            using (StartForm form = Ui.Start())
            {
                Ui.Import(form, 1, Ui.Wav(Path.Combine(Ui.Folder(), "fire.wav"), 1));
                Ui.Answer(f =>
                {
                    // The dialog's first text box takes the output path before OK is clicked.
                    Ui.Controls(f).OfType<TextBox>().First().Text = hex;
                    Ui.Controls(f).OfType<Button>().First(b => b.Text == "OK").PerformClick();
                });
                Ui.Call(form, "generateINH32ToolStripMenuItem_Click", null, EventArgs.Empty);
                string[] lines = File.ReadAllLines(hex);
                // In Intel HEX, the first record, type 04 (extended linear address), sets the
                // upper address to 0. Data records of 32 bytes (type 00) follow from address 0,
                // and the file ends with the type 01 end-of-file record.
                Assert.Equal(":020000040000fa", lines[0]);
                Assert.StartsWith(":20000000235672303", lines[1]);
                Assert.Equal(":00000001FF", lines.Last());
                Assert.True(File.Exists(Ui.Get<StartForm.Conventional>(typeof(StartForm), "Conv").ConvWorkplacePath + "configOUT_HEX.cfg"));
            }
        }

        [Fact]
        public void InfoStructGivesTheSounderAndItsFamily()
        {
            // Bytes 4 and 5, read low byte first, give 0x7D00 = 32000, the total audio.
            byte[] info = { 3, 2, 5, 7, 0x00, 0x7D, 0, 0 };
            DB.USBDevice conventional = new DB.USBDevice(true, "p", "v", "d", "0", ref info, info.Length, 0, new ProgramData());
            Assert.Equal(new[] { "03", "02", "5", "7", "32000", "Conventional" },
                new[] { conventional.DeviceUID, conventional.DeviceVersion, conventional.DeviceNFiles, conventional.USBDeviceID, conventional.DeviceTotalAudio, conventional.DeviceClass });
            info[0] = 4;
            info[3] = 0;
            DB.USBDevice addressable = new DB.USBDevice(false, "p", "v", "d", "0", ref info, info.Length, 0, new ProgramData());
            // With the first byte 4 instead of 3 and the fourth byte 0, the device is read as
            // addressable with ID 0.
            Assert.Equal("Addressable", addressable.DeviceClass);
            Assert.Equal("0", addressable.USBDeviceID);
        }

        [Fact]
        public void ConfigFileHasOneRecordAMessage()
        {
            string file = Path.Combine(Ui.Folder(), "config.cfg");
            ArrayList items = new ArrayList
            {
                new DB.SounderConfig.SoundItem("Tone") { inputFileSize = 48000, ConfigByte1 = 1 },
                new DB.SounderConfig.SoundItem("Alarm") { inputFileSize = 48000, encodedFileSize = 12000, Encoded = true, ConfigByte1 = 3, ConfigByte2 = 2 }
            };
            Ui.Call(typeof(StartForm), "RecordConfigFile", file, "02", 255, "01", 2, items);
            // The header has version 02, 255 as ff, ID 01 and two files. Each #F record is the
            // index, the size in six hex digits, then ConfigByte1 and ConfigByte2. 48000 is
            // 00bb80, and the encoded item uses its encoded size, 12000, which is 002ee0.
            Assert.Equal("#Vr02\r\n#Stff\r\n#Id01\r\n#Nf02\r\n#F000bb8010\r\n#F1002ee032\r\n", File.ReadAllText(file));
            // Writing the records also sets the item's callCode, here "1", its index in the list.
            Assert.Equal("1", ((DB.SounderConfig.SoundItem)items[1]).callCode);
        }

        [Fact]
        public void HexRecordsCrossA64KiBPageWithValidChecksums()
        {
            string file = Path.Combine(Ui.Folder(), "page.hex");
            byte[] data = Enumerable.Range(0, 96).Select(i => (byte)i).ToArray();
            using (StartForm form = Ui.Start())
            using (FileStream stream = File.Create(file))
            {
                FileStream output = stream;
                // The start address 0xFFC0 with 96 bytes means the data runs from 0xFFC0 to
                // 0x1001F, crossing the 64 KiB boundary at 0x10000.
                object[] args = { 0xFFC0L, data, 96L, output };
                // fill_file is a private instance method, so it is called through reflection; it
                // returns the number of bytes written, 96.
                Assert.Equal(96L, typeof(StartForm).GetMethod("fill_file", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(form, args));
            }
            string[] lines = File.ReadAllLines(file);
            // Two records fill 0xFFC0 to 0xFFFF. An address record then selects page 1, and the
            // last 32 bytes start at 0000 within it. Data lines are compared only on their first 9
            // characters: colon, count, address and type.
            Assert.Equal(new[] { ":020000040000fa", ":20ffc000", ":20ffe000", ":020000040001f9", ":20000000" },
                lines.Select(l => l.StartsWith(":02") ? l : l.Substring(0, 9)));
            foreach (string line in lines)
            {
                byte[] bytes = Enumerable.Range(0, (line.Length - 1) / 2).Select(i => Convert.ToByte(line.Substring(1 + 2 * i, 2), 16)).ToArray();
                // Intel HEX requires that all bytes of a record, checksum included, sum to 0
                // modulo 256.
                Assert.Equal(0, bytes.Sum(b => b) & 0xFF);
            }
        }
    }
}
