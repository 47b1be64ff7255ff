/*
 * Keeps the addressable sound grid in step with AddConfig, a list of six sound slots: Tone,
 * Silence, Test, Evacuate, Pulse and Alarm, in that row order. LoadAddInitDataToGrid prepares the
 * workspace folders, rebuilds the rows, localises them through UpdateAddUI, fills each row with
 * FillAddDataGridRow and refreshes the memory gauge with TotalAddCount. The cell handlers copy an
 * edited cell back into the matching AddConfig.Files entry, call UpdateAddFile to refresh sizes
 * and encoded copies, then redraw the row. FillAddDataGridRow also enforces the slot rules: row 0
 * is the tone, row 1 the silence slot, and row 2 always repeats once.
 */
#region Using directives
using System;
using System.Data;
using System.Drawing;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using ZedGraph;
#endregion

namespace CalneTia{
    public partial class StartForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Seeds the six default slots only when AddConfig has no files, so slots that are already
        /// set up survive. It then rebuilds the grid from them.
        /// </summary>
        public void UpdateAddAll()
        {
            if (AddConfig.Files.Length == 0)
                ReloadMainDBWithAddressableConfig();

            LoadAddInitDataToGrid();
        }

        /// <summary>
        /// Replaces every slot with defaults, in the order the grid rows use: index 0 Tone, 1
        /// Silence, 2 Test, 3 Evacuate, 4 Pulse, 5 Alarm. Other code reads slots by these fixed
        /// indices.
        /// </summary>
        private void ReloadMainDBWithAddressableConfig()
        {
            AddConfig.ClearFiles();

            // The tone slot starts with the "DEFAULT" path marker and is never encoded.
            // FillAddDataGridRow and CleanAddRow check for this marker.
            DB.SounderConfig.SoundItem sound_tone = new DB.SounderConfig.SoundItem("Tone");
            sound_tone.Encoded = false;
            sound_tone.isToneMessage = true;
            sound_tone.inputFilePath = "DEFAULT";
            AddConfig.AddSoundFile(sound_tone);

            DB.SounderConfig.SoundItem sound_silence = new DB.SounderConfig.SoundItem("Silence");
            sound_silence.isSilenceSound = true;
            AddConfig.AddSoundFile(sound_silence);

            // Repeat is an index into the grid's repeat combo, so 0 selects the first entry, "1".
            DB.SounderConfig.SoundItem sound_test = new DB.SounderConfig.SoundItem("Test");
            sound_test.Repeat = 0;
            AddConfig.AddSoundFile(sound_test);

            DB.SounderConfig.SoundItem sound_evacuate = new DB.SounderConfig.SoundItem("Evacuate");
            AddConfig.AddSoundFile(sound_evacuate);

            DB.SounderConfig.SoundItem sound_pulse = new DB.SounderConfig.SoundItem("Pulse");
            AddConfig.AddSoundFile(sound_pulse);

            DB.SounderConfig.SoundItem sound_alarm = new DB.SounderConfig.SoundItem("Alarm");
            AddConfig.AddSoundFile(sound_alarm);
        }

        /// <summary>
        /// Order matters here: the rows must exist before UpdateAddUI localises them.
        /// FillAddDataGridRow can then write into rows and combos that are already built.
        /// TotalAddCount runs last, once the slot data is current.
        /// </summary>
        public void LoadAddInitDataToGrid()
        {
            Add.CheckedDevices = -1;

            FileInfo workspaceFile = new FileInfo(MainDB.WorkspacePath);
            // Cuts the last four characters (the extension) off the workspace file name. For
            // example, "C:\Proj\site.cfg" gives the folder "C:\Proj\_site", which gets an
            // AddressableConfig\System subfolder.
            DirectoryInfo Folder = new DirectoryInfo(workspaceFile.DirectoryName + "\\_" + workspaceFile.Name.Remove(workspaceFile.Name.Length - 4));
            Folder.CreateSubdirectory("AddressableConfig\\System");
            // The trailing backslash matters. SearchAddClicked strips the seven-character
            // "System\" from this path to reach the parent AddressableConfig folder.
            Add.AddWorkplacePath = workspaceFile.DirectoryName + "\\_" + workspaceFile.Name.Remove(workspaceFile.Name.Length - 4) + "\\AddressableConfig\\System\\";

            // Any slot count other than MaxAddFiles resets every slot to its default. The fixed
            // row indices used below depend on this.
            if (AddConfig.Files.Length != Add.MaxAddFiles)
            {
                ReloadMainDBWithAddressableConfig();
            }

            uSBDeviceListDataSet_Add.AddDataGridTable.Clear();
            DB.SounderConfig.SoundItem[] Addfiles = AddConfig.Files;
            // Forces the tone and silence flags onto slots 0 and 1 before the rows are built,
            // whatever was loaded.
            Addfiles[0].Encoded = false;
            Addfiles[0].isToneMessage = true;
            Addfiles[1].isSilenceSound = true;
            Addfiles[0].Repeat = 0;

            // Row 0 is added with both boolean columns false and the other rows with both true, so
            // the tone row starts with those options off.
            uSBDeviceListDataSet_Add.AddDataGridTable.AddAddDataGridTableRow(m_ResourceManager.GetString(Addfiles[0].FileType), "", "", false, false, "");
            for (int i = 1; i < Addfiles.Length; i++)
            {
                try
                {
                    uSBDeviceListDataSet_Add.AddDataGridTable.AddAddDataGridTableRow(m_ResourceManager.GetString(Addfiles[i].FileType), "", "", true, true, "");
                }
                catch
                {
                    // On a failed row insert, all slots are reset and the table is emptied. The
                    // user is then asked to restart.
                    ReloadMainDBWithAddressableConfig();
                    uSBDeviceListDataSet_Add.AddDataGridTable.Clear();
                    MessageBox.Show(m_ResourceManager.GetString("Restart"));
                }
            }

            // UpdateAddUI applies headers and repeat combos only when the row count equals
            // MaxAddFiles. Row filling below relies on the combos it builds.
            UpdateAddUI();

            // Each slot index is also its grid row index.
            for (int i = 0; i < Addfiles.Length; i++)
            {
                FillAddDataGridRow(Addfiles[i], i);
            }

            TotalAddCount();
        }

