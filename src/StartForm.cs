/*
 * Main window that lists the attached USB HID devices in a grid and hosts one configuration tab
 * per language for the addressable and conventional device types. The constructor runs first. It
 * prepares the application-data folders, reads ProgramData.xml and VersionData.xml (rewriting
 * either one when it cannot be read), picks the UI culture and builds the language tabs. Load then
 * sizes and loads the per-language configurations, and timer1 polls the USB bus on every tick.
 * UpdateUSB_DB compares a fresh enumeration with the grid and hands off to LoadUSB_DB for a full
 * rebuild when the device count differs. The Started flag and MainDB are the state shared by these
 * steps, and closing the form asks whether unsaved changes should be saved.
 */
namespace CalneTia
{
    #region Using directives

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;
    using System.Drawing;
    using HIDLibrary;
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;

    using System.Collections;
    using System.Globalization;
    using System.Resources;
    using System.Reflection;

    #endregion

    public partial class StartForm : Form
    {
        #region Properties

        // Language ressource
        private ResourceManager m_ResourceManager = new ResourceManager("CalneTia.App", Assembly.GetExecutingAssembly());

        /// <summary>
        /// Location and size of labelConfigAdd and dataGridViewAdd, captured in StartForm_Load
        /// after every language has been loaded.
        /// </summary>
        private Point oldPointConfigLabel;
        private Size oldSizeConfigLabel;
        private Point oldPointDataGrid;
        private Size oldSizeDataGrid;

        /// <summary>
        /// Starts at the compiled defaults. The constructor then replaces both with the last row of
        /// the version table, and MaximumLanguages is later set back to Constants.MaximumLanguages.
        /// </summary>
        private long MaximumMemorySizeValue= Constants.MaximumMemorySizeValue;
        private byte MaximumLanguages = Constants.MaximumLanguages;

        /// <summary>
        /// Single Edit form held in a static field. The constructor creates it and gives it the
        /// main player and the BlockAll/UnBlockAll callbacks.
        /// </summary>
        private static Edit editForm;

        // Audio codec
        private ADPCMCodec AudioDecoder = new ADPCMCodec("");

        /// <summary>
        /// Static holders for the conventional and addressable configuration of one language.
        /// StartForm_Load points them at each language in turn before calling the two loaders.
        /// </summary>
        private static DB.SounderConfig ConvConfig;
        private static DB.SounderConfig AddConfig;
        /// <summary>
        /// Help viewer process. It is killed on close when an "hh" process is running and this
        /// reference is set.
        /// </summary>
        private Process helpfileP;
        private ToolTip toolTip2 = new ToolTip();
        private BackupFormState BakState = new BackupFormState();
        /// <summary>
        /// Filled by LoadLanguages. The foreach in the constructor casts every element to
        /// CultureInfo, so only CultureInfo objects may be stored here.
        /// </summary>
        private ArrayList LanguagesArray = new ArrayList();

        /// <summary>
        /// Receives the selected language and the language count from MainDB in the constructor.
        /// </summary>
        public SystemREC SystemInformation;

        /// <summary>
        /// Default workspace path, relative to the working directory. Its file name also names the
        /// scratch folder under System, and it appears in the window title.
        /// </summary>
        private string WorkspacePATH = "System\\Generic.xml";

        /// <summary>
        /// Gates LoadUSB_DB: while this is false, that method only styles the plugged-devices grid
        /// and returns without touching the USB bus.
        /// </summary>
        private bool Started;
        private int selectedLanguage;
        private string selectedType = "";

        #endregion

        #region Controls

