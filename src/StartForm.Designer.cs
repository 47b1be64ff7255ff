namespace CalneTia
{
    using System.Drawing;
    using System.Reflection;
    using System.Windows.Forms;

    /// <summary>
    /// The message grids. .NET's DataGridView raises CellValueChanged only when a value really
    /// changes, Mono's on every write, so a handler that fills its own row again would call
    /// itself without end: the writes that a CellValueChanged handler makes raise no event.
    /// Mono never raises CurrentCellDirtyStateChanged: it is raised here where .NET raises it,
    /// on a click that toggles a check box cell and on a pick in a combo box cell's list.
    /// </summary>
    public class MessageGridView : DataGridView
    {
        private bool raising;

        protected override void OnCellContentClick(DataGridViewCellEventArgs e)
        {
            base.OnCellContentClick(e);
            DataGridViewCheckBoxCell cell = e.RowIndex >= 0 ? this[e.ColumnIndex, e.RowIndex] as DataGridViewCheckBoxCell : null;
            if (cell != null && !cell.ReadOnly) OnCurrentCellDirtyStateChanged(System.EventArgs.Empty);
        }

        protected override void OnEditingControlShowing(DataGridViewEditingControlShowingEventArgs e)
        {
            base.OnEditingControlShowing(e);
            ComboBox combo = e.Control as ComboBox;
            if (combo == null) return;
            combo.SelectionChangeCommitted -= ComboBox_SelectionChangeCommitted;
            combo.SelectionChangeCommitted += ComboBox_SelectionChangeCommitted;
        }

        private void ComboBox_SelectionChangeCommitted(object sender, System.EventArgs e)
        {
            OnCurrentCellDirtyStateChanged(e);
        }

        protected override void OnCellValueChanged(DataGridViewCellEventArgs e)
        {
            if (raising) return;
            raising = true;
            try { base.OnCellValueChanged(e); }
            finally { raising = false; }
        }
    }

    public partial class StartForm
    {
        private static Image ResourceImage(string name)
        {
            return Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream("CalneTia.Resources." + name));
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.menuStrip1 = new MenuStrip();
            this.fileToolStripMenuItem = new ToolStripMenuItem();
            this.newToolStripMenuItem = new ToolStripMenuItem();
            this.openToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator = new ToolStripSeparator();
            this.toolStripMenuItemSave = new ToolStripMenuItem();
            this.toolStripMenuItemSaveAs = new ToolStripMenuItem();
            this.ExampleProjectsToolStripMenuItem2 = new ToolStripMenuItem();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.generateINH32ToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.exitToolStripMenuItem = new ToolStripMenuItem();
            this.SettingsToolStripMenuItem = new ToolStripMenuItem();
            this.LanguagetoolStripComboBox1 = new ToolStripComboBox();
            this.helpToolStripMenuItem = new ToolStripMenuItem();
            this.contentsToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator7 = new ToolStripSeparator();
            this.aboutToolStripMenuItem1 = new ToolStripMenuItem();
            this.helpProvider1 = new HelpProvider();
            this.timer1 = new Timer(this.components);
            this.splitContainer1 = new SplitContainer();
            this.labelDevices = new Label();
            this.dataGridViewPlugged = new DataGridView();
            this.deviceIDDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.deviceTypeDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.NFiles = new DataGridViewTextBoxColumn();
            this.TotalTime = new DataGridViewTextBoxColumn();
            this.deviceVersionDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.devicePathDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.checkDataGridViewCheckBoxColumn = new DataGridViewCheckBoxColumn();
            this.deviceUIDDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.uSBDeviceListDataSet = new USBDeviceListDataSet();
            this.uSBDevicesBindingSource = new BindingSource(this.components);
            this.uSBDeviceListDataSet_Conv = new USBDeviceListDataSet();
            this.uSBDeviceListDataSet_Add = new USBDeviceListDataSet();
            this.convDataGridTableBindingSource = new BindingSource(this.components);
            this.addDataGridTableBindingSource = new BindingSource(this.components);
            this.uSB_DevicesBindingSource_Conv = new BindingSource(this.components);
            this.uSB_DevicesBindingSource_Add = new BindingSource(this.components);
            this.tabControl1 = new TabControl();
            this.tabPageAddressable = new TabPage();
            this.tabPageConventional = new TabPage();
            this.contextMenuStrip_Conv = new ContextMenuStrip(this.components);
            this.addToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripMenuDelete = new ToolStripMenuItem();
            this.toolStripMenuEdit = new ToolStripMenuItem();
            this.toolStripMenuPlay = new ToolStripMenuItem();
            this.toolStripMenuItem1 = new ToolStripMenuItem();
            this.contextMenuStrip_Add = new ContextMenuStrip(this.components);
            this.toolStripMenuItemAddDelete = new ToolStripMenuItem();
            this.toolStripMenuItemAddEdit = new ToolStripMenuItem();
            this.toolStripMenuItemAddPlay = new ToolStripMenuItem();
            this.contextMenuStripLanguage = new ContextMenuStrip(this.components);
            this.renameToolStripMenuItem = new ToolStripMenuItem();
            this.clearToolStripMenuItem = new ToolStripMenuItem();
            this.clearAllToolStripMenuItem = new ToolStripMenuItem();

            // Conventional tab
            this.labelConfigConv = new Label();
            this.tabControlConv = new TabControl();
            this.tabPage1 = new TabPage();
            this.tabPage2 = new TabPage();
            this.checkBoxDefaultConv = new CheckBox();
            this.dataGridViewConv = new MessageGridView();
            this.typeDataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
            this.fileDataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
            this.Search = new DataGridViewImageColumn();
            this.Edit = new DataGridViewImageColumn();
            this.timeDataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
            this.playToneDataGridViewCheckBoxColumn1 = new DataGridViewCheckBoxColumn();
            this.Repeat = new DataGridViewComboBoxColumn();
            this.encodedDataGridViewCheckBoxColumn1 = new DataGridViewCheckBoxColumn();
            this.totalDataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
            this.PlaySound = new DataGridViewImageColumn();
            this.buttonPlayConv = new Button();
            this.label2Conv = new Label();
            this.labelCapConv = new Label();
            this.pictureBoxConv = new PictureBox();
            this.progressBarConvCapacity = new ProgressBar();
            this.labelConvPercent = new Label();
            this.labelConvMark500 = new Label();
            this.labelConv500 = new Label();
            this.labelConvMark4M = new Label();
            this.labelConv4M = new Label();
            this.labelDevicesConv = new Label();
            this.USBDataGridView_Conv = new DataGridView();
            this.deviceIDDataGridViewTextBoxColumn2 = new DataGridViewTextBoxColumn();
            this.checkDataGridViewCheckBoxColumn2 = new DataGridViewCheckBoxColumn();
            this.dataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new DataGridViewTextBoxColumn();
            this.buttonLoadConv = new Button();

            // Addressable tab
            this.labelConfigAdd = new Label();
            this.tabControlAdd = new TabControl();
            this.tabPage11 = new TabPage();
            this.tabPage12 = new TabPage();
            this.checkBoxDefaultAdd = new CheckBox();
            this.dataGridViewAdd = new MessageGridView();
            this.typeDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.fileDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.dataGridViewImageColumn1 = new DataGridViewImageColumn();
            this.EditNew = new DataGridViewImageColumn();
            this.timeDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.playToneDataGridViewCheckBoxColumn = new DataGridViewCheckBoxColumn();
            this.dataGridViewComboBoxColumn1 = new DataGridViewComboBoxColumn();
            this.encodedDataGridViewCheckBoxColumn = new DataGridViewCheckBoxColumn();
            this.totalDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.dataGridViewImageColumn2 = new DataGridViewImageColumn();
            this.labelCapAdd = new Label();
            this.pictureBoxAdd = new PictureBox();
            this.progressBarCapacityAdd = new ProgressBar();
            this.labelPercentAdd = new Label();
            this.labelAddMark500 = new Label();
            this.labelAdd500 = new Label();
            this.labelAddMark4M = new Label();
            this.labelAdd4M = new Label();
            this.labelDevicesAdd = new Label();
            this.USBDataGridView_Add = new DataGridView();
            this.deviceIDDataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
            this.checkDataGridViewCheckBoxColumn1 = new DataGridViewCheckBoxColumn();
            this.DeviceType = new DataGridViewTextBoxColumn();
            this.DeviceUID = new DataGridViewTextBoxColumn();
            this.buttonLoadAdd = new Button();

            this.SuspendLayout();

            // Menu
            this.menuStrip1.Items.AddRange(new ToolStripItem[] { this.fileToolStripMenuItem, this.SettingsToolStripMenuItem, this.helpToolStripMenuItem, this.LanguagetoolStripComboBox1 });
            this.fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                this.newToolStripMenuItem, this.openToolStripMenuItem, this.toolStripSeparator,
                this.toolStripMenuItemSave, this.toolStripMenuItemSaveAs, this.ExampleProjectsToolStripMenuItem2,
                this.toolStripSeparator2, this.generateINH32ToolStripMenuItem, this.toolStripSeparator1, this.exitToolStripMenuItem });
            this.fileToolStripMenuItem.Text = "File";
            this.newToolStripMenuItem.Text = "New";
            this.newToolStripMenuItem.Click += new System.EventHandler(this.newToolStripMenuItem_Click);
            this.openToolStripMenuItem.Text = "Open";
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            this.toolStripMenuItemSave.Text = "Save";
            this.toolStripMenuItemSave.Click += new System.EventHandler(this.toolStripMenuItemSave_Click);
            this.toolStripMenuItemSaveAs.Text = "Save As";
            this.toolStripMenuItemSaveAs.Click += new System.EventHandler(this.toolStripMenuItemSaveAs_Click);
            this.ExampleProjectsToolStripMenuItem2.Text = "Example projects";
            this.ExampleProjectsToolStripMenuItem2.Click += new System.EventHandler(this.ExampleProjectsToolStripMenuItem2_Click);
            this.generateINH32ToolStripMenuItem.Text = "Generate INH32";
            this.generateINH32ToolStripMenuItem.Click += new System.EventHandler(this.generateINH32ToolStripMenuItem_Click);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            this.SettingsToolStripMenuItem.Text = "Language";
            this.SettingsToolStripMenuItem.DropDown.ItemClicked += new ToolStripItemClickedEventHandler(this.SettingsToolStripMenuItem_DropDownItemClicked);
            this.LanguagetoolStripComboBox1.Visible = false;
            this.helpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.contentsToolStripMenuItem, this.toolStripSeparator7, this.aboutToolStripMenuItem1 });
            this.helpToolStripMenuItem.Text = "Help";
            this.contentsToolStripMenuItem.Text = "Contents";
            this.contentsToolStripMenuItem.Click += new System.EventHandler(this.contentsToolStripMenuItem_Click);
            this.aboutToolStripMenuItem1.Text = "About";
            this.aboutToolStripMenuItem1.Click += new System.EventHandler(this.aboutToolStripMenuItem1_Click);
            this.menuStrip1.Dock = DockStyle.Top;

            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);

            // Data sources
            this.uSBDevicesBindingSource.DataSource = this.uSBDeviceListDataSet;
            this.uSBDevicesBindingSource.DataMember = "USB_Devices";
            this.uSB_DevicesBindingSource_Conv.DataSource = this.uSBDeviceListDataSet_Conv;
            this.uSB_DevicesBindingSource_Conv.DataMember = "USB_Devices";
            this.uSB_DevicesBindingSource_Add.DataSource = this.uSBDeviceListDataSet_Add;
            this.uSB_DevicesBindingSource_Add.DataMember = "USB_Devices";
            this.convDataGridTableBindingSource.DataSource = this.uSBDeviceListDataSet_Conv;
            this.convDataGridTableBindingSource.DataMember = "ConvDataGridTable";
            this.addDataGridTableBindingSource.DataSource = this.uSBDeviceListDataSet_Add;
            this.addDataGridTableBindingSource.DataMember = "AddDataGridTable";

            // Device list
            this.splitContainer1.Orientation = Orientation.Horizontal;
            this.splitContainer1.Size = new Size(1000, 676);
            this.splitContainer1.SplitterDistance = 140;
            this.splitContainer1.FixedPanel = FixedPanel.Panel1;
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.Panel1.Controls.Add(this.dataGridViewPlugged);
            this.splitContainer1.Panel1.Controls.Add(this.labelDevices);
            this.splitContainer1.Panel2.Controls.Add(this.tabControl1);
            this.labelDevices.Dock = DockStyle.Top;
            this.labelDevices.Height = 20;
            this.labelDevices.Text = "Devices";
            this.dataGridViewPlugged.Dock = DockStyle.Fill;
            this.dataGridViewPlugged.AutoGenerateColumns = false;
            this.dataGridViewPlugged.AllowUserToAddRows = false;
            this.dataGridViewPlugged.AllowUserToDeleteRows = false;
            this.dataGridViewPlugged.ReadOnly = true;
            this.dataGridViewPlugged.BackgroundColor = Color.White;
            this.dataGridViewPlugged.Columns.AddRange(new DataGridViewColumn[] {
                this.deviceIDDataGridViewTextBoxColumn, this.deviceTypeDataGridViewTextBoxColumn, this.NFiles, this.TotalTime,
                this.deviceVersionDataGridViewTextBoxColumn, this.devicePathDataGridViewTextBoxColumn, this.checkDataGridViewCheckBoxColumn,
                this.deviceUIDDataGridViewTextBoxColumn });
            Bind(this.deviceIDDataGridViewTextBoxColumn, "DeviceID", 60);
            Bind(this.deviceTypeDataGridViewTextBoxColumn, "DeviceType", 180);
            Bind(this.NFiles, "NFiles", 70);
            Bind(this.TotalTime, "TotalTime", 90);
            Bind(this.deviceVersionDataGridViewTextBoxColumn, "DeviceVersion", 70);
            Bind(this.devicePathDataGridViewTextBoxColumn, "DevicePath", 420);
            Bind(this.checkDataGridViewCheckBoxColumn, "Check", 50);
            Bind(this.deviceUIDDataGridViewTextBoxColumn, "DeviceUID", 50);
            this.deviceUIDDataGridViewTextBoxColumn.Visible = false;
            this.dataGridViewPlugged.DataSource = this.uSBDevicesBindingSource;

            // Family tabs
            this.tabControl1.Dock = DockStyle.Fill;
            this.tabControl1.Controls.Add(this.tabPageAddressable);
            this.tabControl1.Controls.Add(this.tabPageConventional);
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            this.tabPageAddressable.Text = "Addressable";
            this.tabPageAddressable.BackColor = Color.White;
            this.tabPageConventional.Text = "Conventional";
            this.tabPageConventional.BackColor = Color.White;

            // Context menus
            this.contextMenuStrip_Conv.Items.AddRange(new ToolStripItem[] { this.addToolStripMenuItem, this.toolStripMenuDelete, this.toolStripMenuEdit, this.toolStripMenuPlay });
            this.addToolStripMenuItem.Text = "Add";
            this.addToolStripMenuItem.Click += new System.EventHandler(this.addToolStripMenuItem_Click);
            this.toolStripMenuDelete.Text = "Delete";
            this.toolStripMenuDelete.Click += new System.EventHandler(this.toolStripMenuDelete_Click);
            this.toolStripMenuEdit.Text = "Edit";
            this.toolStripMenuEdit.Click += new System.EventHandler(this.toolStripMenuEdit_Click);
            this.toolStripMenuPlay.Text = "Play";
            this.toolStripMenuPlay.Click += new System.EventHandler(this.toolStripMenuPlay_Click);
            this.toolStripMenuItem1.Visible = false;
            this.contextMenuStrip_Add.Items.AddRange(new ToolStripItem[] { this.toolStripMenuItemAddDelete, this.toolStripMenuItemAddEdit, this.toolStripMenuItemAddPlay });
            this.toolStripMenuItemAddDelete.Text = "Delete";
            this.toolStripMenuItemAddDelete.Click += new System.EventHandler(this.toolStripMenuItemAddDelete_Click);
            this.toolStripMenuItemAddEdit.Text = "Edit";
            this.toolStripMenuItemAddEdit.Click += new System.EventHandler(this.toolStripMenuItemAddEdit_Click);
            this.toolStripMenuItemAddPlay.Text = "Play";
            this.toolStripMenuItemAddPlay.Click += new System.EventHandler(this.toolStripMenuItemAddPlay_Click);
            this.contextMenuStripLanguage.Items.AddRange(new ToolStripItem[] { this.renameToolStripMenuItem, this.clearToolStripMenuItem, this.clearAllToolStripMenuItem });
            this.renameToolStripMenuItem.Text = "Rename";
            this.renameToolStripMenuItem.Click += new System.EventHandler(this.renameToolStripMenuItem_Click);
            this.clearToolStripMenuItem.Text = "Clear";
            this.clearToolStripMenuItem.Click += new System.EventHandler(this.clearToolStripMenuItem_Click);
            this.clearAllToolStripMenuItem.Text = "Clear all";
            this.clearAllToolStripMenuItem.Click += new System.EventHandler(this.clearAllToolStripMenuItem_Click);

            // Conventional page
            LayoutFamily(this.tabPageConventional, this.labelConfigConv, this.tabControlConv, this.checkBoxDefaultConv, this.dataGridViewConv,
                this.labelCapConv, this.pictureBoxConv, this.progressBarConvCapacity, this.labelConvPercent, this.labelConvMark500, this.labelConv500,
                this.labelConvMark4M, this.labelConv4M, this.labelDevicesConv, this.USBDataGridView_Conv, this.buttonLoadConv);
            this.tabControlConv.Controls.Add(this.tabPage1);
            this.tabControlConv.Controls.Add(this.tabPage2);
            this.tabControlConv.MouseClick += new MouseEventHandler(this.tabControlConv_MouseClick);
            this.tabControlConv.SelectedIndexChanged += new System.EventHandler(this.tabControlConv_SelectedIndexChanged);
            this.checkBoxDefaultConv.Click += new System.EventHandler(this.checkBoxDefaultConv_Click);
            MessageColumns(this.dataGridViewConv, this.typeDataGridViewTextBoxColumn1, this.fileDataGridViewTextBoxColumn1, this.Search, this.Edit,
                this.timeDataGridViewTextBoxColumn1, this.playToneDataGridViewCheckBoxColumn1, this.Repeat, this.encodedDataGridViewCheckBoxColumn1,
                this.totalDataGridViewTextBoxColumn1, this.PlaySound);
            this.dataGridViewConv.DataSource = this.convDataGridTableBindingSource;
            this.convDataGridTableBindingSource.ListChanged += new System.ComponentModel.ListChangedEventHandler(this.MessageRows_ListChanged);
            this.dataGridViewConv.CellContentClick += new DataGridViewCellEventHandler(this.dataGridViewConv_CellContentClick);
            this.dataGridViewConv.CurrentCellDirtyStateChanged += new System.EventHandler(this.dataGridViewConv_CurrentCellDirtyStateChanged);
            this.dataGridViewConv.CellValueChanged += new DataGridViewCellEventHandler(this.dataGridViewConv_CellValueChanged);
            this.dataGridViewConv.CellMouseDoubleClick += new DataGridViewCellMouseEventHandler(this.dataGridViewConv_CellMouseDoubleClick);
            this.dataGridViewConv.CellMouseClick += new DataGridViewCellMouseEventHandler(this.dataGridViewConv_CellMouseClick);
            this.dataGridViewConv.CellMouseMove += new DataGridViewCellMouseEventHandler(this.dataGridViewConv_CellMouseMove);
            this.dataGridViewConv.CellFormatting += new DataGridViewCellFormattingEventHandler(this.dataGridViewConv_CellFormatting);
            this.dataGridViewConv.CellFormatting += new DataGridViewCellFormattingEventHandler(this.MessageGrid_CellFormatting);
            this.dataGridViewConv.MouseLeave += new System.EventHandler(this.dataGridViewConv_MouseLeave);
            this.dataGridViewConv.KeyDown += new KeyEventHandler(this.dataGridViewConv_KeyDown);
            this.buttonPlayConv.SetBounds(678, 80, 32, 26);
            this.buttonPlayConv.Image = ResourceImage("playDataGrid.png");
            this.buttonPlayConv.Click += new System.EventHandler(this.buttonPlayConv_Click);
            this.buttonPlayConv.MouseEnter += new System.EventHandler(this.buttonPlayConv_MouseEnter);
            this.buttonPlayConv.MouseLeave += new System.EventHandler(this.buttonPlayConv_MouseLeave);
            this.label2Conv.SetBounds(520, 84, 155, 18);
            this.label2Conv.TextAlign = ContentAlignment.MiddleRight;
            this.tabPageConventional.Controls.Add(this.buttonPlayConv);
            this.tabPageConventional.Controls.Add(this.label2Conv);
            DeviceColumns(this.USBDataGridView_Conv, this.deviceIDDataGridViewTextBoxColumn2, this.checkDataGridViewCheckBoxColumn2,
                this.dataGridViewTextBoxColumn1, this.dataGridViewTextBoxColumn2);
            this.USBDataGridView_Conv.DataSource = this.uSB_DevicesBindingSource_Conv;
            this.USBDataGridView_Conv.CellContentClick += new DataGridViewCellEventHandler(this.uSB_DevicesDataGridView_Conv_CellContentClick);
            this.buttonLoadConv.Click += new System.EventHandler(this.buttonLoadConv_Click);

            // Addressable page
            LayoutFamily(this.tabPageAddressable, this.labelConfigAdd, this.tabControlAdd, this.checkBoxDefaultAdd, this.dataGridViewAdd,
                this.labelCapAdd, this.pictureBoxAdd, this.progressBarCapacityAdd, this.labelPercentAdd, this.labelAddMark500, this.labelAdd500,
                this.labelAddMark4M, this.labelAdd4M, this.labelDevicesAdd, this.USBDataGridView_Add, this.buttonLoadAdd);
            this.tabControlAdd.Controls.Add(this.tabPage11);
            this.tabControlAdd.Controls.Add(this.tabPage12);
            this.tabControlAdd.MouseClick += new MouseEventHandler(this.tabControlAdd_MouseClick);
            this.tabControlAdd.SelectedIndexChanged += new System.EventHandler(this.tabControlAdd_SelectedIndexChanged);
            this.checkBoxDefaultAdd.Click += new System.EventHandler(this.checkBoxDefaultAdd_Click);
            MessageColumns(this.dataGridViewAdd, this.typeDataGridViewTextBoxColumn, this.fileDataGridViewTextBoxColumn, this.dataGridViewImageColumn1, this.EditNew,
                this.timeDataGridViewTextBoxColumn, this.playToneDataGridViewCheckBoxColumn, this.dataGridViewComboBoxColumn1, this.encodedDataGridViewCheckBoxColumn,
                this.totalDataGridViewTextBoxColumn, this.dataGridViewImageColumn2);
            this.dataGridViewAdd.DataSource = this.addDataGridTableBindingSource;
            this.addDataGridTableBindingSource.ListChanged += new System.ComponentModel.ListChangedEventHandler(this.MessageRows_ListChanged);
            this.dataGridViewAdd.CellContentClick += new DataGridViewCellEventHandler(this.dataGridViewAdd_CellContentClick);
            this.dataGridViewAdd.CurrentCellDirtyStateChanged += new System.EventHandler(this.dataGridViewAdd_CurrentCellDirtyStateChanged);
            this.dataGridViewAdd.CellValueChanged += new DataGridViewCellEventHandler(this.dataGridViewAdd_CellValueChanged);
            this.dataGridViewAdd.CellMouseDoubleClick += new DataGridViewCellMouseEventHandler(this.dataGridViewAdd_CellMouseDoubleClick);
            this.dataGridViewAdd.CellMouseClick += new DataGridViewCellMouseEventHandler(this.dataGridViewAdd_CellMouseClick);
            this.dataGridViewAdd.CellMouseMove += new DataGridViewCellMouseEventHandler(this.dataGridViewAdd_CellMouseMove);
            this.dataGridViewAdd.CellMouseLeave += new DataGridViewCellEventHandler(this.dataGridViewAdd_CellMouseLeave);
            this.dataGridViewAdd.CellFormatting += new DataGridViewCellFormattingEventHandler(this.MessageGrid_CellFormatting);
            this.dataGridViewAdd.KeyDown += new KeyEventHandler(this.dataGridViewAdd_KeyDown);
            DeviceColumns(this.USBDataGridView_Add, this.deviceIDDataGridViewTextBoxColumn1, this.checkDataGridViewCheckBoxColumn1,
                this.DeviceType, this.DeviceUID);
            this.USBDataGridView_Add.DataSource = this.uSB_DevicesBindingSource_Add;
            this.USBDataGridView_Add.CellContentClick += new DataGridViewCellEventHandler(this.USBDataGridView_Add_CellContentClick);
            this.buttonLoadAdd.Click += new System.EventHandler(this.buttonLoadAdd_Click);

            // Form
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(1000, 700);
            this.MinimumSize = new Size(1016, 738);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.KeyPreview = true;
            this.StartPosition = FormStartPosition.Manual;
            this.Load += new System.EventHandler(this.StartForm_Load);
            this.FormClosing += new FormClosingEventHandler(this.StartForm_FormClosing);
            this.Resize += new System.EventHandler(this.StartForm_Resize);
            this.KeyDown += new KeyEventHandler(this.StartForm_KeyDown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private static void Bind(DataGridViewColumn column, string property, int width)
        {
            column.DataPropertyName = property;
            column.Name = property;
            column.Width = width;
        }

        /// <summary>Places the controls of one family page: language tabs over the message grid, capacity bar, sounders and Load.</summary>
        private static void LayoutFamily(TabPage page, Label labelConfig, TabControl languages, CheckBox defaultLanguage, DataGridView messages,
            Label labelCap, PictureBox picture, ProgressBar capacity, Label percent, Label mark500, Label label500, Label mark4M, Label label4M,
            Label labelDevices, DataGridView devices, Button load)
        {
            labelConfig.SetBounds(10, 8, 300, 18);
            languages.SetBounds(10, 30, 700, 24);
            defaultLanguage.SetBounds(720, 32, 260, 20);
            labelCap.SetBounds(10, 62, 110, 18);
            picture.SetBounds(10, 62, 0, 0);
            capacity.SetBounds(10, 62, 400, 16);
            percent.SetBounds(420, 62, 290, 16);
            mark500.SetBounds(55, 78, 10, 14);
            mark500.Text = "|";
            label500.SetBounds(45, 90, 30, 14);
            label500.Text = "500";
            mark4M.SetBounds(405, 78, 10, 14);
            mark4M.Text = "|";
            label4M.SetBounds(400, 90, 30, 14);
            label4M.Text = "4M";
            messages.SetBounds(10, 110, 700, 360);
            messages.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Bottom;
            labelDevices.SetBounds(720, 88, 260, 18);
            devices.SetBounds(720, 110, 260, 250);
            devices.AutoGenerateColumns = false;
            devices.AllowUserToAddRows = false;
            devices.AllowUserToDeleteRows = false;
            devices.RowHeadersVisible = false;
            devices.BackgroundColor = Color.White;
            load.SetBounds(720, 370, 260, 30);
            load.Text = "Load";
            page.Controls.AddRange(new Control[] { labelConfig, languages, defaultLanguage, labelCap, picture, capacity, mark500, mark4M, label500, label4M, percent, messages, labelDevices, devices, load });
        }

        /// <summary>The ten message columns, in the order the code indexes them.</summary>
        private static void MessageColumns(DataGridView grid, DataGridViewTextBoxColumn type, DataGridViewTextBoxColumn file, DataGridViewImageColumn search,
            DataGridViewImageColumn edit, DataGridViewTextBoxColumn time, DataGridViewCheckBoxColumn playTone, DataGridViewComboBoxColumn repeat,
            DataGridViewCheckBoxColumn encoded, DataGridViewTextBoxColumn total, DataGridViewImageColumn play)
        {
            grid.AutoGenerateColumns = false;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.AllowUserToResizeRows = false;
            grid.RowHeadersVisible = false;
            grid.SelectionMode = DataGridViewSelectionMode.CellSelect;
            grid.MultiSelect = false;
            grid.BackgroundColor = Color.White;
            grid.Columns.AddRange(new DataGridViewColumn[] { type, file, search, edit, time, playTone, repeat, encoded, total, play });
            Bind(type, "Type", 110);
            Bind(file, "File", 155);
            Bind(time, "Time", 55);
            time.ReadOnly = true;
            Bind(playTone, "PlayTone", 60);
            Bind(encoded, "Encoded", 60);
            Bind(total, "Total", 65);
            total.ReadOnly = true;
            search.Name = "Search";
            search.Width = 45;
            search.Image = ResourceImage("search.png");
            edit.Name = "Edit";
            edit.Width = 45;
            edit.Image = ResourceImage("edit.png");
            repeat.Name = "Repeat";
            repeat.Width = 65;
            play.Name = "Play";
            play.Image = ResourceImage("playDataGrid.png");
            play.Width = 45;
        }

        /// <summary>The sounders of one family: ID, check box (column 1), type and UID.</summary>
        private static void DeviceColumns(DataGridView grid, DataGridViewTextBoxColumn id, DataGridViewCheckBoxColumn check, DataGridViewTextBoxColumn type, DataGridViewTextBoxColumn uid)
        {
            grid.Columns.AddRange(new DataGridViewColumn[] { id, check, type, uid });
            Bind(id, "DeviceID", 40);
            id.HeaderText = "ID";
            id.ReadOnly = true;
            Bind(check, "Check", 40);
            check.ReadOnly = true;
            Bind(type, "DeviceType", 170);
            type.HeaderText = "Type";
            type.ReadOnly = true;
            Bind(uid, "DeviceUID", 40);
            uid.Visible = false;
        }
    }
}