        /// <summary>
        /// Relabels the grid and its related controls in the current language. Nothing happens
        /// unless the grid holds exactly MaxAddFiles rows.
        /// </summary>
        public void UpdateAddUI()
        {
            // Add.AllowUpdates stays off while the cells are rewritten. At the end it is turned
            // back on only if it was on when this method was entered.
            bool AllowAddUpdates = Add.AllowUpdates;
            Add.AllowUpdates = false;
            // Commits any pending cell edit before cell values are replaced.
            dataGridViewAdd.EndEdit();

            if (dataGridViewAdd.Rows.Count == Add.MaxAddFiles)
            {
                dataGridViewAdd.Columns[2].CellTemplate.ToolTipText = m_ResourceManager.GetString("ttImportFile");
                dataGridViewAdd.Columns[3].CellTemplate.ToolTipText = m_ResourceManager.GetString("ttEditAudio");
                dataGridViewAdd.Columns[5].CellTemplate.ToolTipText = m_ResourceManager.GetString("ttPlayTone");
                dataGridViewAdd.Columns[6].CellTemplate.ToolTipText = m_ResourceManager.GetString("ttRepeatAudio");
                dataGridViewAdd.Columns[7].CellTemplate.ToolTipText = m_ResourceManager.GetString("ttEncode");

                dataGridViewAdd[0, 0].Value = m_ResourceManager.GetString("Tone");
                dataGridViewAdd[0, 1].Value = m_ResourceManager.GetString("Silence");
                dataGridViewAdd[0, 2].Value = m_ResourceManager.GetString("Test");
                dataGridViewAdd[0, 3].Value = m_ResourceManager.GetString("Evacuate");
                dataGridViewAdd[0, 4].Value = m_ResourceManager.GetString("Pulse");
                dataGridViewAdd[0, 5].Value = m_ResourceManager.GetString("Alarm");

                int LabelPosition = 5;

                // Places the 500 marker at one eighth of the capacity bar and the 4M marker at its
                // right end, both shifted 5 pixels left. For example, a bar at Left 10 and 400
                // wide puts the 500 marker at 10 + 50 - 5 = 55. Its text label then sits a third
                // of its own width further left.
                labelAddMark500.Left = progressBarCapacityAdd.Left + (progressBarCapacityAdd.Size.Width / 8) - LabelPosition;
                labelAdd500.Left = labelAddMark500.Left - (labelAdd500.Size.Width / 3);
                labelAddMark4M.Left = progressBarCapacityAdd.Left + (progressBarCapacityAdd.Size.Width) - LabelPosition;
                labelAdd4M.Left = labelAddMark4M.Left - (labelAdd4M.Size.Width / 3);

                dataGridViewAdd.Columns[0].HeaderText = m_ResourceManager.GetString("Type");
                dataGridViewAdd.Columns[1].HeaderText = m_ResourceManager.GetString("File");

                DataGridViewTextBoxCell cellFile = (DataGridViewTextBoxCell)dataGridViewAdd.Rows[0].Cells[1];
                // A tone slot still on the "DEFAULT" marker shows the localised default text in
                // place of the raw marker.
                if ((AddConfig.Files.Length > 0) && (AddConfig.Files[0].inputFilePath.Equals("DEFAULT")))
                    cellFile.Value = m_ResourceManager.GetString("DEFAULT");

                dataGridViewAdd.Columns[2].HeaderText = m_ResourceManager.GetString("Search");
                dataGridViewAdd.Columns[3].HeaderText = m_ResourceManager.GetString("Record");
                dataGridViewAdd.Columns[4].HeaderText = m_ResourceManager.GetString("Time");
                dataGridViewAdd.Columns[5].HeaderText = m_ResourceManager.GetString("Playtone");

                dataGridViewAdd.Columns[6].HeaderText = m_ResourceManager.GetString("Repeat");
                
                // The repeat list is rebuilt because its last entry is localised. The current
                // selection is therefore saved by position rather than by text, so it survives a
                // language change.
                int comboIndex = -1;
                DataGridViewComboBoxCell ComboCell;
                for (int i = 0; i < dataGridViewAdd.Rows.Count; i++)
                {
                    ComboCell = (DataGridViewComboBoxCell)dataGridViewAdd.Rows[i].Cells[6];
                    comboIndex = -1;
                    if (ComboCell.Value != null) comboIndex = ComboCell.Items.IndexOf(ComboCell.Value);
                    ComboCell.Value = null;
                    ComboCell.Items.Clear();
                    ComboCell.Items.Add("1");
                    ComboCell.Items.Add("2");
                    ComboCell.Items.Add("3");
                    ComboCell.Items.Add(m_ResourceManager.GetString("Infinite"));
                    // A row with no previous selection gets its default: rows 0 and 2 get "1",
                    // rows 1 and 4 get "2", and rows 3 and 5 get the Infinite entry. These
                    // positions match the Repeat values that SearchAddClicked assigns to a newly
                    // imported file.
                    if (comboIndex == -1)
                        switch (i)
                        {
                            case 0: ComboCell.Value = ComboCell.Items[0]; break;
                            case 1: ComboCell.Value = ComboCell.Items[1]; break;
                            case 2: ComboCell.Value = ComboCell.Items[0]; break;
                            case 3: ComboCell.Value = ComboCell.Items[3]; break;
                            case 4: ComboCell.Value = ComboCell.Items[1]; break;
                            case 5: ComboCell.Value = ComboCell.Items[3]; break;
                            default: ComboCell.Value = ComboCell.Items[0]; break;
                        }
                    else ComboCell.Value = ComboCell.Items[comboIndex];
                }

                dataGridViewAdd.Columns[7].HeaderText = m_ResourceManager.GetString("Encoded");
                dataGridViewAdd.Columns[8].HeaderText = m_ResourceManager.GetString("Total");
                dataGridViewAdd.Columns[9].HeaderText = m_ResourceManager.GetString("Play");

                buttonLoadAdd.Text = m_ResourceManager.GetString("ButtonLoad");
                labelCapAdd.Text = m_ResourceManager.GetString("UsedSpace");
                labelConfigAdd.Text = m_ResourceManager.GetString("labelConfig");
                labelDevicesAdd.Text = m_ResourceManager.GetString("labelDevices");

                // Rebuilds the tabs only when the language count differs from the tab count. It
                // always creates MaximumLanguages tabs and selects the last one.
                if (MainDB.nLanguage != tabControlAdd.TabPages.Count)
                {
                    tabControlAdd.TabPages.Clear();
                    for (int i = 0; i < MaximumLanguages; i++)
                    {
                        tabControlAdd.TabPages.Add("Language" + i.ToString());
                        tabControlAdd.TabPages[i].BackColor = Color.White;
                    }
                    tabControlAdd.SelectedIndex = MaximumLanguages - 1;
                }

                // Each language still named "Language" gets a default tab name numbered from the
                // end. For example, with four tabs, index 0 becomes 4 and index 3 becomes 1. Any
                // other language shows its own name.
                for (int i = 0; i < MainDB.AddLanguages.Length; i++)
                {
                    if (MainDB.AddLanguages[i].LanguageName.Equals("Language"))
                    {
                        if (i < MainDB.AddLanguages.Length)
                            tabControlAdd.TabPages[i].Text = m_ResourceManager.GetString("DEFAULT_TAB_LANG_NAME") + " " + (tabControlAdd.TabPages.Count - i).ToString();
                    }
                    else tabControlAdd.TabPages[i].Text = MainDB.AddLanguages[i].LanguageName;
                }

                // MainDB.Language is used here as a one-based tab number.
                checkBoxDefaultAdd.Text = m_ResourceManager.GetString("defaultLanguage") + ": " + tabControlAdd.TabPages[MainDB.Language - 1].Text;
            }
            if (AllowAddUpdates)
                Add.AllowUpdates = true;
        }