        private System.ComponentModel.IContainer components;
        private SplitContainer splitContainer1;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem newToolStripMenuItem;
        private ToolStripMenuItem openToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem SettingsToolStripMenuItem;
        private DataGridView dataGridViewPlugged;
        private System.Windows.Forms.Timer timer1;
        private ToolStripMenuItem toolStripMenuItemSaveAs;
        private ToolStripMenuItem toolStripMenuItemSave;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem contentsToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator7;
        private ToolStripMenuItem aboutToolStripMenuItem1;
        private HelpProvider helpProvider1;
        private ToolStripSeparator toolStripSeparator1;
        private Label labelDevices;
        private ToolStripComboBox LanguagetoolStripComboBox1;
        private DataGridViewTextBoxColumn deviceIDDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn deviceTypeDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn NFiles;
        private DataGridViewTextBoxColumn TotalTime;
        private DataGridViewTextBoxColumn deviceVersionDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn devicePathDataGridViewTextBoxColumn;
        private DataGridViewCheckBoxColumn checkDataGridViewCheckBoxColumn;
        private DataGridViewTextBoxColumn deviceUIDDataGridViewTextBoxColumn;
        private TabControl tabControl1;
        private TabPage tabPageAddressable;
        private USBDeviceListDataSet uSBDeviceListDataSet_Conv;
        private ContextMenuStrip contextMenuStrip_Conv;
        private ToolStripMenuItem toolStripMenuDelete;
        private ToolStripMenuItem toolStripMenuEdit;
        private ToolStripMenuItem toolStripMenuPlay;
        private BindingSource convDataGridTableBindingSource;
        private USBDeviceListDataSet uSBDeviceListDataSet_Add;
        private BindingSource addDataGridTableBindingSource;
        private Label labelConfigAdd;
        private Label labelDevicesAdd;
        private DataGridView USBDataGridView_Add;
        private DataGridView dataGridViewAdd;
        private Label labelPercentAdd;
        private Button buttonLoadAdd;
        private Label labelCapAdd;
        private ProgressBar progressBarCapacityAdd;
        private BindingSource uSBDevicesBindingSource;
        private BindingSource uSB_DevicesBindingSource_Add;
        private BindingSource uSB_DevicesBindingSource_Conv;
        private CheckBox checkBoxDefaultAdd;
        private TabControl tabControlAdd;
        private TabPage tabPage11;
        private TabPage tabPage12;
        private USBDeviceListDataSet uSBDeviceListDataSet;
        private TabPage tabPageConventional;
        private DataGridView dataGridViewConv;
        private Label labelConfigConv;
        private Button buttonLoadConv;
        private Label labelDevicesConv;
        private DataGridView USBDataGridView_Conv;
        private ContextMenuStrip contextMenuStripLanguage;
        private ToolStripMenuItem clearToolStripMenuItem;
        private ToolStripMenuItem clearAllToolStripMenuItem;
        private ToolStripMenuItem renameToolStripMenuItem;
        private Button buttonPlayConv;
        private Label label2Conv;
        private CheckBox checkBoxDefaultConv;
        private Label labelConvPercent;
        private Label labelCapConv;
        private ProgressBar progressBarConvCapacity;
        private TabControl tabControlConv;
        private TabPage tabPage1;
        private TabPage tabPage2;
        private ToolStripMenuItem addToolStripMenuItem;
        private ToolStripMenuItem toolStripMenuItem1;
        private DataGridViewTextBoxColumn typeDataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn fileDataGridViewTextBoxColumn1;
        private DataGridViewImageColumn Search;
        private DataGridViewImageColumn Edit;
        private DataGridViewTextBoxColumn timeDataGridViewTextBoxColumn1;
        private DataGridViewCheckBoxColumn playToneDataGridViewCheckBoxColumn1;
        private DataGridViewComboBoxColumn Repeat;
        private DataGridViewCheckBoxColumn encodedDataGridViewCheckBoxColumn1;
        private DataGridViewTextBoxColumn totalDataGridViewTextBoxColumn1;
        private DataGridViewImageColumn PlaySound;
        private DataGridViewTextBoxColumn deviceIDDataGridViewTextBoxColumn2;
        private DataGridViewCheckBoxColumn checkDataGridViewCheckBoxColumn2;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private DataGridViewTextBoxColumn deviceIDDataGridViewTextBoxColumn1;
        private DataGridViewCheckBoxColumn checkDataGridViewCheckBoxColumn1;
        private DataGridViewTextBoxColumn DeviceUID;
        private DataGridViewTextBoxColumn DeviceType;
        private ToolStripMenuItem generateINH32ToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ContextMenuStrip contextMenuStrip_Add;
        private ToolStripMenuItem toolStripMenuItemAddDelete;
        private ToolStripMenuItem toolStripMenuItemAddEdit;
        private ToolStripMenuItem toolStripMenuItemAddPlay;
        private Label labelAddMark500;
        private Label labelAddMark4M;
        private Label labelAdd500;
        private Label labelAdd4M;
        private DataGridViewTextBoxColumn typeDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn fileDataGridViewTextBoxColumn;
        private DataGridViewImageColumn dataGridViewImageColumn1;
        private DataGridViewImageColumn EditNew;
        private DataGridViewTextBoxColumn timeDataGridViewTextBoxColumn;
        private DataGridViewCheckBoxColumn playToneDataGridViewCheckBoxColumn;
        private DataGridViewComboBoxColumn dataGridViewComboBoxColumn1;
        private DataGridViewCheckBoxColumn encodedDataGridViewCheckBoxColumn;
        private DataGridViewTextBoxColumn totalDataGridViewTextBoxColumn;
        private DataGridViewImageColumn dataGridViewImageColumn2;
        private Label labelConv4M;
        private Label labelConv500;
        private Label labelConvMark500;
        private Label labelConvMark4M;
        private PictureBox pictureBoxConv;
        private PictureBox pictureBoxAdd;
        private ToolStripMenuItem ExampleProjectsToolStripMenuItem2;

