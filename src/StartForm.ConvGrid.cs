/*
 * Loads addressable sounders over USB and builds the conventional audio grid with its language
 * tabs, tooltips and capacity bar. buttonLoadAdd_Click first sends each plugged device a 256-byte
 * system-information block. It then writes a config file for each checked addressable device and
 * runs a LOADER for it on its own thread, pumping messages until every thread ends.
 * LoadConvInitDataToGrid prepares the conventional workspace folder and the grid rows, then calls
 * UpdateConvUI to localise the grid and TotalConvCount to refresh the capacity bar. Row actions
 * (AddConvRow, CleanConvRow, DeletedConvRow) and UpdateConvFile keep StartForm.ConvConfig.Files
 * and the grid rows aligned by index, sharing the static StartForm.Conv, StartForm.Add and
 * StartForm.MainDB state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace CalneTia {
    public partial class StartForm : Form {
        /// <summary>
        /// The timer, the button and StartForm.Add.AllowUpdates stay off for the whole load, and
        /// each of the three exits turns them back on. Phase one loops over every plugged device,
        /// checked or not: it checks memory and sends the system block. Phase two starts one loader
        /// thread per checked addressable device and waits for all of them.
        /// </summary>
        private void buttonLoadAdd_Click(object sender, EventArgs e) {
            byte block = 0;
            var systemBuffer = new byte[256];
            this.timer1.Enabled = false;
            this.buttonLoadAdd.Enabled = false;
            StartForm.Add.AllowUpdates = false;
            this.buttonLoadAdd.Text = this.m_ResourceManager.GetString("ButtonLoading");
            // A language index of 0 or above the language count resets both values to 1, so the
            // serialised block never carries an out-of-range index.
            if (this.SystemInformation.Language == 0 || this.SystemInformation.Language > this.SystemInformation.nLanguages) {
                this.SystemInformation.Language = 1;
                this.SystemInformation.nLanguages = 1;
            }

            {
                // For each device, the memory check runs before its block is sent. If a later
                // device fails the check, the devices before it have already been sent their block
                // when the method returns.
                for (int deviceIndex = 0;
                    deviceIndex < StartForm.MainDB.PluggedSounders.Length;
                    ++deviceIndex) {
                    for (int index = 0;
                        index < StartForm.VersionsDB.VersionTable.Length;
                        ++index) {
                        // DeviceVersion is parsed as base 16, and the table is 1-based by version,
                        // so entry 0 describes version 1. The load stops when that version's
                        // Memory is at or below the total size. Memory is divided by 1000 for
                        // display, so 4000000 shows as "4000 KBytes".
                        if (Convert.ToInt32(StartForm.MainDB.PluggedSounders[deviceIndex].DeviceVersion, 16).Equals(index + 1) &&
                            StartForm.VersionsDB.VersionTable[index].Memory <= StartForm.AddConfig.TotalSize) {
                            MessageBox.Show(this.m_ResourceManager.GetString("DeviceID") + " " + StartForm.MainDB.PluggedSounders[deviceIndex].USBDeviceID.ToString() + " " + this.m_ResourceManager.GetString("MemoryExceeded") + " " + (StartForm.VersionsDB.VersionTable[index].Memory / 1000L).ToString() + " KBytes", this.m_ResourceManager.GetString("Attention"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            this.buttonLoadAdd.Text = this.m_ResourceManager.GetString("ButtonLoad");
                            this.buttonLoadAdd.Enabled = true;
                            StartForm.Add.AllowUpdates = true;
                            this.timer1.Enabled = true;
                            return;
                        }
                    }

                    // The serialised SystemInformation is copied into a fixed 256-byte buffer,
                    // padded with 0xFF or cut off at 256. For example, a 100-byte struct fills
                    // bytes 0 to 99, and bytes 100 to 255 become 255.
                    byte[] systemInfo = StartForm.RawSerialize(this.SystemInformation);
                    for (int n = 0; n < 256; ++n) {
                        systemBuffer[n] = n < systemInfo.Length ? systemInfo[n] : byte.MaxValue;
                    }

                    // block is passed by ref to Transmitt, so it is reset to 0 before each device.
                    block = 0;
                    var txBuffer = new byte[64];
                    var rxBuffer = new byte[64];
                    // key_len is passed as 4, together with the five-byte key array whose last
                    // byte stays 0.
                    var structKey = new byte[5];
                    byte key_len = 0;
                    byte destLength = 0;
                    byte srcLength = 0;
                    key_len = 4;
                    structKey[0] = Convert.ToByte('S');
                    structKey[1] = Convert.ToByte('S');
                    structKey[2] = Convert.ToByte('Y');
                    structKey[3] = Convert.ToByte('S');
                    // A dummy frame goes first, then an ID request. If GetID returns true, the
                    // block is sent as a keyed data struct. Otherwise it falls back to Transmitt
                    // with command 5 and the block counter.
                    StartForm.usbMainInterface.GFEProtocol_SendDummy(srcLength, ref txBuffer, destLength, ref rxBuffer, deviceIndex);
                    if (StartForm.usbMainInterface.GFEProtocol_GetID(srcLength, ref txBuffer, destLength, ref rxBuffer, deviceIndex))
                        StartForm.usbMainInterface.GFEProtocol_SendDataStruct(ref systemBuffer, systemBuffer.Length, ref structKey, key_len, deviceIndex);
                    else
                        StartForm.usbMainInterface.Transmitt(5, ref block, ref systemBuffer, systemBuffer.Length, deviceIndex);
                    // Pumps UI messages between devices so the form keeps repainting during a
                    // multi-device send.
                    Application.DoEvents();
                }
            }

            Thread.Sleep(20);
            // Loader threads left from an earlier load are aborted and joined, so none are still
            // running when the list is replaced.
            if (StartForm.Add.Threads != null && StartForm.Add.Threads.Count > 0) {
                foreach (Thread thread in StartForm.Add.Threads) {
                    thread.Abort();
                    thread.Join();
                }

                StartForm.Add.Threads.Clear();
            }

            if (StartForm.Add.Threads != null) {
                foreach (Thread thread in StartForm.Add.Threads)
                    thread.Abort();
            }

            // A fresh list: index below counts the threads started and is also each new thread's
            // position in this list.
            StartForm.Add.Threads = new ArrayList();
            // Playback is stopped before any upload starts.
            if (!StartForm.MainPlayer.isStopAll)
                StartForm.MainPlayer.stopAll();
            {
                int index = 0;
                foreach (DB.USBDevice pluggedSounder in StartForm.MainDB.PluggedSounders) {
                    // Only devices that are both checked and of class "Addressable" get a config
                    // file and a loader thread. The config file is written before the thread
                    // starts, and the thread inherits this thread's UI culture so the LOADER
                    // window uses the same language.
                    if (pluggedSounder.DeviceCheck && pluggedSounder.DeviceClass == "Addressable") {
                        this.LoadAddConfigFile(pluggedSounder.DeviceVersion, pluggedSounder.DeviceUID,
                            pluggedSounder.USBDeviceID);
                        StartForm.Add.Threads.Add(new Thread(new ParameterizedThreadStart(StartForm.RunAddThread)));
                        ((Thread) StartForm.Add.Threads[index]).CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
                        ((Thread) StartForm.Add.Threads[index]).Start(new LOADER(pluggedSounder, StartForm.MainDB.AddLanguages, StartForm.Add.AddWorkplacePath));
                        ++index;
                    }
                }

                // No matching devices: the UI is restored and the method returns, although the
                // system blocks from phase one have already been sent.
                if (index == 0) {
                    MessageBox.Show(this.m_ResourceManager.GetString("SelectDevices"), this.m_ResourceManager.GetString("Attention"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    this.buttonLoadAdd.Text = this.m_ResourceManager.GetString("ButtonLoad");
                    this.buttonLoadAdd.Enabled = true;
                    StartForm.Add.AllowUpdates = true;
                    this.timer1.Enabled = true;
                    return;
                }

                // Busy-waits on each thread while pumping messages, so the handler does not return
                // until every loader has finished, yet the form stays responsive.
                foreach (var thread in StartForm.Add.Threads) {
                    while (((Thread) thread).IsAlive)
                        Application.DoEvents();
                }

                // After all loaders end, the list is emptied, the USB views are refreshed, and the
                // timer is turned on last.
                StartForm.Add.Threads.Clear();
                this.buttonLoadAdd.Text = this.m_ResourceManager.GetString("ButtonLoad");
                this.buttonLoadAdd.Enabled = true;
                StartForm.Add.AllowUpdates = true;
                this.UpdateAddUSB();
                this.LoadUSB_DB();
                this.timer1.Enabled = true;
            }
        }

        /// <summary>
        /// Runs on a loader thread: it shows the LOADER form, runs its upload, then pumps this
        /// thread's messages until the form is disposed. Only then does the thread end and the wait
        /// loop in buttonLoadAdd_Click move on.
        /// </summary>
        private static void RunAddThread(object obj) {
            ((LOADER) obj).Show();
            ((LOADER) obj).Upload();
            while (!((LOADER) obj).IsDisposed) {
                Application.DoEvents();
            }
        }

        /// <summary>
        /// All languages' sound items are flattened into one list in language order, so Count ends
        /// equal to files.Count. Because SoundItem is a reference type (the compound assignments
        /// through casts compile), the config bits below are changed on the items in MainDB
        /// themselves.
        /// </summary>
        private void LoadAddConfigFile(string _Version, string _UID, string USB_UID) {
            var files = new ArrayList();
            int Count = 0;
            foreach (DB.SounderConfig mainDbAddLanguage in StartForm.MainDB.AddLanguages) {
                foreach (DB.SounderConfig.SoundItem file in mainDbAddLanguage.Files) {
                    files.Add(file);
                }

                Count += mainDbAddLanguage.Files.Length;
            }

            {
                for (int index = 0; index < Count; ++index) {
                    // ConfigByte2 bit 1 (value 2) mirrors Encoded and bit 0 (value 1) mirrors
                    // PlayTone. ConfigByte1 keeps its upper six bits and stores Repeat & 3 in the
                    // low two. For example, ConfigByte1 0xFF with Repeat 2 becomes 0xFC | 2 =
                    // 0xFE, and Repeat 5 is stored as 1.
                    if (((DB.SounderConfig.SoundItem) files[index]).Encoded)
                        ((DB.SounderConfig.SoundItem) files[index]).ConfigByte2 |= 2;
                    else
                        ((DB.SounderConfig.SoundItem) files[index]).ConfigByte2 &= 253;
                    if (((DB.SounderConfig.SoundItem) files[index]).PlayTone)
                        ((DB.SounderConfig.SoundItem) files[index]).ConfigByte2 |= 1;
                    else
                        ((DB.SounderConfig.SoundItem) files[index]).ConfigByte2 &= 254;
                    ((DB.SounderConfig.SoundItem) files[index]).ConfigByte1 &= 252;
                    ((DB.SounderConfig.SoundItem) files[index]).ConfigByte1 |=
                        (byte) (((DB.SounderConfig.SoundItem) files[index]).Repeat & 3);
                }

                // One config file per device, named from its USB ID, e.g. "configOUT" + "7" +
                // ".cfg" in the addressable workspace folder.
                string fileName = StartForm.Add.AddWorkplacePath + "configOUT" + USB_UID + ".cfg";
                StartForm.RecordConfigFile(fileName, _Version, byte.MaxValue, _UID, files.Count, files);
            }
        }

        private void tabControlAdd_MouseClick(object sender, MouseEventArgs e) {
            // Only right clicks are handled. The tab under the cursor becomes selectedLanguage
            // with type "Addressable" before the language context menu opens at the cursor.
            if (!e.Button.Equals(MouseButtons.Right))
                return;
            for (int index = 0; index < this.tabControlAdd.TabCount; ++index) {
                if (this.tabControlAdd.GetTabRect(index).Contains(e.Location)) {
                    this.selectedLanguage = index;
                    selectedType = "Addressable";
                    this.contextMenuStripLanguage.Show(Control.MousePosition);
                }
            }
        }

        /// <summary>
        /// Rebuilds the Settings menu with one entry per culture in LanguagesArray, shown by its
        /// native name, and puts the check image on the culture matching the current UI culture. If
        /// no culture matches and the list is not empty, the first entry gets the check instead.
        /// </summary>
        private void updateSelectedLanguage() {
            int index = 0;
            bool currentFound = false;
            this.SettingsToolStripMenuItem.DropDownItems.Clear();
            this.LanguagetoolStripComboBox1.Items.Clear();
            foreach (CultureInfo cultureInfo in this.LanguagesArray) {
                this.SettingsToolStripMenuItem.DropDownItems.Add(cultureInfo.NativeName);
                if (Thread.CurrentThread.CurrentUICulture.Name.Equals(cultureInfo.Name)) {
                    this.SettingsToolStripMenuItem.DropDownItems[index].Image = Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream("CalneTia.Resources.check.png"));
                    currentFound = true;
                } else
                    this.SettingsToolStripMenuItem.DropDownItems[index].Image = null;
                ++index;
            }

            if (index > 0 && index.Equals(this.LanguagesArray.Count) && !currentFound)
                this.SettingsToolStripMenuItem.DropDownItems[0].Image = Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream("CalneTia.Resources.check.png"));
        }

        /// <summary>
        /// Each subfolder of the startup folder that holds App.resources.dll is taken as a culture
        /// named by the folder, e.g. a folder "fr" adds French. Names that are not valid cultures
        /// make the CultureInfo constructor throw and are skipped by the empty catch, and cultures
        /// already in the list are not added twice.
        /// </summary>
        private void LoadLanguages() {
            string resourceFile = "App.resources.dll";
            this.LanguagesArray.Clear();
            DirectoryInfo directoryInfo =
                new DirectoryInfo(Application.StartupPath);
            foreach (
                DirectoryInfo directory in
                    directoryInfo.GetDirectories()) {
                if (File.Exists(directory.FullName + "\\" + resourceFile)) {
                    try {
                        CultureInfo cultureInfo = new CultureInfo(directory.Name);
                        bool loaded = false;
                        foreach (CultureInfo loadedCulture in this.LanguagesArray) {
                            if (loadedCulture.Equals(cultureInfo)) {
                                loaded = true;
                            }
                        }

                        if (!loaded)
                            this.LanguagesArray.Add(cultureInfo);
                    } catch {
                    }
                }
            }

            this.updateSelectedLanguage();
        }

        public void LoadConvInitDataToGrid() {
            // The workspace file name loses its last four characters and gains a "_" prefix. For
            // example, "site.cal" gives the folder "_site" next to it, under which
            // ConventionalConfig\System is created and stored as the conventional workspace path.
            DirectoryInfo directoryInfo =
                new DirectoryInfo(
                    new FileInfo(StartForm.MainDB.WorkspacePath).DirectoryName + "\\_" +
                    new FileInfo(StartForm.MainDB.WorkspacePath).Name.Remove(
                        new FileInfo(StartForm.MainDB.WorkspacePath).Name.Length - 4));
            directoryInfo.CreateSubdirectory("ConventionalConfig\\System");
            StartForm.Conv.ConvWorkplacePath = new FileInfo(StartForm.MainDB.WorkspacePath).DirectoryName + "\\_" + new FileInfo(StartForm.MainDB.WorkspacePath).Name.Remove(new FileInfo(StartForm.MainDB.WorkspacePath).Name.Length - 4) + "\\ConventionalConfig\\System\\";
            StartForm.Conv.CheckedDevices = -1;
            foreach (DB.SounderConfig mainDbConvLanguage in StartForm.MainDB.ConvLanguages) {
                // A language with fewer than three files gets Tone, ConvAlarm and ConvPreAlarm
                // appended. Tone is a non-encoded tone message with path "DEFAULT". A language
                // that already had one or two files ends with four or five.
                if (mainDbConvLanguage.Files.Length < 3) {
                    DB.SounderConfig.SoundItem soundItem = new DB.SounderConfig.SoundItem("Tone");
                    soundItem.Encoded = false;
                    soundItem.isToneMessage = true;
                    soundItem.inputFilePath = "DEFAULT";
                    mainDbConvLanguage.AddSoundFile(soundItem);
                    soundItem = new DB.SounderConfig.SoundItem("ConvAlarm");
                    mainDbConvLanguage.AddSoundFile(soundItem);
                    soundItem = new DB.SounderConfig.SoundItem("ConvPreAlarm");
                    mainDbConvLanguage.AddSoundFile(soundItem);
                }
            }

            // The first three rows are the fixed entries and are labelled from their localised
            // FileType. Row 0 is forced to a non-encoded tone message. The code reads files[0] to
            // files[2] directly, so ConvConfig.Files must hold at least three items.
            DB.SounderConfig.SoundItem[] files = StartForm.ConvConfig.Files;
            files[0].Encoded = false;
            files[0].isToneMessage = true;
            this.uSBDeviceListDataSet_Conv.ConvDataGridTable.Clear();
            this.uSBDeviceListDataSet_Conv.ConvDataGridTable.AddConvDataGridTableRow(
                this.m_ResourceManager.GetString(files[0].FileType), "", "",
                false, false, "");
            this.uSBDeviceListDataSet_Conv.ConvDataGridTable.AddConvDataGridTableRow(
                this.m_ResourceManager.GetString(files[1].FileType), "", "",
                false, false, "");
            this.uSBDeviceListDataSet_Conv.ConvDataGridTable.AddConvDataGridTableRow(
                this.m_ResourceManager.GetString(files[2].FileType), "", "",
                false, false, "");
            {
                // Each extra file gets a row titled "DefaultAudio" plus the current row count, so
                // the fourth row shows number 3. If adding throws, the item's FileType is set to
                // "Generic_" and the same row is added again.
                for (int index = 3; index < files.Length; ++index) {
                    try {
                        this.uSBDeviceListDataSet_Conv.ConvDataGridTable.AddConvDataGridTableRow(
                            this.m_ResourceManager.GetString("DefaultAudio") + " " +
                            this.uSBDeviceListDataSet_Conv.ConvDataGridTable.Count.ToString(), "", "",
                            true, true, "");
                    } catch {
                        files[index].FileType = "Generic_";
                        this.uSBDeviceListDataSet_Conv.ConvDataGridTable.AddConvDataGridTableRow(
                            this.m_ResourceManager.GetString("DefaultAudio") + " " +
                            this.uSBDeviceListDataSet_Conv.ConvDataGridTable.Count.ToString(), "", "",
                            true, true, "");
                    }
                }

                // Localisation runs on the new rows before they are filled. AllowUpdates is
                // switched off here and this method does not switch it back on. Rows are filled by
                // index, so grid row n shows files[n].
                this.UpdateConvUI();
                StartForm.Conv.AllowUpdates = false;
                {
                    for (int index = 0; index < files.Length; ++index) {
                        this.FillConvDataGridRow(files[index], index);
                    }

                    this.TotalConvCount();
                }
            }
        }

        public void UpdateConvUI() {
            // The caller's AllowUpdates value is saved and restored only if it was true. EndEdit
            // commits any open cell edit before the cells are rewritten, and nothing below runs
            // when the grid is empty.
            bool allowUpdates = StartForm.Conv.AllowUpdates;
            StartForm.Conv.AllowUpdates = false;
            this.dataGridViewConv.EndEdit();
            if (this.dataGridViewConv.Rows.Count != 0) {
                // Tooltips are set on each column's CellTemplate, which the grid copies when it
                // creates new cells.
                this.dataGridViewConv.Columns[2].CellTemplate.ToolTipText = this.m_ResourceManager.GetString("ttImportFile");
                this.dataGridViewConv.Columns[3].CellTemplate.ToolTipText = this.m_ResourceManager.GetString("ttEditAudio");
                this.dataGridViewConv.Columns[5].CellTemplate.ToolTipText = this.m_ResourceManager.GetString("ttPlayTone");
                this.dataGridViewConv.Columns[6].CellTemplate.ToolTipText = this.m_ResourceManager.GetString("ttRepeatAudio");
                this.dataGridViewConv.Columns[7].CellTemplate.ToolTipText = this.m_ResourceManager.GetString("ttEncode");

                this.dataGridViewConv.Columns[0].HeaderText = this.m_ResourceManager.GetString("Type");
                this.dataGridViewConv.Columns[1].HeaderText = this.m_ResourceManager.GetString("File");

                // Row 0's file cell shows the localised "DEFAULT" text while the first file still
                // uses the built-in tone path.
                DataGridViewTextBoxCell viewTextBoxCell = (DataGridViewTextBoxCell) this.dataGridViewConv.Rows[0].Cells[1];
                if (StartForm.ConvConfig.Files.Length > 0 && StartForm.ConvConfig.Files[0].inputFilePath.Equals("DEFAULT"))
                    viewTextBoxCell.Value = this.m_ResourceManager.GetString("DEFAULT");
                this.dataGridViewConv.Columns[2].HeaderText = this.m_ResourceManager.GetString("Search");
                this.dataGridViewConv.Columns[3].HeaderText = this.m_ResourceManager.GetString("Record");
                this.dataGridViewConv.Columns[4].HeaderText = this.m_ResourceManager.GetString("Time");
                this.dataGridViewConv.Columns[5].HeaderText = this.m_ResourceManager.GetString("Playtone");
                this.dataGridViewConv.Columns[6].HeaderText = this.m_ResourceManager.GetString("Repeat");
                // Each repeat combo keeps the position of its current choice, is refilled with
                // "1", "2", "3" and the localised "Infinite", and gets the same position back.
                // After a language change, "Infinite" at index 3 becomes the new text at index 3.
                // With no value, or a value not in the list, the row decides: row 1 gets Infinite,
                // row 2 gets "2", and every other row gets "1".
                int repeatIndex = -1;
                for (int row = 0; row < this.dataGridViewConv.Rows.Count; ++row) {
                    DataGridViewComboBoxCell viewComboBoxCell = (DataGridViewComboBoxCell) this.dataGridViewConv.Rows[row].Cells[6];
                    repeatIndex = -1;
                    if (viewComboBoxCell.Value != null)
                        repeatIndex = viewComboBoxCell.Items.IndexOf(viewComboBoxCell.EditedFormattedValue);
                    viewComboBoxCell.Value = null;
                    viewComboBoxCell.Items.Clear();
                    viewComboBoxCell.Items.Add("1");
                    viewComboBoxCell.Items.Add("2");
                    viewComboBoxCell.Items.Add("3");
                    viewComboBoxCell.Items.Add(this.m_ResourceManager.GetString("Infinite"));
                    if (repeatIndex == -1)
                    {
                        switch (row)
                        {
                            case 0:
                                viewComboBoxCell.Value = viewComboBoxCell.Items[0];
                                continue;
                            case 1:
                                viewComboBoxCell.Value = viewComboBoxCell.Items[3];
                                continue;
                            case 2:
                                viewComboBoxCell.Value = viewComboBoxCell.Items[1];
                                continue;
                            default:
                                viewComboBoxCell.Value = viewComboBoxCell.Items[0];
                                continue;
                        }
                    }
                    else
                        viewComboBoxCell.Value = viewComboBoxCell.Items[repeatIndex];
                }

                // The bar's full width stands for 4,000,000 bytes, so the 500,000 mark sits at one
                // eighth of the width. labelPosition moves each mark 5 pixels left. With a width of
                // 400, the 500 mark is at Left + 45.
                int labelPosition = 5;
                this.labelConvMark500.Left = this.progressBarConvCapacity.Left + this.progressBarConvCapacity.Size.Width / 8 - labelPosition;
                // Each value label sits a third of its own width left of its mark, e.g. a 60-pixel
                // label starts 20 pixels left of the mark.
                this.labelConv500.Left = this.labelConvMark500.Left - this.labelConv500.Size.Width / 3;
                this.labelConvMark4M.Left = this.progressBarConvCapacity.Left + this.progressBarConvCapacity.Size.Width - labelPosition;
                this.labelConv4M.Left = this.labelConvMark4M.Left - this.labelConv4M.Size.Width / 3;
                this.dataGridViewConv.Columns[7].HeaderText = this.m_ResourceManager.GetString("Encoded");
                this.dataGridViewConv.Columns[8].HeaderText = this.m_ResourceManager.GetString("Total");

                // The play image is set on every row but the last one. Search and Record cells
                // have their values cleared.
                DataGridViewImageColumn viewImageColumn = (DataGridViewImageColumn) this.dataGridViewConv.Columns[9];
                viewImageColumn.HeaderText = this.m_ResourceManager.GetString("Play");
                Image image = Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream("CalneTia.Resources.playDataGrid.png"));
                viewImageColumn.DefaultCellStyle.NullValue = null;
                for (int row = 0; row < this.dataGridViewConv.Rows.Count - 1; ++row)
                {
                    ((DataGridViewImageCell) this.dataGridViewConv.Rows[row].Cells[9]).Value = image;
                    ((DataGridViewImageCell) this.dataGridViewConv.Rows[row].Cells[2]).Value = null;
                    ((DataGridViewImageCell) this.dataGridViewConv.Rows[row].Cells[3]).Value = null;
                }

                this.buttonLoadConv.Text = this.m_ResourceManager.GetString("ButtonLoad");
                // The three fixed rows always show their localised type names.
                this.dataGridViewConv[0, 0].Value = this.m_ResourceManager.GetString("Tone");
                this.dataGridViewConv[0, 1].Value = this.m_ResourceManager.GetString("ConvAlarm");
                this.dataGridViewConv[0, 2].Value = this.m_ResourceManager.GetString("ConvPreAlarm");
                this.toolStripMenuDelete.Text = this.m_ResourceManager.GetString("tsDelete");
                this.toolStripMenuEdit.Text = this.m_ResourceManager.GetString("tsEdit");
                this.toolStripMenuPlay.Text = this.m_ResourceManager.GetString("tsPlay");
                this.addToolStripMenuItem.Text = this.m_ResourceManager.GetString("tsAdd");
                this.toolStripMenuItemAddDelete.Text = this.m_ResourceManager.GetString("tsDelete");
                this.toolStripMenuItemAddEdit.Text = this.m_ResourceManager.GetString("tsEdit");
                this.toolStripMenuItemAddPlay.Text = this.m_ResourceManager.GetString("tsPlay");
                this.clearToolStripMenuItem.Text = this.m_ResourceManager.GetString("tsClear");
                this.clearAllToolStripMenuItem.Text = this.m_ResourceManager.GetString("tsClearAll");
                this.renameToolStripMenuItem.Text = this.m_ResourceManager.GetString("tsRename");
                this.labelCapConv.Text = this.m_ResourceManager.GetString("UsedSpace");
                this.labelConfigConv.Text = this.m_ResourceManager.GetString("labelConfig");
                this.labelDevicesConv.Text = this.m_ResourceManager.GetString("labelDevices");
                this.label2Conv.Text = this.m_ResourceManager.GetString("labelAll");
                // When MainDB.nLanguage differs from the tab count, the tabs are rebuilt as
                // MaximumLanguages placeholder pages and the last page is selected.
                if (StartForm.MainDB.nLanguage != this.tabControlConv.TabPages.Count) {
                    this.tabControlConv.TabPages.Clear();
                    for (int tab = 0; tab < this.MaximumLanguages; ++tab) {
                        this.tabControlConv.TabPages.Add("Language" + tab.ToString());
                        this.tabControlConv.TabPages[tab].BackColor = Color.White;
                    }

                    this.tabControlConv.SelectedIndex = this.MaximumLanguages - 1;
                }

                // A language still named "Language" gets the localised default name and a number
                // counting down from the tab count: with 4 tabs, tab 0 shows 4 and tab 3 shows 1.
                // Any other language shows its own name. There must be at least as many tab pages
                // as ConvLanguages.
                for (int tab = 0;
                    tab < StartForm.MainDB.ConvLanguages.Length;
                    ++tab) {
                    if (StartForm.MainDB.ConvLanguages[tab].LanguageName.Equals("Language")) {
                        if (tab < StartForm.MainDB.ConvLanguages.Length)
                        {
                            this.tabControlConv.TabPages[tab].Text = this.m_ResourceManager.GetString("DEFAULT_TAB_LANG_NAME") + " " + (this.tabControlConv.TabPages.Count - tab).ToString();
                        }
                    } else {
                        this.tabControlConv.TabPages[tab].Text = StartForm.MainDB.ConvLanguages[tab].LanguageName;
                    }
                }

                // MainDB.Language is 1-based, so language 1 names tab 0.
                this.checkBoxDefaultConv.Text = this.m_ResourceManager.GetString("defaultLanguage") + ": " + this.tabControlConv.TabPages[StartForm.MainDB.Language - 1].Text;
            }

            if (allowUpdates)
                StartForm.Conv.AllowUpdates = true;
        }

        /// <summary>
        /// Sums over every conventional language: size uses the encoded size for encoded items and
        /// the input size otherwise, while length always sums input sizes. The grand totals are
        /// then written into every language. Returns true when usage is 100% or less, false when it
        /// is over.
        /// </summary>
        private bool TotalConvCount() {
            long totalSize = 0L;
            long totalLength = 0L;
            foreach (DB.SounderConfig mainDbConvLanguage in StartForm.MainDB.ConvLanguages) {
                for (int index = 0; index < mainDbConvLanguage.Files.Length; ++index) {
                    if (mainDbConvLanguage.Files[index].Encoded)
                        totalSize += mainDbConvLanguage.Files[index].encodedFileSize;
                    else
                        totalSize += mainDbConvLanguage.Files[index].inputFileSize;
                    totalLength += mainDbConvLanguage.Files[index].inputFileSize;
                }
            }

            foreach (DB.SounderConfig mainDbConvLanguage in StartForm.MainDB.ConvLanguages) {
                mainDbConvLanguage.TotalSize = totalSize;
                mainDbConvLanguage.TotalLength = totalLength;
            }

            // The 500 and 4M marks are shown only when MinMemSize is at least
            // Constants.MaximumMemorySizeValue.
            if (StartForm.ConvConfig.MinMemSize < Constants.MaximumMemorySizeValue) {
                this.labelConvMark500.Hide();
                this.labelConv500.Hide();
                this.labelConvMark4M.Hide();
                this.labelConv4M.Hide();
            } else {
                this.labelConvMark500.Show();
                this.labelConv500.Show();
                this.labelConvMark4M.Show();
                this.labelConv4M.Show();
            }

            // The 500 label turns orange once the total passes 500,000 bytes.
            this.labelConv500.ForeColor = StartForm.ConvConfig.TotalSize <= 500000L ? Color.Black : Color.Orange;
            // Integer percentage, truncated. For example, a total of 3,400,000 against 4,000,000
            // gives 85, shown in orange. Up to 75 is black, 76 to 85 orange, and above 85 red.
            int percentage = (int) (StartForm.ConvConfig.TotalSize * 100L / StartForm.ConvConfig.MinMemSize);
            if (percentage <= 100) {
                this.progressBarConvCapacity.Value = percentage;
                this.labelConvPercent.ForeColor = this.progressBarConvCapacity.Value <= 85 ? (this.progressBarConvCapacity.Value <= 75 ? Color.Black : Color.Orange) : Color.Red;
                this.labelConvPercent.Text = StartForm.GetSizeString(StartForm.ConvConfig.TotalSize) + " - " + StartForm.GetLengthString(StartForm.ConvConfig.TotalLength) + " - " + this.progressBarConvCapacity.Value + "%";
                return true;
            }

            // Above 100%, the bar is held at 100 and shown in red, and false tells the caller the
            // content does not fit.
            this.progressBarConvCapacity.Value = 100;
            this.labelConvPercent.ForeColor = Color.Red;
            this.labelConvPercent.Text = StartForm.GetSizeString(StartForm.ConvConfig.TotalSize) + " - " + StartForm.GetLengthString(StartForm.ConvConfig.TotalLength) + " - " + this.progressBarConvCapacity.Value + "%";
            return false;
        }

        private void dataGridViewConv_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e) {
        }

        /// <summary>
        /// Finds the smallest number, starting at 1, that no type name in rows 1 onward contains as
        /// a substring. Because it is a substring test, a name ending in "12" blocks both 1 and 2.
        /// If every number is blocked, index ends at the row count. A new item with that number is
        /// added to ConvConfig, and Conventional_Load rebuilds the view. Always returns true.
        /// </summary>
        private bool AddConvRow() {
            bool free = false;
            int index;
            for (index = 1; index < this.uSBDeviceListDataSet_Conv.ConvDataGridTable.Count; ++index) {
                for (int i = 1;
                    i < this.uSBDeviceListDataSet_Conv.ConvDataGridTable.Count;
                    ++i) {
                    if (!((string) this.dataGridViewConv[0, i].Value).Contains(index.ToString())) {
                        free = true;
                    } else {
                        free = false;
                        break;
                    }
                }

                if (free)
                    break;
            }

            DB.SounderConfig.SoundItem newSoundFile = new DB.SounderConfig.SoundItem(this.m_ResourceManager.GetString("DefaultAudio") + " " + index.ToString());
            ConvConfig.AddSoundFile(newSoundFile);
            Conventional_Load();
            return true;
        }

        private void CleanConvRow(int index) {
            // With one language, the last real row is left unchanged. That is the last row, or the
            // one before it when the grid shows a new-row placeholder.
            if (!this.dataGridViewConv.AllowUserToAddRows) {
                if (StartForm.MainDB.nLanguage == 1 && index == this.dataGridViewConv.Rows.Count - 1)
                    return;
            } else if (StartForm.MainDB.nLanguage == 1 && index == this.dataGridViewConv.Rows.Count - 2)
                return;
            try {
                // The file cleared is the one in the current cell's row, while the refill below
                // uses index, so the two match only when index is the current row. UpdateConvFile
                // is called with -1 so it updates the item without touching the grid. Row 0 then
                // goes back to the built-in DEFAULT tone, not encoded. Any exception is swallowed
                // by the empty catch.
                StartForm.ConvConfig.Files[this.dataGridViewConv.CurrentCell.RowIndex].inputFilePath = "";
                this.dataGridViewConv[1, this.dataGridViewConv.CurrentCell.RowIndex].Value = "";
                UpdateConvFile(StartForm.ConvConfig.Files[this.dataGridViewConv.CurrentCell.RowIndex], -1);
                if (this.dataGridViewConv.CurrentCell.RowIndex == 0) {
                    StartForm.ConvConfig.Files[0].Encoded = false;
                    StartForm.ConvConfig.Files[0].inputFilePath = "DEFAULT";
                }

                this.FillConvDataGridRow(StartForm.ConvConfig.Files[this.dataGridViewConv.CurrentCell.RowIndex], index);
                this.UpdateConvUI();
            } catch {
            }
        }

        /// <summary>
        /// With one language, a row is removed only if it is neither the first nor the last and the
        /// grid has more than three rows. The item and the binding-source row are removed at the
        /// same index so files and rows stay aligned. Every other case, and every multi-language
        /// case, only clears the row. Always returns true.
        /// </summary>
        private bool DeletedConvRow(int index) {
            if (StartForm.MainDB.nLanguage == 1) {
                if (index != 0 && index != this.dataGridViewConv.Rows.Count - 1 && this.dataGridViewConv.Rows.Count > 3) {
                    StartForm.ConvConfig.RemoveSoundFile(StartForm.ConvConfig.Files[index]);
                    this.convDataGridTableBindingSource.RemoveAt(index);
                } else
                    this.CleanConvRow(index);
            } else
                this.CleanConvRow(index);
            return true;
        }

        /// <summary>
        /// All stored paths are relative to ConvWorkplacePath and are joined to it for each file
        /// check. A missing or invalid WAV input resets the item with Clean. Otherwise the decoder
        /// reports any existing encoded and decoded copies. A missing encoded copy is built by
        /// normalising and encoding when the item is Encoded, and cleared otherwise.
        /// </summary>
        public void UpdateConvFile(DB.SounderConfig.SoundItem AudioFile, int Index) {
            if (!StartForm.FileExists(StartForm.Conv.ConvWorkplacePath + AudioFile.inputFilePath)) {
                AudioFile.Clean();
            } else if (!this.ValidWavFile(StartForm.Conv.ConvWorkplacePath + AudioFile.inputFilePath, false)) {
                AudioFile.Clean();
            } else {
                AudioFile.inputFileSize = StartForm.GetFileSize(StartForm.Conv.ConvWorkplacePath + AudioFile.inputFilePath);
                this.AudioDecoder.getFilesPath(StartForm.Conv.ConvWorkplacePath + AudioFile.inputFilePath, ref AudioFile.encodedFilePath, ref AudioFile.decodedFilePath);
                if (!AudioFile.encodedFilePath.Equals(""))
                    AudioFile.encodedFilePath = StartForm.getRelativePath(StartForm.Conv.ConvWorkplacePath, AudioFile.encodedFilePath);
                if (!AudioFile.decodedFilePath.Equals(""))
                    AudioFile.decodedFilePath = StartForm.getRelativePath(StartForm.Conv.ConvWorkplacePath, AudioFile.decodedFilePath);
                if (!StartForm.FileExists(StartForm.Conv.ConvWorkplacePath + AudioFile.encodedFilePath)) {
                    if (AudioFile.Encoded) {
                        // Playback is stopped before normalising and encoding the input.
                        if (!StartForm.MainPlayer.isStopAll)
                            StartForm.MainPlayer.stopAll();
                        this.AudioDecoder.UpdateNormalization(StartForm.Conv.ConvWorkplacePath + AudioFile.inputFilePath);
                        // The normalised copy in the System folder is encoded.
                        this.AudioDecoder.EncodeFile(StartForm.Conv.ConvWorkplacePath + AudioFile.inputFilePath);
                        AudioFile.encodedFilePath = StartForm.getRelativePath(StartForm.Conv.ConvWorkplacePath, this.AudioDecoder.encodedFilePath);
                        AudioFile.encodedFileSize = StartForm.GetFileSize(StartForm.Conv.ConvWorkplacePath + AudioFile.encodedFilePath);
                        AudioFile.decodedFilePath = StartForm.getRelativePath(StartForm.Conv.ConvWorkplacePath, this.AudioDecoder.decodedFilePath);
                        AudioFile.decodedFileSize = StartForm.GetFileSize(StartForm.Conv.ConvWorkplacePath + AudioFile.decodedFilePath);
                    } else {
                        AudioFile.decodedFilePath = "";
                        AudioFile.decodedFileSize = 0L;
                        AudioFile.encodedFilePath = "";
                        AudioFile.encodedFileSize = 0L;
                    }
                } else
                    AudioFile.encodedFileSize = StartForm.GetFileSize(StartForm.Conv.ConvWorkplacePath + AudioFile.encodedFilePath);
                // This check also runs after a fresh encode: if the decoded copy is missing or not
                // a valid WAV, all four derived paths and sizes are cleared, including the encoded
                // ones.
                if (StartForm.FileExists(StartForm.Conv.ConvWorkplacePath + AudioFile.decodedFilePath) && this.ValidWavFile(StartForm.Conv.ConvWorkplacePath + AudioFile.decodedFilePath, false))
                    AudioFile.decodedFileSize = StartForm.GetFileSize(StartForm.Conv.ConvWorkplacePath + AudioFile.decodedFilePath);
                else {
                    AudioFile.decodedFilePath = "";
                    AudioFile.decodedFileSize = 0L;
                    AudioFile.encodedFilePath = "";
                    AudioFile.encodedFileSize = 0L;
                }

                // An Index of -1 updates the item only, leaving the grid row as it is.
                if (Index == -1)
                    return;
                this.FillConvDataGridRow(AudioFile, Index);
            }
        }
    }
}