        /// <summary>
        /// Sums the sound sizes over every language, stores the totals in each of them and redraws
        /// the capacity bar. It returns false when AddConfig.TotalSize is larger than
        /// AddConfig.MinMemSize.
        /// </summary>
        private bool TotalAddCount()
        {
            long Size = 0;
            long Duration = 0;
            foreach (DB.SounderConfig Language in MainDB.AddLanguages)
            {
                for (int i = 0; i < Language.Files.Length; i++)
                {
                    // An encoded file counts at its encoded size and any other file at its input
                    // size.
                    if (Language.Files[i].Encoded)
                        Size += Language.Files[i].encodedFileSize;
                    else Size += Language.Files[i].inputFileSize;

                    // Duration adds up input file sizes, not encoded ones. GetLengthString later
                    // turns this total into a play length.
                    Duration += Language.Files[i].inputFileSize;
                }
            }

            // Every language gets the same combined totals, so each one reports the space used by
            // all languages together.
            foreach (DB.SounderConfig Language in MainDB.AddLanguages)
            {
                Language.TotalSize = Size;
                Language.TotalLength = Duration;
            }

            // The 500 and 4M markers are shown only when the device memory reaches
            // Constants.MaximumMemorySizeValue.
            if (AddConfig.MinMemSize < Constants.MaximumMemorySizeValue)
            {
                labelAddMark500.Hide();
                labelAdd500.Hide();
                labelAddMark4M.Hide();
                labelAdd4M.Hide();
            }
            else
            {
                labelAddMark500.Show();
                labelAdd500.Show();
                labelAddMark4M.Show();
                labelAdd4M.Show();
            }

            // Totals above 500000 turn the 500 label orange.
            if (AddConfig.TotalSize > 500000L)
                labelAdd500.ForeColor = Color.Orange;
            else labelAdd500.ForeColor = Color.Black;

            // Integer percentage of memory used, which needs a nonzero MinMemSize. For example,
            // 350000 of 500000 gives 70 (black text), 400000 gives 80 (orange) and 450000 gives 90
            // (red).
            int percentage = (int)((AddConfig.TotalSize * 100) / AddConfig.MinMemSize);
            if (percentage <= 100)
            {
                progressBarCapacityAdd.Value = percentage;
                if (progressBarCapacityAdd.Value > 85)
                    labelPercentAdd.ForeColor = Color.Red;
                else if (progressBarCapacityAdd.Value > 75)
                    labelPercentAdd.ForeColor = Color.Orange;
                else labelPercentAdd.ForeColor = Color.Black;

                labelPercentAdd.Text = GetSizeString(AddConfig.TotalSize) + " - " + GetLengthString(AddConfig.TotalLength) + " - " + progressBarCapacityAdd.Value + "%";

                return true;
            }
            else
            {
                // An overfull total is clamped to 100 on the bar, which cannot go higher. The text
                // still shows the real size.
                progressBarCapacityAdd.Value = 100;
                labelPercentAdd.ForeColor = Color.Red; 
                labelPercentAdd.Text = GetSizeString(AddConfig.TotalSize) + " - " + GetLengthString(AddConfig.TotalLength) + " - " + progressBarCapacityAdd.Value + "%";
                return false;
            }
        }