        #endregion

        /// <summary>
        /// InitializeComponent must run first, because every later step reads or changes the
        /// designer-created controls.
        /// </summary>
        public StartForm(string[] args)
        {
            InitializeComponent();
            string tmpLang = "";
            

            Started = false;

            XmlSerializer serializerProgramData = new XmlSerializer(typeof(ProgramData));
            XmlSerializer serializerVersionDetails = new XmlSerializer(typeof(VersionsDetails));
            // Shared data folder for all users. ProgramData.xml, VersionData.xml, the System
            // folder and the copied examples all live under it.
            string AppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\QUANOMEX\\LOADER";

            // An optional first command-line argument selects the UI language. It is written into
            // ProgramData.xml before that file is read back further down, so the read picks it up.
            if (args.Length > 0)
            {
                tmpLang = args[0];

                if (!tmpLang.Equals(""))
                {
                    // Culture names use hyphens, so an argument such as "de_DE" becomes "de-DE"
                    // and can match a CultureInfo.Name later.
                    tmpLang = tmpLang.Replace("_", "-");

                    try
                    {
                        programData.LastWorkspace = WorkspacePATH;
                        programData.Idiom = tmpLang;
                        programData.Save(AppData + "\\ProgramData.xml");
                    }
                    catch
                    {
                        // A failed save is only logged. Startup continues with whatever
                        // ProgramData.xml already holds.
                        log.Debug("Didn't Save ProgramData");
  
                    }
                }
            }

            editForm = new Edit(MaximumMemorySizeValue, false);

            // Name is "Generic.xml" (11 characters), so Remove(11 - 4) strips ".xml" and the
            // scratch folder becomes AppData\System\_Generic.
            FileInfo fl = new FileInfo(WorkspacePATH);
            DirectoryInfo dl = new DirectoryInfo(AppData);
            // CreateSubdirectory also succeeds when the folder already exists, so this just makes
            // sure System is present.
            dl.CreateSubdirectory("System");
            DirectoryInfo ds = new DirectoryInfo(AppData + "\\System\\");
            DirectoryInfo dm = new DirectoryInfo(AppData + "\\System\\_" + fl.Name.Remove(fl.Name.Length - 4));
            
            // A scratch folder left by an earlier run is wiped with all its contents, after its
            // attributes are cleared. It is then recreated empty, so every session starts with an
            // empty scratch area.
            if (dm.Exists)
            {
                ClearAttributes(dm.FullName);
                dm.Delete(true);
            }

            ds.CreateSubdirectory("_" + fl.Name.Remove(fl.Name.Length - 4));
            // Points MainDB at the Generic.xml inside the System folder. The check further down
            // replaces it with WorkspacePATH only if this is empty.
            MainDB.WorkspacePath = ds.FullName + "Generic.xml";

            // Languages

            LoadLanguages();

            // Everything from the read to updateUI shares one catch. A missing or malformed
            // ProgramData.xml, or a null Idiom, all lead to a fresh file built from the current UI
            // culture.
            try
            {
                using (XmlReader reader = XmlReader.Create(AppData + "\\" + "ProgramData.xml"))
                {
                    programData = (ProgramData)serializerProgramData.Deserialize(reader);
                }

                // Set default language
                foreach( CultureInfo lang in LanguagesArray)
                {
                    if (programData.Idiom.Equals(lang.Name))
                    {
                        Thread.CurrentThread.CurrentUICulture = lang;
                    }
                }

                // Update Form
                updateUI();
            }
            catch
            {
                programData.LastWorkspace = WorkspacePATH;
                // Records the culture already in use so that the next start finds a matching
                // Idiom.
                programData.Idiom = Thread.CurrentThread.CurrentUICulture.ToString();
                programData.Save(AppData + "\\ProgramData.xml");
                log.Debug("ProgramData didn't open: Created New");
            }

            // Read Version Table
            try
            {
                using (XmlReader reader = XmlReader.Create(AppData + "\\" + "VersionData.xml"))
                {
                    VersionsDB = (VersionsDetails)serializerVersionDetails.Deserialize(reader);
                }
            }
            catch
            {
                VersionsDB.SaveToFile(AppData + "\\VersionData.xml");
                log.Debug("Created VersionData");
            }

            // Takes the memory size and language count from the last entry of VersionTable. For
            // example, a table of three entries uses index 2.
            MaximumMemorySizeValue = VersionsDB.VersionTable[VersionsDB.VersionTable.Length - 1].Memory;
            MaximumLanguages = VersionsDB.VersionTable[VersionsDB.VersionTable.Length - 1].nLanguage;

            updateSelectedLanguage();
            
            // The menu entry for example projects is shown only when an Examples folder ships next
            // to the executable. Its contents are copied into the data folder once, the first time
            // that folder is missing.
            ds = new DirectoryInfo(Application.StartupPath + "\\Examples\\");

            if (!ds.Exists)
            {
                ExampleProjectsToolStripMenuItem2.Visible = false;
            }
            else
            {
                ds = new DirectoryInfo(AppData + "\\Examples\\");
                
                if (!ds.Exists)
                {
                    CopyDir.Copy(Application.StartupPath + "\\Examples\\", AppData + "\\Examples\\");
                }

                ExampleProjectsToolStripMenuItem2.Visible = true;
            }

            // From here on, the tab count and MainDB's language count come from
            // Constants.MaximumLanguages, not from the version table value read above.
            MaximumLanguages = Constants.MaximumLanguages;
            MainDB.Language = MaximumLanguages;
            MainDB.nLanguage = MaximumLanguages;

            // New MDB
            {
                
                // Conventional
                contextMenuStrip_Conv.Items[0].Visible = false;
                dataGridViewConv.AllowUserToAddRows = false;
                dataGridViewConv.RowHeadersVisible = false;
                checkBoxDefaultAdd.Visible = true;
                checkBoxDefaultConv.Visible = true;

                tabControlAdd.Visible = true;
                tabControlConv.Visible = true;
                toolStripSeparator2.Visible = false;
                generateINH32ToolStripMenuItem.Visible = false;
                generateINH32ToolStripMenuItem.Enabled = false;

                toolStripMenuItemSave.Enabled = true;
                toolStripMenuItemSaveAs.Enabled = true;

                tabControlAdd.TabPages.Clear();
                tabControlConv.TabPages.Clear();
                // Builds one tab per language on each tab control, titled "Language0" to
                // "Language(N-1)". With 4 languages that gives Language0, Language1, Language2 and
                // Language3.
                for (int i = 0; i < MaximumLanguages; i++)
                {
                    tabControlAdd.TabPages.Add("Language" + i.ToString());
                    tabControlAdd.TabPages[i].BackColor = Color.White;
                    tabControlConv.TabPages.Add("Language" + i.ToString());
                    tabControlConv.TabPages[i].BackColor = Color.White;
                }

                
                // Print Panel Info
                SystemInformation.Language = MainDB.Language;
                SystemInformation.nLanguages = MainDB.nLanguage;

                // Keeps the language selection in range. If the count is above the maximum, or the
                // selected language is above the count, both fall back to a single language,
                // language 1.
                if ((MainDB.nLanguage > MaximumLanguages) || (MainDB.Language > MainDB.nLanguage)) 
                {
                    MainDB.Language = 1;
                    MainDB.nLanguage = 1;
                }

                // nullVal is simply zeroed along with the language fields.
                SystemInformation.nullVal = 0;

                // Set Addressable Tab for index 0
                if (tabControlAdd.SelectedIndex == SystemInformation.Language - 1) 
                {
                    checkBoxDefaultAdd.Checked = true;
                } 
                else 
                {
                    checkBoxDefaultAdd.Checked = false;
                }
                // Set Conventional Tab for index 0
                if (tabControlConv.SelectedIndex == SystemInformation.Language - 1)
                {
                    checkBoxDefaultConv.Checked = true;
                }
                else
                {
                    checkBoxDefaultConv.Checked = false;
                }


                // Load all connected USB devices
                LoadUSB_DB();

                // Set new path
                if (MainDB.WorkspacePath == "")
                {
                    MainDB.WorkspacePath = WorkspacePATH;
                }

                // From now on, each tick re-scans the USB bus through timer1_Tick.
                timer1.Enabled = true;

                // Change Menustrip color
                menuStrip1.BackColor = Color.OrangeRed;

                // Pass main player to Edit Form
                editForm.player = MainPlayer;
                // The Edit form uses these delegates to disable and re-enable this window while it
                // is working.
                editForm.Block = new Edit.BlockAll(BlockAll);
                editForm.UnBlock = new Edit.UnBlockAll(UnBlockAll);

                // Set tooltips of the grid columns
                dataGridViewConv.Columns[2].CellTemplate.ToolTipText = m_ResourceManager.GetString("ttImportFile");
                dataGridViewConv.Columns[3].CellTemplate.ToolTipText = m_ResourceManager.GetString("ttEditAudio");
                dataGridViewConv.Columns[5].CellTemplate.ToolTipText = m_ResourceManager.GetString("ttPlayTone"); ;
                dataGridViewConv.Columns[6].CellTemplate.ToolTipText = m_ResourceManager.GetString("ttRepeatAudio");
                dataGridViewConv.Columns[7].CellTemplate.ToolTipText = m_ResourceManager.GetString("ttEncode");

                dataGridViewAdd.Columns[2].CellTemplate.ToolTipText = m_ResourceManager.GetString("ttImportFile");
                dataGridViewAdd.Columns[3].CellTemplate.ToolTipText = m_ResourceManager.GetString("ttEditAudio");
                dataGridViewAdd.Columns[5].CellTemplate.ToolTipText = m_ResourceManager.GetString("ttPlayTone");
                dataGridViewAdd.Columns[6].CellTemplate.ToolTipText = m_ResourceManager.GetString("ttRepeatAudio");
                dataGridViewAdd.Columns[7].CellTemplate.ToolTipText = m_ResourceManager.GetString("ttEncode");

                // Opens the gate in LoadUSB_DB. Load and the timer can now rebuild the device list
                // from the hardware.
                Started = true;

                labelCapAdd.Hide();
                labelCapConv.Hide();

                // Delays are in milliseconds: a tooltip appears after 500 ms and hides again 1000
                // ms later.
                toolTip2.AutoPopDelay = 1000;
                toolTip2.InitialDelay = 500;
                toolTip2.ReshowDelay = 500;
                toolTip2.ShowAlways = true;

                toolTip2.SetToolTip(pictureBoxAdd, m_ResourceManager.GetString("UsedSpace"));
                toolTip2.SetToolTip(pictureBoxConv, m_ResourceManager.GetString("UsedSpace"));
                toolTip2.SetToolTip(progressBarCapacityAdd, m_ResourceManager.GetString("UsedSpace"));
                toolTip2.SetToolTip(progressBarConvCapacity, m_ResourceManager.GetString("UsedSpace"));
                toolTip2.SetToolTip(labelConvPercent, m_ResourceManager.GetString("UsedSpace"));
                toolTip2.SetToolTip(labelPercentAdd, m_ResourceManager.GetString("UsedSpace"));
                                                
            }

        }

