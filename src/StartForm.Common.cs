/*
 * Holds the shared static state and helpers behind the main form's addressable sound grid: project
 * saving, binary config writing, struct marshalling, size and length formatting, and the grid's
 * event handlers. Grid handlers check Add.AllowUpdates before acting. Code that writes cells
 * itself turns the flag off, so its own changes do not re-enter those handlers. Clicks, edits and
 * key presses are routed by column index to the search, edit, play and delete paths. The Edit
 * dialog reports a recorded or chosen file back through recordedAddFileLocation, which works on
 * the grid's current row. The search path and that callback re-check TotalAddCount and clear the
 * row when the check fails.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;

namespace CalneTia {

    public partial class StartForm : Form {

        

        #region Global vars

       
        /// <summary>
        /// These fields are static, so every StartForm instance shares one database, player, USB
        /// interface and program data, each created when the type is first used.
        /// </summary>
        private static DB MainDB = new DB();
        private static Player MainPlayer = new Player();
       
        private static USBComm usbMainInterface = new USBComm();
        private static ProgramData programData = new ProgramData();
        private static VersionsDetails VersionsDB = new VersionsDetails();

        private static Conventional Conv = new Conventional();
        private static Addressable Add = new Addressable();

        /// <summary>
        /// Debug calls are discarded, while warnings and errors go to the Windows event log under a
        /// fixed source name.
        /// </summary>
        private static readonly ILogger log = new EventLogger();
        private class EventLogger : ILogger {
            public void Debug(string text) {
                // NOP
            }
            public void Warn(string text) {
                EventLog.WriteEntry("MyGFEApp", text, EventLogEntryType.Warning);
            }
            public void Error(string text) {
                EventLog.WriteEntry("MyGFEApp", text, EventLogEntryType.Error);
            }
            /// <summary>
            /// Writes two separate entries: the message first, then the exception's stack trace,
            /// without the exception's own message.
            /// </summary>
            public void Error(string text, Exception ex) {
                Error(text);
                Error(ex.StackTrace);
            }
        }
        interface ILogger {
            void Debug(string text);
            void Warn(string text);
            void Error(string text);
            void Error(string text, Exception ex);
        }

        /// <summary>
        /// The struct has three byte fields, so RawSerialize turns a value into three bytes and
        /// RawDeserialize can read it back from a byte array at a given offset.
        /// </summary>
        [System.Serializable]
        public struct SystemREC {
            public byte Language;
            public byte nLanguages;
            public byte nullVal;
        };

        /// <summary>
        /// State for the conventional panel, parallel to Addressable; SaveProject clears its
        /// HasBeenClicked flag after every successful save.
        /// </summary>
        public class Conventional {
            public bool AllowUpdates;
            public bool HasBeenClicked;
            public int CheckedDevices = -1;
            public int MAXCONVFILES = 10;
            public string ConvWorkplacePath;
            public ArrayList Threads;
            public Bitmap transparentImage;
            public Conventional() { }
        }

        public class Addressable {
            /// <summary>
            /// When false, the grid event handlers below ignore events; code that writes grid cells
            /// itself clears it first and sets it again afterwards.
            /// </summary>
            public bool AllowUpdates;
            /// <summary>
            /// Set by the grid handlers when they act on input, and cleared by SaveProject after a
            /// save.
            /// </summary>
            public bool HasBeenClicked;
            public int CheckedDevices = -1;
            /// <summary>
            /// Six rows, matching the per-row cases 0 to 5 in recordedAddFileLocation.
            /// </summary>
            public int MaxAddFiles = 6;
            /// <summary>
            /// Folder that the grid's relative file names are resolved against. SaveProject sets it
            /// to the project's sound folder plus AddressableConfig\System\, ending in a separator,
            /// which getRelativePath needs in order to strip the whole folder.
            /// </summary>
            public string AddWorkplacePath;
            public ArrayList Threads;
            public Bitmap transparentImage;
           
            public Addressable() { }
        }

        private static class Constants {
            public const byte MaximumLanguages = 5;
            public const long MaximumMemorySizeValue = 4000000L;
        }

        private class BackupFormState {
            public bool ConvAllowUpdates;
            public bool AddAllowUpdates;
            public bool buttonLoadConvEnabled;
            public bool buttonLoadAddEnabled;
            public bool dataGridViewConvReadOnly;
            public bool dataGridViewAddReadOnly; 
        }

        #endregion

        //Recorded file callback
        private void recordedAddFileLocation(String path, bool encoded, bool recorded) {
            // Callback given to the Edit dialog in EditAddClicked. Every write targets the grid's
            // current row, so that row must still be current when the dialog reports back. The
            // path is stored relative to the addressable workplace folder.
            AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex].inputFilePath = getRelativePath(Add.AddWorkplacePath, path);
            
            AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex].Encoded = encoded;
            // Row 0 holds the default sound and is forced to unencoded, whatever the dialog
            // reports.
            if (dataGridViewAdd.CurrentCell.RowIndex == 0) //Default must be never enconded
                AddConfig.Files[0].Encoded = false;  
            // Only freshly recorded files get a row-fixed Repeat: rows 1 and 4 get 1, rows 3 and 5
            // get 3, and rows 0, 2 and any other row get 0. PlayAddClicked loops playback when
            // Repeat is 3.
            if (recorded) {
                switch (dataGridViewAdd.CurrentCell.RowIndex) {
                    case 0: AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex].Repeat = 0; break;
                    case 1: AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex].Repeat = 1; break;
                    case 2: AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex].Repeat = 0; break;
                    case 3: AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex].Repeat = 3; break;
                    case 4: AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex].Repeat = 1; break;
                    case 5: AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex].Repeat = 3; break;
                    default: AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex].Repeat = 0; break;
                }
            }
            // Recomputes the file's data, redraws the row, then checks the total. On failure the
            // new file is dropped, and the count is redone so it reflects the cleared row.
            UpdateAddFile(AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex], -1);
            FillAddDataGridRow(AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex], dataGridViewAdd.CurrentCell.RowIndex);
            if (!TotalAddCount()) {
                MessageBox.Show(m_ResourceManager.GetString("totalsizemessage"));
                CleanAddRow(dataGridViewAdd.CurrentCell.RowIndex);
                TotalAddCount();
            }
        }

        #region Edit

        /// <summary>
        /// Works depth first, handling subfolders before this folder's files, and every file ends
        /// up with only the Normal attribute, which clears read-only or hidden flags. Folder
        /// attributes are left as they are, and a missing folder does nothing.
        /// </summary>
        public static void ClearAttributes(string currentDir) {
            if(Directory.Exists(currentDir)){
                string[] subDirs = Directory.GetDirectories(currentDir);
                foreach(string dir in subDirs){
                    ClearAttributes(dir);
                }
                string[] files = Directory.GetFiles(currentDir);
                foreach (string file in files){
                    File.SetAttributes(file, FileAttributes.Normal);
                }  
            }
        }

        /// <summary>
        /// Copies Marshal.SizeOf(anyType) bytes, starting at position, into unmanaged memory and
        /// lets the marshaller build the object from them. Returns null when the type is larger
        /// than the whole array. Example: SystemREC read at position 4 takes bytes 4 to 6.
        /// </summary>
        public static object RawDeserialize(byte[] rawData, int position, Type anyType){
            int rawsize = Marshal.SizeOf(anyType);
            if (rawsize > rawData.Length)
                return null;

            IntPtr buffer = Marshal.AllocHGlobal(rawsize);
            Marshal.Copy(rawData, position, buffer, rawsize);
            object retobj = Marshal.PtrToStructure(buffer, anyType);
            Marshal.FreeHGlobal(buffer);
            return retobj;
        }

        /// <summary>
        /// Inverse of RawDeserialize: marshals the value into freshly allocated unmanaged memory
        /// and copies it out. The last StructureToPtr argument is false because the new buffer
        /// holds no earlier structure to release.
        /// </summary>
        public static byte[] RawSerialize(object anything){
            int rawSize = Marshal.SizeOf(anything);
            IntPtr buffer = Marshal.AllocHGlobal(rawSize);
            Marshal.StructureToPtr(anything, buffer, false);
            byte[] rawDatas = new byte[rawSize];
            Marshal.Copy(buffer, rawDatas, 0, rawSize);
            Marshal.FreeHGlobal(buffer);
            return rawDatas;
        }
        #endregion
        
        #region General methods

        #region Addressable events

        /* Checks if it is order to edit sound */
        private bool EditAddClicked() {
            // Returns false only when no row is current. Otherwise it opens the modal editor and
            // returns true once the editor closes.
            int addressableCount = 0;
            if (dataGridViewAdd.CurrentCell.RowIndex == -1)
                return false;

            if (!MainPlayer.isStopAll)
                MainPlayer.stopAll();

            // Counts plugged sounders whose class is exactly "Addressable". With none, the memory
            // limit later passed to the editor is raised to the maximum; otherwise
            // AddConfig.MinMemSize keeps its current value.
            foreach (DB.USBDevice device in MainDB.PluggedSounders) 
                if (device.DeviceClass == "Addressable") 
                    addressableCount++;

            if (addressableCount == 0) //If not Addressable sounders, set at maximum value
                AddConfig.MinMemSize = MaximumMemorySizeValue;

            #region Editing file

            // The file path is the workplace folder plus the stored relative path. The player and
            // Block/UnBlock delegates come from editForm, so the dialog shares them. The dialog
            // opens a third of the form's width to the right of the form's left edge.
            Edit dlgEdit = new Edit(AddConfig.MinMemSize, AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex].Encoded);
            dlgEdit.LoadNewData(Add.AddWorkplacePath + AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex].inputFilePath, Add.AddWorkplacePath);
            dlgEdit.RecordedFileLocation = new Edit.RecordedFile(recordedAddFileLocation);
            dlgEdit.player = editForm.player;
            dlgEdit.Block = editForm.Block;
            dlgEdit.UnBlock = editForm.UnBlock;
            dlgEdit.SetDesktopLocation((Location.X + Size.Width / 3), Location.Y);
            dlgEdit.ShowDialog();
            #endregion
            return true;
        }
        #endregion

        /* Checks if it is order to play sound */
        private bool PlayAddClicked() {
            // Acts as a toggle: a click while anything plays only stops it. Otherwise it plays the
            // current row and returns true, even when the row has no file.
            if (dataGridViewAdd.CurrentCell.RowIndex == -1) 
                return false;
            if (MainPlayer.IsPlaying()) {
                MainPlayer.stopAll();
                return true;
            }
            if (!MainPlayer.isStopAll) //stop all playing sounds
                MainPlayer.stopAll();
            // Column 1 holds the file name; an empty string there means there is nothing to play.
            if (((DataGridViewTextBoxCell)dataGridViewAdd.Rows[dataGridViewAdd.CurrentCell.RowIndex].Cells[1]).Value.Equals("")) //no file to playback
                return true;

            //Get information about the selected row
            DB.SounderConfig.SoundItem[] Files = AddConfig.Files;
            //Stop button replacement
            Image newImage = Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream("CalneTia.Resources.stopDataGrid.png"));
            ((DataGridViewImageCell)dataGridViewAdd.Rows[dataGridViewAdd.CurrentCell.RowIndex].Cells[9]).Value = newImage; 
            // Before this, column 9's image is swapped for the embedded stop icon. With Repeat 3,
            // the row is replayed for as long as the player reports playing, and DoEvents between
            // calls keeps the form processing input during the loop; other Repeat values play
            // once. The key passed to AuxiliaryAddPlay is ADDPLAYBUTTON followed by the row index,
            // for example ADDPLAYBUTTON3.
            if (Files[dataGridViewAdd.CurrentCell.RowIndex].Repeat == 3) {
                AuxiliaryAddPlay(Files, dataGridViewAdd.CurrentCell.RowIndex, "ADDPLAYBUTTON" + dataGridViewAdd.CurrentCell.RowIndex.ToString(), ReplaceAddStringPlay);
                Application.DoEvents();
                while (MainPlayer.IsPlaying()) {
                    AuxiliaryAddPlay(Files, dataGridViewAdd.CurrentCell.RowIndex, "ADDPLAYBUTTON" + dataGridViewAdd.CurrentCell.RowIndex.ToString(), ReplaceAddStringPlay);
                    Application.DoEvents();
                }
            }else
                AuxiliaryAddPlay(Files, dataGridViewAdd.CurrentCell.RowIndex, "ADDPLAYBUTTON" + dataGridViewAdd.CurrentCell.RowIndex.ToString(), ReplaceAddStringPlay);
            if (!MainPlayer.isStopAll) //stop all playing sound if it is not already stopped
                MainPlayer.stopAll();
            return true;
        }

        /// <summary>
        /// Builds FullPathFile relative to WorkspacePath with Uri.MakeRelativeUri, then unescapes
        /// it so %20 becomes a space again. WorkspacePath must end with a separator for its last
        /// folder to count as the base: with ...\System\ as the base, ...\System\beep.wav gives
        /// beep.wav, and subfolders come back with forward slashes, such as sub/beep.wav. Any
        /// exception shows the workspace path in a message box and returns an empty string.
        /// </summary>
        private static string getRelativePath(string WorkspacePath, string FullPathFile) {
            try {
              Uri filePathUri = new Uri(FullPathFile);
              Uri workspaceUri = new Uri(WorkspacePath);
              Uri relativeFilePath = workspaceUri.MakeRelativeUri(filePathUri);
              String decodedStr = Uri.UnescapeDataString(relativeFilePath.ToString());
              return decodedStr;
            }catch (Exception){
                MessageBox.Show("Problems with the Following Path: "+WorkspacePath);
                return "";
            }
        }

        
       

        /// <summary>
        /// Returns 0 both for an empty name and for a missing file, so callers cannot tell those
        /// cases apart from an empty file.
        /// </summary>
        private static long GetFileSize(string File) {
            if (File == "") return 0L;
            FileInfo Fs = new FileInfo(File);
            if(!Fs.Exists)return 0L;
            return Fs.Length;
        }

        /// <summary>
        /// Unlike GetFileSize, this catches exceptions from a malformed path and reports them as
        /// false.
        /// </summary>
        private static bool FileExists(string File) {
            if (File == "") return false;
            FileInfo Fs;
            try {
                Fs = new FileInfo(File);
                if(!Fs.Exists) 
                    return false;
            }
            catch {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Accepts only 8000 samples per second, 16 bits per sample, 16000 bytes per second and one
        /// channel, compared as the strings that MainPlayer.getState returns. An empty or missing
        /// file returns false without a message; a wrong format shows the message only when Message
        /// is true.
        /// </summary>
        private bool ValidWavFile (string File, bool Message) {
            if (File == "") return false;
            FileInfo Fs = new FileInfo(File);
            if (!Fs.Exists)
                return false;
            if (File != "") {
                if (MainPlayer.getState(File, "samplespersec") == "8000" && MainPlayer.getState(File, "bitspersample") == "16" &&
                MainPlayer.getState(File, "bytespersec") == "16000" && MainPlayer.getState(File, "channels") == "1") {
                return true;
                }
            else {
                    if(Message)
                        MessageBox.Show(m_ResourceManager.GetString("AudioFormat"), m_ResourceManager.GetString("FileNotValid"));
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses decimal kilobytes with integer division: 2500 gives "2 Kb", 1000 is not over the
        /// threshold and gives "1000 b", and 0 gives "0 Kb".
        /// </summary>
        public static string GetSizeString(long FileSize) {
            if (FileSize == 0) return "0 Kb";
            if (FileSize > 1000)return (FileSize / 1000).ToString() + " Kb";
                return FileSize.ToString() + " b";
        }

        /// <summary>
        /// Treats FileSize as raw audio at 16000 bytes per second, the rate ValidWavFile requires.
        /// Example: 1,000,000 bytes is 62 whole seconds, which the loop splits into 1 minute and 2
        /// seconds, giving "01:02". Minutes above 99 print with more digits.
        /// </summary>
        public static string GetLengthString(long FileSize) {
            if (FileSize == 0) return "00:00";
            long seconds = (FileSize / 16000);
            long minutes = 0;
            while (seconds >= 60) {
                minutes++;
                seconds -= 60;
            }
            return minutes.ToString("D2") + ":" + seconds.ToString("D2");
        }

        /// <summary>
        /// Target of the NameQuery delegate in SaveProject. It stores the typed name, not yet a
        /// full path, in WorkspacePATH.
        /// </summary>
        private void GetProjectName(String ProjectName) {
            WorkspacePATH = ProjectName;
        }

        /// <summary>
        /// ASCII only: characters outside ASCII encode as '?', one byte per character, which
        /// RecordConfigFile relies on for its fixed byte counts.
        /// </summary>
        public static byte[] StrToByteArray(string str) {
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            return encoding.GetBytes(str);
        }


        /// <summary>
        /// The System\Generic.xml template is never saved in place. The user is asked for a name
        /// and a folder, and a new project is created from the template. Save As (asNewProject)
        /// does the same for any open project, which is copied with its sounds.
        /// </summary>
        private bool SaveProject(bool asNewProject = false) {
            if (asNewProject || MainDB.WorkspacePath.Contains(Path.Combine("System", "Generic.xml"))) {
                NameQuery projectNameQuery = new NameQuery(m_ResourceManager.GetString("ProjectName"), m_ResourceManager.GetString("OK"), m_ResourceManager.GetString("CANCEL"));// Name of the query, text of the first button, text of the second button
                
                projectNameQuery.setFileName = new NameQuery.SetFileName(GetProjectName);


                // The name query runs modeless while the form is blocked. The loop below pumps
                // messages until the query window is disposed, and GetProjectName fills
                // WorkspacePATH meanwhile.
                projectNameQuery.Show();

                BlockAll();

                while (!projectNameQuery.IsDisposed) Application.DoEvents();

                UnBlockAll();

                // An empty path from the query counts as cancel, so WorkspacePATH is put back to
                // the current project.
                if ((projectNameQuery == null) || (projectNameQuery.path.Equals(""))) {
                    WorkspacePATH = MainDB.WorkspacePath;
                    return false;
                }
                #region  Create Files and Directories
                // The project folder name is the file name minus its last four characters.
                // Example: "Site" becomes "Site.xml", and under a chosen folder F this creates
                // F\Site, F\Site\_Site and the project file F\Site\Site.xml.
                if (!WorkspacePATH.Contains(".xml")) WorkspacePATH += ".xml";
                FolderBrowserDialog Folder = new FolderBrowserDialog();
                Folder.Description = m_ResourceManager.GetString("ProjectNameDescription");
                if (Folder.ShowDialog() == DialogResult.OK) {
                    DirectoryInfo Di = new DirectoryInfo(Folder.SelectedPath);
                    Di.CreateSubdirectory(WorkspacePATH.Remove(WorkspacePATH.Length - 4));
                    Di = new DirectoryInfo(Folder.SelectedPath + "\\" + WorkspacePATH.Remove(WorkspacePATH.Length - 4));
                    Di.CreateSubdirectory("_" + WorkspacePATH.Remove(WorkspacePATH.Length - 4));
                    FileInfo Fi = new FileInfo(Di.FullName + "\\" + WorkspacePATH);
                    // A new project file may not land on the System\Generic.xml template itself.
                    if (Fi.FullName.Contains(Path.Combine("System", "Generic.xml"))) {
                        MessageBox.Show(m_ResourceManager.GetString("NotAllowed"), m_ResourceManager.GetString("Attention"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                        return false;
                    }

                    // Sounds live in an underscore folder beside each project file, named after
                    // it. FiSource is taken before MainDB.WorkspacePath is replaced, so it still
                    // names the old project whose folder is copied. Both panels' workplace paths
                    // are then pointed into the copy before saving under the new path.
                    FileInfo FiSource = new FileInfo(MainDB.WorkspacePath);
                    WorkspacePATH = Fi.FullName;
                    MainDB.WorkspacePath = WorkspacePATH;
                    string sourcepath = FiSource.DirectoryName + "\\_" + FiSource.Name.Remove(FiSource.Name.Length - 4);
                    string targetpath = Fi.DirectoryName + "\\_" + Fi.Name.Remove(Fi.Name.Length - 4);


                    CopyDir.Copy(sourcepath, targetpath);
                    Conv.ConvWorkplacePath = targetpath + "\\ConventionalConfig\\System\\";
                    Add.AddWorkplacePath = targetpath + "\\AddressableConfig\\System\\";
                    MainDB.Save(MainDB.WorkspacePath);
                    Focus();
                    Add.HasBeenClicked = false;
                    Conv.HasBeenClicked = false;
                }
                else {
                    // Cancelling the folder choice restores WorkspacePATH and refreshes the UI
                    // without saving.
                    WorkspacePATH = MainDB.WorkspacePath;
                    updateUI();
                    return false;
                }
                #endregion
            }
            else {
                // An ordinary save overwrites the open project in place and clears both panels'
                // click flags.
                WorkspacePATH = MainDB.WorkspacePath;
                MainDB.Save(MainDB.WorkspacePath);
                Add.HasBeenClicked = false;
                Conv.HasBeenClicked = false;
            }
            updateUI();
            return true;
        }

        /// <summary>
        /// Writes an ASCII config file of CR+LF-terminated lines: #Vr with the first two characters
        /// of _VERSION, #St with _SILENCE_TONE as two hex digits, #Id with two characters of _ID,
        /// and #Nf with nFiles as two hex digits, then one #F line per filelist entry. _VERSION and
        /// _ID must supply at least two characters, and values from 0 to 255 fit the two hex
        /// digits.
        /// </summary>
        public static void RecordConfigFile(String configFilename, String _VERSION, int _SILENCE_TONE, String _ID, int nFiles, ArrayList filelist) {
            FileStream fs;
            byte[] CR;


            CR = new byte[2] { 0x0D, 0x0A };    //CR+LF

            // File.Create replaces any existing file of that name.
            fs = File.Create(configFilename);

            fs.Write(StrToByteArray("#Vr"), 0, 3);
            fs.Write(StrToByteArray(_VERSION), 0, 2);
            fs.Write(CR, 0, 2);

            fs.Write(StrToByteArray("#St"), 0, 3);
            fs.Write(StrToByteArray(String.Format("{0:x2}", _SILENCE_TONE)), 0, 2);
            fs.Write(CR, 0, 2);

            fs.Write(StrToByteArray("#Id"), 0, 3);
            fs.Write(StrToByteArray(_ID), 0, 2);
            fs.Write(CR, 0, 2);

            // The #Nf count comes from the nFiles argument, not from filelist.Count.
            fs.Write(StrToByteArray("#Nf"), 0, 3);
            fs.Write(StrToByteArray(String.Format("{0:x2}", nFiles)), 0, 2);
            fs.Write(CR, 0, 2);



            // Each #F line is 11 bytes: #F, then the index as one character ('0' plus the index,
            // so indices 0 to 9 give digits), six hex digits of size, then ConfigByte1 and
            // ConfigByte2 as one hex digit each. Encoded items use encodedFileSize and others use
            // inputFileSize. Example: index 2, size 12345 and config bytes 1 and 0 give
            // #F200303910.
            for (int nSoundFile = 0; nSoundFile < filelist.Count; nSoundFile++) {
                DB.SounderConfig.SoundItem currentFile = (DB.SounderConfig.SoundItem)filelist[nSoundFile];
                byte[] id;
                currentFile.callCode = nSoundFile.ToString();
                id = new byte[1] { (byte)(0x30 + nSoundFile) };	//000x
                if (currentFile.Encoded)
                    fs.Write(StrToByteArray("#F" + Encoding.UTF8.GetString(id, 0, 1) + String.Format("{0:x6}", currentFile.encodedFileSize) + String.Format("{0:x1}", currentFile.ConfigByte1) + String.Format("{0:x1}", currentFile.ConfigByte2)), 0, 11);
                else
                    fs.Write(StrToByteArray("#F" + Encoding.UTF8.GetString(id, 0, 1) + String.Format("{0:x6}", currentFile.inputFileSize) + String.Format("{0:x1}", currentFile.ConfigByte1) + String.Format("{0:x1}", currentFile.ConfigByte2)), 0, 11);
                fs.Write(CR, 0, 2);
            }

            fs.Close();
        }

        #endregion

        #region MyEvents

        /// <summary>
        /// Runs after a file name is typed into column 1. It always returns true; when the name
        /// cannot be used, the row is cleared instead.
        /// </summary>
        private bool EditAddFile() {
            if (dataGridViewAdd[1, dataGridViewAdd.CurrentCell.RowIndex].Value != DBNull.Value) {
                //Default file is not editable
                if (dataGridViewAdd.CurrentCell.RowIndex == 0)
                    if (AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex].inputFilePath.Equals("DEFAULT") || AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex].inputFilePath.Equals("")) {
                        // Row 0 with no file or DEFAULT is reset to the default entry, with
                        // updates off so these grid writes do not re-enter the handlers. The cell
                        // shows the localized DEFAULT text while the stored path stays DEFAULT.
                        Add.AllowUpdates = false;
                        CleanAddRow(dataGridViewAdd.CurrentCell.RowIndex);
                        AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex].inputFilePath = "DEFAULT";
                        dataGridViewAdd[1, dataGridViewAdd.CurrentCell.RowIndex].Value = m_ResourceManager.GetString("DEFAULT");
                        Add.AllowUpdates = true;
                        return true;
                    }

                // Only rows backed by an entry in AddConfig.Files are updated. The typed name is
                // resolved against the workplace folder and kept as typed if that file exists. A
                // missing file, or any exception such as an invalid path, clears the row.
                if (AddConfig.Files.Length > dataGridViewAdd.CurrentCell.RowIndex) { //row is already defined
                    try {
                        FileInfo fi = new FileInfo(Add.AddWorkplacePath + (string)dataGridViewAdd[1, dataGridViewAdd.CurrentCell.RowIndex].Value);
                        if (fi.Exists == true){//if file exists update
                            AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex].inputFilePath = (string)dataGridViewAdd[1, dataGridViewAdd.CurrentCell.RowIndex].Value;
                            UpdateAddFile(AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex], -1);
                            FillAddDataGridRow(AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex], dataGridViewAdd.CurrentCell.RowIndex);
                            return true;
                        }
                        else //if not exists, delete the row
                            CleanAddRow(dataGridViewAdd.CurrentCell.RowIndex);
                    }
                    catch { CleanAddRow(dataGridViewAdd.CurrentCell.RowIndex); }
                }
            }

            // Reached for a DBNull cell, a row beyond AddConfig.Files or a missing file, so a row
            // already cleared above is cleared again here.
            CleanAddRow(dataGridViewAdd.CurrentCell.RowIndex); // delete the empty or not existing row with no file

            return true;
        }

        /// <summary>
        /// Dispatches by column as soon as a cell turns dirty, before the edit is committed: 5 for
        /// the tone choice, 6 for repeat, and 7 for the encoded checkbox. Columns 0, 1, 8 and 9 are
        /// ignored here.
        /// </summary>
        private void dataGridViewAdd_CurrentCellDirtyStateChanged(object sender, EventArgs e) {
            if (Add.AllowUpdates) {
                Add.HasBeenClicked = true;
                switch (dataGridViewAdd.CurrentCell.ColumnIndex) {
                    case 5: PlayAddToneColumnSelected(); return;
                    case 6: RepeatAddColumnSelected(); return;
                    case 7: EncodedAddColumnSelected();
                        // If the total check fails after the encoded toggle, the row is set back
                        // to encoded in both AddConfig and the cell, the edit is ended and the
                        // cell repainted, then the file is updated, the row refilled and the total
                        // recounted.
                        if (!TotalAddCount()) {
                            MessageBox.Show(m_ResourceManager.GetString("totalsizemessage"));
                            AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex].Encoded = true;
                            dataGridViewAdd.EndEdit();
                            dataGridViewAdd[7, dataGridViewAdd.CurrentCell.RowIndex].Value = true;
                            dataGridViewAdd.InvalidateCell(7, dataGridViewAdd.CurrentCell.RowIndex);
                            if (AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex].Encoded)
                                UpdateAddFile(AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex], -1);
                            FillAddDataGridRow(AddConfig.Files[dataGridViewAdd.CurrentCell.RowIndex], dataGridViewAdd.CurrentCell.RowIndex);
                            TotalAddCount();
                           

                        }
                        break;
                    case 0: return;
                    case 1: return;
                        case 8: return; //Delete, no dirtychanged needed
                    case 9: return; //Play, no dirtychanged needed
                        
                }   
            }
        }

        /// <summary>
        /// Header clicks (row -1) and read-only cells are ignored. Column 2 opens the file search,
        /// column 3 the editor, and column 9 plays or stops.
        /// </summary>
        private void dataGridViewAdd_CellContentClick(object sender, DataGridViewCellEventArgs e) {
            if (e.RowIndex == -1) 
                return;
            
            if (Add.AllowUpdates) {
                Add.HasBeenClicked = true;
                if (dataGridViewAdd.CurrentCell.ReadOnly)
                    return;
                switch (dataGridViewAdd.CurrentCell.ColumnIndex) {
                    case 0: return;
                    case 1: return;
                    case 2:
                        // Updates stay off while the search runs. If the chosen file exceeds the
                        // total, the row is first retried as encoded; only if that also fails is
                        // the message shown and the row cleared.
                        Add.AllowUpdates = false;
                        SearchAddClicked();
                        if (!TotalAddCount()) {
                            dataGridViewAdd[7, dataGridViewAdd.CurrentCell.RowIndex].Value = true;
                            EncodedAddColumnSelected();
                            if (!TotalAddCount()) {
                                MessageBox.Show(m_ResourceManager.GetString("totalsizemessage"));
                                CleanAddRow(dataGridViewAdd.CurrentCell.RowIndex);
                                TotalAddCount();
                            }
                        }
                        // Sleep to allow any events (e.g "Value Changed") to take effect before enable updates...
                        for (int i = 0; i < 6; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(100); }
                        Add.AllowUpdates = true;
                         break;
                    case 3:
                        EditAddClicked();
                        break;
                    case 9: PlayAddClicked(); break;
                }
            }
        }

        /// <summary>
        /// The Delete key asks for confirmation, then clears the current row, recounts the total
        /// and reloads the addressable panel.
        /// </summary>
        private void dataGridViewAdd_KeyDown(object sender, KeyEventArgs e) {
            if (Add.AllowUpdates) {
                Add.HasBeenClicked = true;
                if (e.KeyCode.Equals(Keys.Delete)) { //delete
                    DialogResult result = MessageBox.Show(m_ResourceManager.GetString("mDelete"), m_ResourceManager.GetString("Attention"), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                    if (result.Equals(DialogResult.OK)) {
                        CleanAddRow(dataGridViewAdd.CurrentCell.RowIndex);
                        TotalAddCount();
                        Addressable_Load();
                    }
                }
            }
        }

        /// <summary>
        /// Only column 1, the file name, reacts to a committed value, and EditAddFile validates it.
        /// </summary>
        private void dataGridViewAdd_CellValueChanged(object sender, DataGridViewCellEventArgs e) {
            if (Add.AllowUpdates){
                Add.HasBeenClicked = true;
                switch (dataGridViewAdd.CurrentCell.ColumnIndex) {
                    case 0: return; //ToneColumn selected
                    case 1: EditAddFile(); break;
                    case 2: return;
                    case 3: return;
                    case 4: return;
                    case 5: return;
                    case 6: return;
                    case 7: return; //Encoded Column Selected
                    case 8: return; //Delete, no dirtychanged needed
                    case 9: return;
                }
            }
        }
        #endregion

        #region Elements Mouse Events

        /// <summary>
        /// Double-clicking the file name column opens the editor for that row; the header row and
        /// other columns do nothing.
        /// </summary>
        private void dataGridViewAdd_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e){
            if (e.RowIndex == -1)return;
            if (Add.AllowUpdates) {
                Add.HasBeenClicked = true;
                switch (dataGridViewAdd.CurrentCell.ColumnIndex) {
                    case 0: return; //ToneColumn selected
                    case 1: EditAddClicked(); break;
                    case 2: return;
                    case 3: return;
                    case 4: return;
                    case 5: return;
                    case 6: return;
                    case 7: return; //Encoded Column Selected
                    case 8: return; //Delete, no dirtychanged needed
                    case 9: return;
                }
            }
        }

        /// <summary>
        /// A right-click opens the row context menu. On the row just past the last AddConfig.Files
        /// entry, delete, edit and play are disabled and the first cell is selected; any other row
        /// selects its own first cell and enables all three. EndEdit commits any pending edit
        /// before the menu appears.
        /// </summary>
        private void dataGridViewAdd_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e) {
            if (e.Button.Equals(MouseButtons.Right))
                if (Add.AllowUpdates) {
                    if (e.RowIndex == -1) return;
                    dataGridViewAdd.CurrentCell.Selected = false;

                    if (e.RowIndex == AddConfig.Files.Length) {
                        toolStripMenuItemAddDelete.Enabled = false;
                        toolStripMenuItemAddEdit.Enabled = false;
                        toolStripMenuItemAddPlay.Enabled = false;
                        dataGridViewAdd[0, 0].Selected = true;
                    }
                    else {
                        dataGridViewAdd[0, e.RowIndex].Selected = true;
                        toolStripMenuItemAddDelete.Enabled = true;
                        toolStripMenuItemAddEdit.Enabled = true;
                        toolStripMenuItemAddPlay.Enabled = true;
                    }
                    dataGridViewAdd.EndEdit();
                    contextMenuStrip_Add.Show(Control.MousePosition);
                }
        }

        /// <summary>
        /// Stops playback before asking. Unlike the Delete key, a confirmed delete here recounts
        /// the total but does not reload the panel.
        /// </summary>
        private void toolStripMenuItemAddDelete_Click(object sender, EventArgs e) {
            //Stop playing music
            if (!MainPlayer.isStopAll)
                MainPlayer.stopAll();
            DialogResult result = MessageBox.Show(m_ResourceManager.GetString("mDelete"), m_ResourceManager.GetString("Attention"), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
            if (result.Equals(DialogResult.OK)) {
                CleanAddRow(dataGridViewAdd.CurrentCell.RowIndex);
                TotalAddCount();
            }
        }

        private void toolStripMenuItemAddEdit_Click(object sender, EventArgs e) {
            // Stop playing music
            if (!MainPlayer.isStopAll)
                MainPlayer.stopAll();
            EditAddClicked();
        }

        private void toolStripMenuItemAddPlay_Click(object sender, EventArgs e) {
            PlayAddClicked();
        }

        /// <summary>
        /// Sets cursor hints: No over grid cells that are disabled, Hand over the search, edit and
        /// play buttons, and the default cursor elsewhere and off the rows.
        /// </summary>
        private void dataGridViewAdd_CellMouseMove(object sender, DataGridViewCellMouseEventArgs e) {
            if (e.RowIndex == -1) { //No mouse on grid
                this.Cursor = Cursors.Default;
                return;
            }
            // && binds tighter than ||, so this reads as row 0 in columns 5 to 7, or row 2 in
            // column 6.
            if ((e.RowIndex == 0) && (e.ColumnIndex == 5 || e.ColumnIndex == 6 || e.ColumnIndex == 7) || (e.ColumnIndex == 6 && e.RowIndex == 2)) { //Mouse over cell allready disable
                this.Cursor = Cursors.No;
                return;
            }
            if ((e.ColumnIndex == 2) || (e.ColumnIndex == 3) || (e.ColumnIndex == 9)) { //Mouse over buttons lupa, edit, play
                this.Cursor = Cursors.Hand;
                return;
            }
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Leaving a cell always restores the default cursor; CellMouseMove sets it again over the
        /// next cell.
        /// </summary>
        private void dataGridViewAdd_CellMouseLeave(object sender, DataGridViewCellEventArgs e) {
            this.Cursor = Cursors.Default;
        }
        #endregion
       
    }
}