        /// <summary>
        /// Refreshes a slot's sizes and its encoded and decoded copies from the files under the
        /// System folder. It fills grid row fillIndex afterwards; passing -1 skips that so the
        /// caller can fill the row itself. A missing or invalid input file empties the slot through
        /// Clean.
        /// </summary>
        public void UpdateAddFile( DB.SounderConfig.SoundItem AudioFile, int fillIndex )
        {
            if ( FileExists( Add.AddWorkplacePath + AudioFile.inputFilePath ) )
            {
                if ( ValidWavFile( Add.AddWorkplacePath + AudioFile.inputFilePath, false ) )
                {
                    AudioFile.inputFileSize = GetFileSize( Add.AddWorkplacePath + AudioFile.inputFilePath );

                    // Gets the expected encoded and decoded paths for the input file. Non-empty
                    // ones are stored relative to the System folder, like inputFilePath.
                    AudioDecoder.getFilesPath( Add.AddWorkplacePath + AudioFile.inputFilePath, ref AudioFile.encodedFilePath, ref AudioFile.decodedFilePath );
                    if ( !AudioFile.encodedFilePath.Equals( "" ) )
                        AudioFile.encodedFilePath = getRelativePath( Add.AddWorkplacePath, AudioFile.encodedFilePath );
                    if ( !AudioFile.decodedFilePath.Equals( "" ) )
                        AudioFile.decodedFilePath = getRelativePath( Add.AddWorkplacePath, AudioFile.decodedFilePath );

                    // A missing encoded copy is rebuilt only for slots marked Encoded. Any other
                    // slot has its encoded and decoded data cleared, leaving only the input size.
                    if ( !FileExists( Add.AddWorkplacePath + AudioFile.encodedFilePath ) )
                    {
                        if ( AudioFile.Encoded )	// si el fichero de audio esta modificado y era codificado ==> codifica archivos nuevos, actualiza tamaño
                        {	// si necesita codificar hay que parar el player: altera los ficheros que estan sonando normalmente
                            // Playback is stopped before encoding, because encoding rewrites files
                            // that may be playing.
                            if ( !MainPlayer.isStopAll )
                                MainPlayer.stopAll();
                            AudioDecoder.UpdateNormalization( Add.AddWorkplacePath + AudioFile.inputFilePath );
                            // The normalised copy in the System folder is encoded.
                            AudioDecoder.EncodeFile( Add.AddWorkplacePath + AudioFile.inputFilePath );
                            AudioFile.encodedFilePath = getRelativePath( Add.AddWorkplacePath, AudioDecoder.encodedFilePath );
                            AudioFile.encodedFileSize = GetFileSize( Add.AddWorkplacePath + AudioFile.encodedFilePath );
                            AudioFile.decodedFilePath = getRelativePath( Add.AddWorkplacePath, AudioDecoder.decodedFilePath );
                            AudioFile.decodedFileSize = GetFileSize( Add.AddWorkplacePath + AudioFile.decodedFilePath );
                        }
                        else
                        {	// actualiza tamaño nada mas
                            AudioFile.decodedFilePath = "";
                            AudioFile.decodedFileSize = 0;
                            AudioFile.encodedFilePath = "";
                            AudioFile.encodedFileSize = 0;
                        }
                    }
                    else AudioFile.encodedFileSize = GetFileSize( Add.AddWorkplacePath + AudioFile.encodedFilePath );

                    // Without a valid decoded copy, both copies are dropped. The slot is then left
                    // with only its input file.
                    if ( FileExists( Add.AddWorkplacePath + AudioFile.decodedFilePath ) && ValidWavFile( Add.AddWorkplacePath + AudioFile.decodedFilePath, false ) )
                        AudioFile.decodedFileSize = GetFileSize( Add.AddWorkplacePath + AudioFile.decodedFilePath );
                    else
                    {	// actualiza tamaño nada mas
                        AudioFile.decodedFilePath = "";
                        AudioFile.decodedFileSize = 0;
                        AudioFile.encodedFilePath = "";
                        AudioFile.encodedFileSize = 0;
                    }

                    if ( fillIndex != -1 )
                        FillAddDataGridRow( AudioFile, fillIndex );
                }
                else AudioFile.Clean();
            }
            else AudioFile.Clean();
        }