        /// <summary>
        /// Light poll that runs on each tick and once from Load. It enumerates the HID devices into
        /// a throwaway DB, skipping repeated device paths, and sends no protocol packets. If the
        /// number found differs from the grid's row count, LoadUSB_DB does a full rebuild.
        /// Otherwise only the check column is refreshed from MainDB.
        /// </summary>
        private void UpdateUSB_DB()
        {
            // The timer is stopped for the whole scan and restarted at the end, so no tick starts
            // another scan midway.
            timer1.Enabled = false;
            DB tmpMainDB = new DB();

            // To prevent first time glitch:
            // However, only affects the first time the Datagridview is loaded
            DataGridViewCellStyle style = new DataGridViewCellStyle();
            style.BackColor = Color.FromArgb(237, 243, 254);
            dataGridViewPlugged.AlternatingRowsDefaultCellStyle = style;

            usbMainInterface.Connect();
            // Left empty. The throwaway entries exist only to be counted, so no device data is
            // requested.
            byte[] StructSounder = new byte[1024];

            short num = 0;
            foreach (HidDevice _hidDevice in usbMainInterface.HidDeviceList)
            {
                bool duplicate = false;

                // A path already in the temporary list marks this device as a duplicate, which is
                // then not counted.
                for (int i = 0; i < tmpMainDB.PluggedSounders.Length; i++)
                {
                    if (_hidDevice.DevicePath.Equals(tmpMainDB.PluggedSounders[i].USBPath))
                    {
                        duplicate = true;
                    }
                }

                if (!duplicate)
                {
                    tmpMainDB.AddSounder(new DB.USBDevice(false, _hidDevice.DevicePath, _hidDevice.Attributes.VendorHexId, _hidDevice.Attributes.ProductHexId, "0", ref StructSounder, StructSounder.Length, num, programData));
                    num++;
                }
            }

            // With no devices attached, MainDB's list is emptied right away. The count check below
            // still triggers a rebuild if rows remain.
            if (tmpMainDB.PluggedSounders.Length == 0)
            {
                MainDB.ClearPluggedSounders();
            }
            // Verify If any USB Device was Removed
            if (tmpMainDB.PluggedSounders.Length != dataGridViewPlugged.Rows.Count)
            {
                LoadUSB_DB();
            }
            else
            {
                // Column 5 of the plugged grid holds the device path and column 6 the check box.
                // Each row whose path matches a sounder in MainDB gets that sounder's DeviceCheck
                // value.
                for (int i = 0; i < dataGridViewPlugged.Rows.Count; i++)
                {
                    foreach (DB.USBDevice Sounder in MainDB.PluggedSounders)
                    {
                        if (Sounder.USBPath.Equals((string)dataGridViewPlugged.Rows[i].Cells[5].EditedFormattedValue))
                        {
                            dataGridViewPlugged.Rows[i].Cells[6].Value = Sounder.DeviceCheck;
                        }

                    }
                }
            }
            timer1.Enabled = true;
        }

        // Load USB List to Datagridview
        private void LoadUSB_DB()
        {
            byte[] sys_buff1 = new byte[1024];

            dataGridViewPlugged.RowHeadersVisible = false;
            byte block_ID;
            // To prevent first time glitch:
            // However, only affects the first time the Datagridview is loaded
            DataGridViewCellStyle style = new DataGridViewCellStyle();
            style.BackColor = Color.FromArgb(237, 243, 254);
            dataGridViewPlugged.AlternatingRowsDefaultCellStyle = style;

            if (!Started) return;

            usbMainInterface.Connect();

            // MainDB is emptied before the scan, so the duplicate test below only compares devices
            // found in this same pass.
            MainDB.ClearPluggedSounders();
            // Counts every entry of HidDeviceList, including skipped duplicates. It is passed to
            // each protocol call as the index of the device to talk to.
            short num = 0;


            foreach (HidDevice _hidDevice in usbMainInterface.HidDeviceList)
            {
                block_ID = 0;

                bool duplicate = false;

                for (int i = 0; i < MainDB.PluggedSounders.Length; i++)
                {
                    if (_hidDevice.DevicePath.Equals(MainDB.PluggedSounders[i].USBPath))
                    {
                        duplicate = true;
                    }
                }

                if (!duplicate)
                {
                    byte[] dummy_src_ptr = new byte[64];
                    byte[] dummy_dest_ptr = new byte[64];
                    byte dummy_src_len = 0;
                    byte dummy_dest_len = 0;
                    bool check = true;

                    // Send a dummy packet
                    usbMainInterface.GFEProtocol_SendDummy(dummy_src_len, ref dummy_src_ptr, dummy_dest_len, ref dummy_dest_ptr, num);

                    // Verify if it is a QUANOMEX device using the new fw.
                    if (usbMainInterface.GFEProtocol_GetID(dummy_src_len, ref dummy_src_ptr, dummy_dest_len, ref dummy_dest_ptr, num))
                    {
                        byte[] V2_Id = { Convert.ToByte('G'), Convert.ToByte('C'), Convert.ToByte('F'), Convert.ToByte('G') };

                        dummy_src_ptr[2] = 0x00;
                        dummy_dest_ptr[2] = 0x00;


                        // Load stored struct
                        usbMainInterface.QUANOMEXProtocol_GetDataStruct(ref sys_buff1, sys_buff1.Length, ref V2_Id, V2_Id.Length, num);
                        
                        // The user's tick for this path is read from the grid before the grid is
                        // rebuilt. A device not in the grid yet keeps the default of true.
                        for (int i = 0; i < dataGridViewPlugged.Rows.Count; i++)
                        {
                            if (_hidDevice.DevicePath.Equals((string)dataGridViewPlugged.Rows[i].Cells[5].EditedFormattedValue))
                            {
                                check = (bool)dataGridViewPlugged.Rows[i].Cells[6].EditedFormattedValue;
                            }
                        }
                        
                        MainDB.AddSounder(new DB.USBDevice(check, _hidDevice.DevicePath, _hidDevice.Attributes.VendorHexId, _hidDevice.Attributes.ProductHexId, "0", ref sys_buff1, sys_buff1.Length, num, programData));


                    }
                    else // Not a Version 2 FW device. 
                    {
                        // Proceed as Usual
                        usbMainInterface.Transmitt((Byte)DB.USBDevice.StructId.SysConf, ref block_ID, ref sys_buff1, sys_buff1.Length, num);

                        for (int i = 0; i < dataGridViewPlugged.Rows.Count; i++)
                        {
                            if (_hidDevice.DevicePath.Equals((string)dataGridViewPlugged.Rows[i].Cells[5].EditedFormattedValue))
                            {
                                check = (bool)dataGridViewPlugged.Rows[i].Cells[6].EditedFormattedValue;
                            }
                        }
                        
                        MainDB.AddSounder(new DB.USBDevice(check, _hidDevice.DevicePath, _hidDevice.Attributes.VendorHexId, _hidDevice.Attributes.ProductHexId, "0", ref sys_buff1, sys_buff1.Length, num, programData));


                    }

                }

                num++;

            }

            // An empty device list leaves MainDB with no plugged sounders.
            if (usbMainInterface.HidDeviceList.Length == 0)
            {
                MainDB.ClearPluggedSounders();
            }

            // The bound data set is cleared and refilled from MainDB, so the grid shows exactly
            // the sounders kept above.
            uSBDeviceListDataSet.USB_Devices.Clear();

            // Effectivelly add to dataGridView
            foreach (DB.USBDevice Sounder in MainDB.PluggedSounders)
            {
                try
                {
                    // The type column shows the resource string "UID_" followed by DeviceUID, and
                    // total time is DeviceTotalAudio parsed as Int64 and formatted by
                    // GetLengthString. If building a row throws, for example because Int64.Parse
                    // rejects the text, that device is left out of the grid.
                    uSBDeviceListDataSet.USB_Devices.AddUSB_DevicesRow(Sounder.USBVID, Sounder.USBPID, Sounder.USBPath, Sounder.USBDeviceID, Sounder.DeviceCheck, m_ResourceManager.GetString("UID_" + Sounder.DeviceUID), Sounder.DeviceUID, Sounder.DeviceVersion, Sounder.DeviceNFiles, GetLengthString(Int64.Parse(Sounder.DeviceTotalAudio)));
                }
                catch
                {
                }
            }

            dataGridViewPlugged.RowHeadersVisible = false;

            // Marks the new rows as unchanged in the data set.
            uSBDeviceListDataSet.AcceptChanges();
        }