        /// <summary>
        /// Writes one slot into grid row Index and enforces the per-row rules on the slot itself.
        /// Row 1 follows whether it has a file, row 2 always repeats once, and row 0 is never
        /// encoded. Row 0 also falls back to "DEFAULT" when it has no file.
        /// </summary>
        private void FillAddDataGridRow( DB.SounderConfig.SoundItem AudioFile, int Index )
        {
            if ( dataGridViewAdd.RowCount == 0 ) return;

            dataGridViewAdd[1, Index].Value = AudioFile.inputFilePath; 
            dataGridViewAdd[4, Index].Value = GetLengthString(AudioFile.inputFileSize);
            dataGridViewAdd[5, Index].Value = AudioFile.PlayTone;

            // A slot with a file shows its repeat, encoding and size. Repeat must be a valid combo
            // index from 0 to 3.
            if (!AudioFile.inputFilePath.Equals(""))
            {
                if ( Index == 1 )
                 AudioFile.isSilenceSound = true;

                DataGridViewComboBoxCell comboCell = (DataGridViewComboBoxCell)dataGridViewAdd.Rows[Index].Cells[6];
                if ( Index == 2 )
                    AudioFile.Repeat = 0;
                comboCell.Value = comboCell.Items[AudioFile.Repeat];

                dataGridViewAdd[7, Index].Value = AudioFile.Encoded;

                // The encoded size is shown only for encoded rows other than the tone. Every other
                // row is forced back to not encoded and shows its input size.
                if (AudioFile.Encoded && Index != 0)
                    dataGridViewAdd[8, Index].Value = GetSizeString(AudioFile.encodedFileSize);
                else
                {
                    AudioFile.Encoded = false;
                    dataGridViewAdd[8, Index].Value = GetSizeString(AudioFile.inputFileSize);
                }
            }
            else
            {
                // An empty slot clears its play-tone and encoded cells and shows its input size.
                if (Index == 1)
                    AudioFile.isSilenceSound = false;

                dataGridViewAdd[5, Index].Value = false;
                if ( Index == 2 )
                    AudioFile.Repeat = 0;
                dataGridViewAdd[7, Index].Value = false;
                dataGridViewAdd[8, Index].Value = GetSizeString(AudioFile.inputFileSize);
            }

            if ( Index == 0 )
            {
                // A real tone file makes row 0 a tone message. An empty or "DEFAULT" path resets
                // the slot to the built-in tone, which is neither a tone message nor encoded.
                if (!AudioFile.inputFilePath.Equals("DEFAULT") && !AudioFile.inputFilePath.Equals(""))
                    AudioFile.isToneMessage = true;
                else
                {
                    AudioFile.inputFilePath = "DEFAULT";
                    dataGridViewAdd[1, 0].Value = m_ResourceManager.GetString("DEFAULT");
                    AudioFile.isToneMessage = false;
                    AudioFile.Encoded = false;
                }
                dataGridViewAdd.EndEdit();

                // The tone row's play-tone, repeat and encoded cells are shaded and locked, with
                // fixed values: no tone, "1" and not encoded.
                for (int i = 5; i < 8; i++ )
                    dataGridViewAdd[i, 0].Style.BackColor = Color.Brown;

                DataGridViewCellStyle style1 = new DataGridViewCellStyle();
                style1.BackColor = Color.FromArgb(237, 243, 254);
                DataGridViewCellStyle style2 = new DataGridViewCellStyle();
                style2.ForeColor = Color.Brown;

                dataGridViewAdd.AlternatingRowsDefaultCellStyle = style1;
                dataGridViewAdd.Rows[0].DefaultCellStyle = style2;

                dataGridViewAdd[5, 0].Value = false;
                dataGridViewAdd[5, 0].ReadOnly = true;
                dataGridViewAdd[6, 0].Value = ((DataGridViewComboBoxCell)dataGridViewAdd[6, 0]).Items[0];
                dataGridViewAdd[6, 0].ReadOnly = true;
                dataGridViewAdd[7, 0].Value = false;
                dataGridViewAdd[7, 0].ReadOnly = true;
                dataGridViewAdd[8, Index].Value = GetSizeString(AudioFile.inputFileSize);
            }
            // The Test row's repeat is locked to the first entry, "1", to match Repeat 0.
            if ( Index == 2 )
            {
                dataGridViewAdd[6, 2].Value = ((DataGridViewComboBoxCell)dataGridViewAdd[6, 2]).Items[0];
                dataGridViewAdd[6, 2].ReadOnly = true;
            }
        }

        /// <summary>
        /// Empties a slot and redraws it. The slot is taken from the current cell's row, while the
        /// grid row comes from index. Callers pass the current row for both. Any exception is
        /// ignored.
        /// </summary>
        private void CleanAddRow(int index)
        {
            try
            {
                AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex].inputFilePath = "";
                dataGridViewAdd[1, dataGridViewAdd.CurrentCell.RowIndex].Value = "";
                // With an empty path, UpdateAddFile is expected to wipe the slot's file data
                // through Clean. Passing -1 keeps it from filling the row before the tone reset
                // below.
                UpdateAddFile(AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex], -1);
                // The tone slot goes back to its built-in "DEFAULT" state rather than staying
                // empty.
                if (dataGridViewAdd.CurrentCell.RowIndex == 0)
                {
                    AddConfig.Files[0].Encoded = false;
                    AddConfig.Files[0].inputFilePath = "DEFAULT";
                }
                FillAddDataGridRow(AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex], index);
                // Rebuilds the repeat combos. Each row keeps its selection by position.
                UpdateAddUI();
            }
            catch { }
        }

        /// <summary>
        /// Puts the play icon back into column 9 of the row named by the key. For example,
        /// "ADDPLAYBUTTON3" restores row 3. The prefix must start the key so that only digits are
        /// left to convert.
        /// </summary>
        private void ReplaceAddStringPlay(string keycode)
        {
            if (keycode.Contains("ADDPLAYBUTTON"))
            {
                keycode = keycode.Remove(0, "ADDPLAYBUTTON".Length);
                int rowIndex = Convert.ToInt32(keycode);
                System.Drawing.Image img = System.Drawing.Image.FromStream(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("CalneTia.Resources.playDataGrid.png"));
                ((DataGridViewImageCell)dataGridViewAdd.Rows[rowIndex].Cells[9]).Value = img;
            }
        }

        /// <summary>
        /// Plays slot i Repeat + 1 times, with the tone file from slot 0 played first on each pass
        /// if PlayTone is set. The funcStop callback is registered under KEYCODE before playback
        /// starts.
        /// </summary>
        private void AuxiliaryAddPlay(DB.SounderConfig.SoundItem[] Addfiles, int i, string KEYCODE, Player.StoppedFile funcStop)
        {
            MainPlayer.AddStopFunc(funcStop, KEYCODE);

            // Repeat is the combo index, so index 2 ("3") gives three passes.
            for (int j = 0; j < Addfiles[i].Repeat + 1; j++)
            {
                MainPlayer.closePlay();

                if (Addfiles[i].PlayTone)
                {
                    MainPlayer.play(Add.AddWorkplacePath + Addfiles[0].inputFilePath);
                    // Keeps the UI responsive by pumping messages until the player stops. If
                    // isStopAll is set, playback stops and the method returns.
                    while (MainPlayer.getStatus().Equals("playing") && !MainPlayer.isStopAll)
                        Application.DoEvents();
                    if (MainPlayer.isStopAll) return;
                }

                MainPlayer.closePlay();

                // An encoded slot plays its decoded copy and any other slot plays its input file.
                // If playback fails, the current row is cleaned.
                if (Addfiles[i].Encoded)
                {
                    if (!MainPlayer.play(Add.AddWorkplacePath + Addfiles[i].decodedFilePath))
                        CleanAddRow(dataGridViewAdd.CurrentCell.RowIndex);
                }
                else
                {
                    if (!MainPlayer.play(Add.AddWorkplacePath + Addfiles[i].inputFilePath))
                        CleanAddRow(dataGridViewAdd.CurrentCell.RowIndex);
                }
                while (MainPlayer.getStatus().Equals("playing") && !MainPlayer.isStopAll)
                    Application.DoEvents();
                if (MainPlayer.isStopAll) return;
            }
        }

        /// <summary>
        /// Saves the play-tone checkbox of the current row into its slot. The row is then refilled,
        /// which forces the value back to false on the tone row.
        /// </summary>
        private bool PlayAddToneColumnSelected()
        {
            if (dataGridViewAdd.CurrentCell.RowIndex == -1)
                return false;

            // EndEdit commits the checkbox so that Value holds the new state and not the old one.
            dataGridViewAdd.EndEdit();
            AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex].PlayTone = (bool)dataGridViewAdd[5, dataGridViewAdd.CurrentCell.RowIndex].Value;
            FillAddDataGridRow(AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex], dataGridViewAdd.CurrentCell.RowIndex);
            return true;
        }

        /// <summary>
        /// Saves the current row's repeat choice as its position in the combo list. Refilling the
        /// row then puts back the locked "1" on rows 0 and 2.
        /// </summary>
        private bool RepeatAddColumnSelected()
        {
            if (dataGridViewAdd.CurrentCell.RowIndex == -1)
                return false;

            DataGridViewComboBoxCell comboCell = (DataGridViewComboBoxCell)dataGridViewAdd.Rows[dataGridViewAdd.CurrentCell.RowIndex].Cells[6];
            for (short i = 0; i < comboCell.Items.Count; i++)
            {
                // EditedFormattedValue reads the selection before it is committed to Value.
                if (comboCell.EditedFormattedValue.Equals(comboCell.Items[i]))
                {
                    try
                    {
                        AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex].Repeat = i;
                        comboCell.Value = comboCell.Items[i];
                    }
                    catch { }
                }
            }
            try
            {
                FillAddDataGridRow(AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex], dataGridViewAdd.CurrentCell.RowIndex);
            }
            catch { }
            return true;
        }

        /// <summary>
        /// Saves the encoded checkbox into the current row's slot. Turning it on builds the encoded
        /// copy at once through UpdateAddFile. Refilling then turns it back off on the tone row, or
        /// on a row without a file.
        /// </summary>
        private bool EncodedAddColumnSelected()
        {
            if (dataGridViewAdd.CurrentCell.RowIndex == -1)
                return false;

            dataGridViewAdd.EndEdit();
            AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex].Encoded = (bool)dataGridViewAdd[7, dataGridViewAdd.CurrentCell.RowIndex].Value;
            // The committed value is written back and the cell repainted, so the checkbox shows
            // what the slot now holds.
            dataGridViewAdd[7, dataGridViewAdd.CurrentCell.RowIndex].Value = AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex].Encoded;
            dataGridViewAdd.InvalidateCell(7, dataGridViewAdd.CurrentCell.RowIndex);
            if (AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex].Encoded)
                UpdateAddFile(AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex], -1);
            FillAddDataGridRow(AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex], dataGridViewAdd.CurrentCell.RowIndex);
            return true;
        }

        /// <summary>
        /// Imports a WAV file into the current row's slot. The file is copied into the
        /// AddressableConfig folder and then into its System subfolder, with volume handling in
        /// between. It returns true once the slot is refilled. It returns false if nothing is
        /// selected, the file is invalid, or the user cancels.
        /// </summary>
        private bool SearchAddClicked()
        {
            if (dataGridViewAdd.CurrentCell.RowIndex == -1)
                return false;

            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            // Removing "System\" from the end of AddWorkplacePath gives the parent
            // AddressableConfig folder.
            openFileDialog1.InitialDirectory = Add.AddWorkplacePath.Remove(Add.AddWorkplacePath.Length - @"System\".Length);
            openFileDialog1.Filter = @"Wav files (*.wav)|*.wav";
            openFileDialog1.Title = m_ResourceManager.GetString("Import");

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                FileInfo sourceFile = new FileInfo(openFileDialog1.FileName);
                if (sourceFile.Exists)
                {
                    if (!ValidWavFile(sourceFile.FullName, true))//si el fichero no es valido
                        return false;

                    string DestPath = Add.AddWorkplacePath.Remove(Add.AddWorkplacePath.Length - @"System\".Length) + sourceFile.Name;
                    // Only a file from outside AddressableConfig and its System subfolder is
                    // copied in. A file already in either folder is used where it is.
                    if (!sourceFile.FullName.Equals(DestPath) && !(sourceFile.FullName.Equals(Add.AddWorkplacePath + sourceFile.Name)))
                    {
                        bool ToneFileDelete = false;
                        // Overwriting an existing copy needs the user's approval. In that case the
                        // file is kept afterwards rather than deleted.
                        if (FileExists(DestPath))
                        {
                            DialogResult dialogResult = MessageBox.Show(m_ResourceManager.GetString("FileExists"), m_ResourceManager.GetString("Attention"), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                            if (!dialogResult.Equals(DialogResult.OK)) return false;
                            ToneFileDelete = true;
                        }

                        sourceFile.CopyTo(DestPath, true);
                        short orgNormalization = AudioDecoder.GetNormalization(DestPath);
                        // The tone is amplified rather than normalised. Any stored normalisation
                        // is applied first, and the result is written to USER_TONE.WAV next to the
                        // copy.
                        if (dataGridViewAdd.CurrentCell.RowIndex == 0) // el tono no se normaliza nunca: es base, se amplifica el sonido
                        {
                            // restaura el volamen para poder amplificarlo correctamente
                            if (orgNormalization != 0)
                                AudioDecoder.NormalizeFile(DestPath, orgNormalization);
                            AudioDecoder.FileAmplification(DestPath, DestPath.Remove(DestPath.Length - sourceFile.Name.Length) + "USER_TONE.WAV", 300);
                            // A copy made just to produce the tone is deleted, so only
                            // USER_TONE.WAV remains.
                            if (!ToneFileDelete)
                            {
                                FileInfo toneFile = new FileInfo(DestPath);
                                toneFile.Delete();
                            }
                            DestPath = DestPath.Remove(DestPath.Length - sourceFile.Name.Length) + "USER_TONE.WAV";
                        }
                        else if (orgNormalization > 90)// menor que 90 lo dejamos como estaba
                            AudioDecoder.NormalizeFile(DestPath, orgNormalization);
                    }
                    else
                    {
                        // A file already in either folder is itself the source.
                        DestPath = sourceFile.FullName;
                        // A tone picked from either folder that is not USER_TONE.WAV itself is
                        // amplified into USER_TONE.WAV in that same folder.
                        if (dataGridViewAdd.CurrentCell.RowIndex == 0 && !sourceFile.FullName.Equals(DestPath.Remove(DestPath.Length - sourceFile.Name.Length) + "USER_TONE.WAV"))
                        {
                            short orgNormalization = AudioDecoder.GetNormalization(DestPath);
                            if (orgNormalization != 0)
                                AudioDecoder.NormalizeFile(DestPath, orgNormalization);
                            AudioDecoder.FileAmplification(sourceFile.FullName, DestPath.Remove(DestPath.Length - sourceFile.Name.Length) + "USER_TONE.WAV", 300);
                            DestPath = DestPath.Remove(DestPath.Length - sourceFile.Name.Length) + "USER_TONE.WAV";
                        }
                    }

                    // The chosen file is copied into the System folder unless it is already there.
                    // From here on the slot refers to that copy.
                    FileInfo Dest = new FileInfo(DestPath);
                    if (!DestPath.Equals(Add.AddWorkplacePath + Dest.Name))
                        Dest.CopyTo(Add.AddWorkplacePath + Dest.Name, true);
                    DestPath = Add.AddWorkplacePath + Dest.Name;
                    // Every row except the tone is normalised in its System copy whenever a
                    // normalisation value is stored.
                    if (dataGridViewAdd.CurrentCell.RowIndex != 0 && !DestPath.Contains("USER_TONE.WAV"))
                    {	// normaliza si no es el tono de usuario
                        short orgNormalization = AudioDecoder.GetNormalization(DestPath);
                        if (orgNormalization != 0)
                            AudioDecoder.NormalizeFile(DestPath, orgNormalization);
                    }
                    // The path is stored relative to the System folder. If no relative path is
                    // found, the full source path is stored.
                    string newPath = getRelativePath(Add.AddWorkplacePath, DestPath);
                    if (newPath.Equals(""))
                        newPath = sourceFile.FullName;

                    // The slot is cleaned first, so old sizes and encoded copies do not carry over
                    // to the new file.
                    CleanAddRow(dataGridViewAdd.CurrentCell.RowIndex);

                    AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex].inputFilePath = newPath;

                    // The default repeat positions for each row match the defaults in UpdateAddUI:
                    // one pass for rows 0 and 2, "2" for rows 1 and 4, and Infinite for rows 3 and
                    // 5.
                    switch (dataGridViewAdd.CurrentCell.RowIndex)
                    {
                        case 0: AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex].Repeat = 0; break;
                        case 1: AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex].Repeat = 1; break;
                        case 2: AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex].Repeat = 0; break;
                        case 3: AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex].Repeat = 3; break;
                        case 4: AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex].Repeat = 1; break;
                        case 5: AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex].Repeat = 3; break;
                        default: AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex].Repeat = 0; break;
                    }
                    // Computes sizes and any encoded copy for the new file. Passing -1 skips the
                    // row fill, so the tone slot can first be forced to not encoded.
                    UpdateAddFile(AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex], -1);
                    if (dataGridViewAdd.CurrentCell.RowIndex == 0)
                    {
                        AddConfig.Files[0].Encoded = false;
                    }
                    FillAddDataGridRow(AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex], dataGridViewAdd.CurrentCell.RowIndex);
                    return true;
                }
            }
            return false;
        }
    }
}