        private void StartForm_Load(object sender, EventArgs e)
        {
            // Centres the window on its screen. For example, a 1920x1080 screen at (0,0) and an
            // 800x600 client area give a location of (560, 240).
            Rectangle screen = Screen.GetBounds(Bounds);
            Location = new Point(screen.X + screen.Width / 2 - ClientSize.Width / 2, screen.Y + screen.Height / 2 - ClientSize.Height / 2);


            // If either per-language config array does not match nLanguage, both are cleared and
            // refilled with one new SounderConfig per language, keeping them the same length.
            if ((MainDB.ConvLanguages.Length != MainDB.nLanguage) || (MainDB.AddLanguages.Length != MainDB.nLanguage))
            {
                MainDB.ClearConvLanguages();
                MainDB.ClearAddLanguages();

                for (int i = 0; i < MainDB.nLanguage; i++)
                {
                    MainDB.AddAddLanguage(new DB.SounderConfig());
                    MainDB.AddConvLanguage(new DB.SounderConfig());
                }
            }
            // Opens both tab controls on the last language tab, index nLanguage - 1.
            tabControlAdd.SelectedIndex = MainDB.nLanguage - 1;
            tabControlConv.SelectedIndex = MainDB.nLanguage - 1;


            // For each language i, ConvConfig and AddConfig are set to that language's entries
            // before Conventional_Load and Addressable_Load are called.
            for (int i = 0; i < MainDB.nLanguage; i++)
            {
                ConvConfig= MainDB.ConvLanguages[i];
                AddConfig = MainDB.AddLanguages[i];

                Conventional_Load();

                Addressable_Load();
            }

            // Load old size and point
            oldPointConfigLabel = labelConfigAdd.Location;
            oldSizeConfigLabel = labelConfigAdd.Size;
            oldPointDataGrid = dataGridViewAdd.Location;
            oldSizeDataGrid = dataGridViewAdd.Size;

            Icon = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("CalneTia.Resources.icon.ico"));

            // Started is true by now, so a count mismatch here leads to a full hardware scan
            // before the labels are refreshed.
            UpdateUSB_DB();
            updateUI();
        }

        /// <summary>
        /// On close, the help viewer and all playback are stopped first. If either configuration
        /// was changed, the user is asked Yes/No/Cancel.
        /// </summary>
        private void StartForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            DialogResult result = DialogResult.No;

            if (IsProcessOpen("hh") && helpfileP != null)
            {
                helpfileP.Kill();
                helpfileP.Dispose();
                helpfileP = null;
            }

            MainPlayer.stopAll();

            if ((Add.HasBeenClicked) || (Conv.HasBeenClicked))
            {
                result = MessageBox.Show(m_ResourceManager.GetString("SaveDevice"), m_ResourceManager.GetString("Attention"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                if (result.Equals(DialogResult.Yes)) 
                {
                    // Yes saves and keeps the window open if SaveProject returns false. Any answer
                    // other than Yes or No, such as Cancel, keeps the window open. No closes
                    // without saving.
                    if (!SaveProject()) e.Cancel = true; 
                }
                else if (!result.Equals(DialogResult.No)) e.Cancel = true;
            }
        }

        /// <summary>
        /// Re-reads every visible string from the resource manager for the current UI culture. It
        /// runs at startup, on Load and on every resize, and pauses the polling timer while it
        /// works.
        /// </summary>
        private void updateUI()
        {
            timer1.Enabled = false;

            tabPageAddressable.Text = m_ResourceManager.GetString("BConfigAdd");
            tabPageConventional.Text = m_ResourceManager.GetString("BConfigConv");

            FileInfo flInfo = new FileInfo(WorkspacePATH); 
            // Title is a space, ProductName, the localised "Form" text, " - " and the workspace
            // file name, such as "Generic.xml".
            Text = " " + ProductName + " " + m_ResourceManager.GetString("Form") + " - " + flInfo.Name;

            fileToolStripMenuItem.Text = m_ResourceManager.GetString("FileMenu");
            SettingsToolStripMenuItem.Text = m_ResourceManager.GetString("Language");
            newToolStripMenuItem.Text = m_ResourceManager.GetString("New");
            openToolStripMenuItem.Text = m_ResourceManager.GetString("Open");
            toolStripMenuItemSaveAs.Text = m_ResourceManager.GetString("Save");
            exitToolStripMenuItem.Text = m_ResourceManager.GetString("Exit");
            aboutToolStripMenuItem1.Text = m_ResourceManager.GetString("AboutMenu");
            helpToolStripMenuItem.Text = m_ResourceManager.GetString("HelpMenu");
            contentsToolStripMenuItem.Text = m_ResourceManager.GetString("ContentsMenu");
            toolStripMenuItemSave.Text = m_ResourceManager.GetString("SaveMenu");
            
            // Datagridview PluggedDevices headers
            DataGridViewTextBoxColumn column;
            
            // Only columns 0 to 5 are cast to text-box columns and relabelled. Column 6 of this
            // grid is the check box column read during the USB scans.
            column = (DataGridViewTextBoxColumn)dataGridViewPlugged.Columns[0];
            column.HeaderText = m_ResourceManager.GetString("H_ID");
            column = (DataGridViewTextBoxColumn)dataGridViewPlugged.Columns[1];
            column.HeaderText = m_ResourceManager.GetString("H_Type");
            column = (DataGridViewTextBoxColumn)dataGridViewPlugged.Columns[2];
            column.HeaderText = m_ResourceManager.GetString("H_Files");
            column = (DataGridViewTextBoxColumn)dataGridViewPlugged.Columns[3];
            column.HeaderText = m_ResourceManager.GetString("H_TotalTime");
            column = (DataGridViewTextBoxColumn)dataGridViewPlugged.Columns[4];
            column.HeaderText = m_ResourceManager.GetString("H_Version");
            column = (DataGridViewTextBoxColumn)dataGridViewPlugged.Columns[5];
            column.HeaderText = m_ResourceManager.GetString("H_DevicePath");

            labelDevices.Text = m_ResourceManager.GetString("labelDevices");

            // The addressable and conventional tabs relabel their own controls in these two
            // methods.
            UpdateAddUI();
            UpdateConvUI();


            toolTip2.SetToolTip(pictureBoxAdd, m_ResourceManager.GetString("UsedSpace"));
            toolTip2.SetToolTip(pictureBoxConv, m_ResourceManager.GetString("UsedSpace"));
            toolTip2.SetToolTip(progressBarCapacityAdd, m_ResourceManager.GetString("UsedSpace"));
            toolTip2.SetToolTip(progressBarConvCapacity, m_ResourceManager.GetString("UsedSpace"));
            toolTip2.SetToolTip(labelConvPercent, m_ResourceManager.GetString("UsedSpace"));
            toolTip2.SetToolTip(labelPercentAdd, m_ResourceManager.GetString("UsedSpace"));

            timer1.Enabled = true;
        }

        /// <summary>
        /// The device list is refreshed first, so both tab updates that follow see the current
        /// MainDB.PluggedSounders.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            UpdateUSB_DB();
            UpdateConvUSB();
            UpdateAddUSB();
        }

        private void StartForm_Resize(object sender, EventArgs e)
        {
            // Every resize runs the full relabelling in updateUI, not just a layout pass.
            updateUI();
        }

        /// <summary>
        /// Forces the full rebuild. Like any LoadUSB_DB call, it only styles the grid while Started
        /// is false.
        /// </summary>
        private void RefreshDatagridViewUSBD()
        {
            LoadUSB_DB();
        }

    }
}
