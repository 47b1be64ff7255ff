/*
 * Holds the menu, tab and language handlers of the main form and the calls that switch the open
 * project. New and Open first pass through SaveChangesAsked, which stops playback and may save.
 * They then hand a DB to LoadProject, which makes it MainDB and runs StartForm_Load again to
 * rebuild every tab. The language menu changes the UI culture and saves it in ProgramData.xml. The
 * family tab handlers swap ConvConfig or AddConfig for the selected language and keep the
 * unsaved-change flags as they were. BlockAll and UnBlockAll share BakState and are meant to be
 * called as a pair.
 */
namespace CalneTia
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Threading;
    using System.Windows.Forms;

    public partial class StartForm : Form
    {
        private static string AppDataFolder
        {
            // Built with backslash separators, and every settings, example and generic-workspace
            // path in these handlers starts from it.
            get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\QUANOMEX\\LOADER"; }
        }

        /// <summary>Keeps the user from changing the messages or loading while a dialog works.</summary>
        private void BlockAll()
        {
            // The current states are saved before being forced off, so UnBlockAll restores what
            // was there rather than enabling everything. A second BlockAll before UnBlockAll would
            // save the already blocked states.
            BakState.ConvAllowUpdates = Conv.AllowUpdates;
            BakState.AddAllowUpdates = Add.AllowUpdates;
            BakState.buttonLoadConvEnabled = buttonLoadConv.Enabled;
            BakState.buttonLoadAddEnabled = buttonLoadAdd.Enabled;
            BakState.dataGridViewConvReadOnly = dataGridViewConv.ReadOnly;
            BakState.dataGridViewAddReadOnly = dataGridViewAdd.ReadOnly;
            Conv.AllowUpdates = false;
            Add.AllowUpdates = false;
            buttonLoadConv.Enabled = false;
            buttonLoadAdd.Enabled = false;
            dataGridViewConv.ReadOnly = true;
            dataGridViewAdd.ReadOnly = true;
        }

        /// <summary>
        /// Restores only what the last BlockAll saved in BakState; without a BlockAll first, it
        /// applies whatever BakState holds.
        /// </summary>
        private void UnBlockAll()
        {
            Conv.AllowUpdates = BakState.ConvAllowUpdates;
            Add.AllowUpdates = BakState.AddAllowUpdates;
            buttonLoadConv.Enabled = BakState.buttonLoadConvEnabled;
            buttonLoadAdd.Enabled = BakState.buttonLoadAddEnabled;
            dataGridViewConv.ReadOnly = BakState.dataGridViewConvReadOnly;
            dataGridViewAdd.ReadOnly = BakState.dataGridViewAddReadOnly;
        }

        /// <summary>
        /// Makes the first cell current when rows arrive in a message grid without one, as .NET's
        /// DataGridView does by itself and Mono's does not: the grid handlers read CurrentCell.
        /// </summary>
        private void MessageRows_ListChanged(object sender, System.ComponentModel.ListChangedEventArgs e)
        {
            // Only the Conv binding source is tested, so any other sender is taken to be the Add
            // grid.
            DataGridView grid = sender == convDataGridTableBindingSource ? dataGridViewConv : dataGridViewAdd;
            // grid[0, 0] is column 0 of row 0; a grid that already has a current cell is left
            // alone.
            if (grid.CurrentCell == null && grid.Rows.Count > 0) grid.CurrentCell = grid[0, 0];
        }

        /// <summary>
        /// Shows the column's image in an image cell without a value, as .NET's DataGridView does
        /// by itself and Mono's does not.
        /// </summary>
        private void MessageGrid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // A column that is not an image column gives null through the as cast, and its value
            // stays untouched.
            DataGridViewImageColumn column = ((DataGridView)sender).Columns[e.ColumnIndex] as DataGridViewImageColumn;
            if (column != null && e.Value == null) e.Value = column.Image;
        }

        private static bool IsProcessOpen(string name)
        {
            // Matches by process name, with no path and no extension.
            return Process.GetProcessesByName(name).Length > 0;
        }

        private void contentsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // One help viewer at a time: while the earlier started process is still running, the
            // click does nothing. The path is quoted so that a start folder with spaces reaches hh
            // as one argument.
            if (helpfileP != null && !helpfileP.HasExited) return;
            helpfileP = Process.Start("hh", "\"" + Path.Combine(Application.StartupPath, "Help.htm") + "\"");
        }

        private void aboutToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            MessageBox.Show(ProductName + " " + ProductVersion, m_ResourceManager.GetString("AboutMenu"), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void toolStripMenuItemSave_Click(object sender, EventArgs e)
        {
            SaveProject();
        }

        private void toolStripMenuItemSaveAs_Click(object sender, EventArgs e)
        {
            SaveProject(true);
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>The save prompt that closing uses; false when the user cancels or the save fails.</summary>
        private bool SaveChangesAsked()
        {
            // Playback stops even when nothing has changed and no prompt follows.
            MainPlayer.stopAll();
            // The HasBeenClicked flags of both families serve as the project's unsaved-change
            // marks; with neither set there is no prompt and the caller goes on.
            if (!Add.HasBeenClicked && !Conv.HasBeenClicked) return true;
            DialogResult result = MessageBox.Show(m_ResourceManager.GetString("SaveDevice"), m_ResourceManager.GetString("Attention"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
            // Yes gives the result of SaveProject, so a failed save keeps the current project
            // open; No gives true and Cancel gives false.
            if (result == DialogResult.Yes) return SaveProject();
            return result == DialogResult.No;
        }

        /// <summary>Goes back to an empty Generic workspace.</summary>
        private void newToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!SaveChangesAsked()) return;
            // The Generic workspace folder is emptied by deleting it with its contents and
            // creating it again. ClearAttributes runs on it first, since a recursive Delete throws
            // on read-only files.
            DirectoryInfo generic = new DirectoryInfo(AppDataFolder + "\\System\\_Generic");
            if (generic.Exists)
            {
                ClearAttributes(generic.FullName);
                generic.Delete(true);
            }
            generic.Create();
            DB emptyDB = new DB();
            // WorkspacePath is made absolute here, but LoadProject receives the relative
            // "System\\Generic.xml" as WorkspacePATH, while OpenProject passes the full path for
            // both.
            emptyDB.WorkspacePath = new FileInfo(AppDataFolder + "\\System\\Generic.xml").FullName;
            LoadProject(emptyDB, "System\\Generic.xml");
        }

        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenProject(null);
        }

        private void ExampleProjectsToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            OpenProject(AppDataFolder + "\\Examples");
        }

        private void OpenProject(string initialDirectory)
        {
            if (!SaveChangesAsked()) return;
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "XML (*.xml)|*.xml";
            dialog.Title = m_ResourceManager.GetString("Open");
            // A null folder leaves the dialog's default; the examples folder is made absolute.
            if (initialDirectory != null) dialog.InitialDirectory = new DirectoryInfo(initialDirectory).FullName;
            if (dialog.ShowDialog() != DialogResult.OK) return;
            DB openedDB;
            try
            {
                // Any exception from DB.Open shows the invalid-file message, and the current
                // project stays loaded.
                openedDB = DB.Open(dialog.FileName);
            }
            catch
            {
                MessageBox.Show(m_ResourceManager.GetString("FileNotValid"), m_ResourceManager.GetString("Attention"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            openedDB.WorkspacePath = new FileInfo(dialog.FileName).FullName;
            LoadProject(openedDB, openedDB.WorkspacePath);
        }

        /// <summary>Makes the project the workspace and reloads every language tab, as at start.</summary>
        private void LoadProject(DB project, string workspace)
        {
            // The plugged sounders describe the hardware rather than the project, so the new DB
            // takes over the current list.
            project.PluggedSounders = MainDB.PluggedSounders;
            // A project saved with another language count, or whose Language lies outside 1 to
            // nLanguage, gets both set to MaximumLanguages. For example, with a maximum of 4 and a
            // project holding nLanguage 4 and Language 0, Language becomes 4.
            if (project.nLanguage != MaximumLanguages || project.Language < 1 || project.Language > project.nLanguage)
            {
                project.nLanguage = MaximumLanguages;
                project.Language = MaximumLanguages;
            }
            // MainDB and the SystemInformation language values must be set before StartForm_Load,
            // which builds the tabs from them.
            MainDB = project;
            WorkspacePATH = workspace;
            SystemInformation.Language = MainDB.Language;
            SystemInformation.nLanguages = MainDB.nLanguage;
            // Both families' CheckedDevices are set to -1 before the reload, as the language menu
            // also does.
            Conv.CheckedDevices = -1;
            Add.CheckedDevices = -1;
            StartForm_Load(this, EventArgs.Empty);
            // Language is 1-based while tab indexes are 0-based, so the box is ticked when the
            // selected index equals Language - 1.
            checkBoxDefaultConv.Checked = tabControlConv.SelectedIndex == MainDB.Language - 1;
            checkBoxDefaultAdd.Checked = tabControlAdd.SelectedIndex == MainDB.Language - 1;
        }

        private void SettingsToolStripMenuItem_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Drop-down positions map one to one onto LanguagesArray; an item past its end, or one
            // not found (-1), is ignored.
            int index = SettingsToolStripMenuItem.DropDownItems.IndexOf(e.ClickedItem);
            if (index < 0 || index >= LanguagesArray.Count) return;
            CultureInfo culture = (CultureInfo)LanguagesArray[index];
            // The UI culture is changed on the current thread and stored as the idiom in
            // ProgramData.xml. The UI and the USB lists are then refreshed so their texts follow
            // the new culture.
            Thread.CurrentThread.CurrentUICulture = culture;
            programData.Idiom = culture.Name;
            programData.Save(AppDataFolder + "\\ProgramData.xml");
            updateSelectedLanguage();
            updateUI();
            Conv.CheckedDevices = -1;
            Add.CheckedDevices = -1;
            RefreshDatagridViewUSBD();
            UpdateConvUSB();
            UpdateAddUSB();
        }

        /// <summary>
        /// A message grid makes its rows anew when it first shows, losing the settings of its
        /// unbound cells, so the family's shown language is loaded again.
        /// </summary>
        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Any page other than the conventional one is treated as the addressable family.
            if (tabControl1.SelectedTab == tabPageConventional) tabControlConv_SelectedIndexChanged(sender, e);
            else tabControlAdd_SelectedIndexChanged(sender, e);
        }

        private void tabControlConv_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Nothing happens before start-up has finished, or when the index lies outside
            // MainDB.ConvLanguages, for example -1 when no tab is selected.
            if (!Started || tabControlConv.SelectedIndex < 0 || tabControlConv.SelectedIndex >= MainDB.ConvLanguages.Length) return;
            MainPlayer.stopAll();
            // The unsaved-change flag is saved and restored around Conventional_Load, so switching
            // tabs leaves it as it was whatever the load does to it.
            bool clicked = Conv.HasBeenClicked;
            ConvConfig = MainDB.ConvLanguages[tabControlConv.SelectedIndex];
            Conventional_Load();
            Conv.HasBeenClicked = clicked;
            checkBoxDefaultConv.Checked = tabControlConv.SelectedIndex == MainDB.Language - 1;
        }

        private void tabControlAdd_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Same guard and flag handling as the conventional handler, using the addressable
            // languages.
            if (!Started || tabControlAdd.SelectedIndex < 0 || tabControlAdd.SelectedIndex >= MainDB.AddLanguages.Length) return;
            MainPlayer.stopAll();
            bool clicked = Add.HasBeenClicked;
            AddConfig = MainDB.AddLanguages[tabControlAdd.SelectedIndex];
            Addressable_Load();
            Add.HasBeenClicked = clicked;
            checkBoxDefaultAdd.Checked = tabControlAdd.SelectedIndex == MainDB.Language - 1;
        }

        private void checkBoxDefaultConv_Click(object sender, EventArgs e)
        {
            SetDefaultLanguage(tabControlConv.SelectedIndex);
        }

        private void checkBoxDefaultAdd_Click(object sender, EventArgs e)
        {
            SetDefaultLanguage(tabControlAdd.SelectedIndex);
        }

        /// <summary>Makes the language of tab index the sounders' default; the default cannot be unchecked.</summary>
        private void SetDefaultLanguage(int index)
        {
            // SelectedIndex is -1 when no tab is selected.
            if (index < 0) return;
            // For example, tab 0 gives Language 1.
            MainDB.Language = (byte)(index + 1);
            SystemInformation.Language = MainDB.Language;
            // Only the conventional flag is set, and SaveChangesAsked tests both, so either one
            // marks the project as changed.
            Conv.HasBeenClicked = true;
            // Each box is ticked only if its family's shown tab is the new default. Clicking an
            // already ticked box sets it again, so the default cannot be unchecked.
            checkBoxDefaultConv.Checked = tabControlConv.SelectedIndex == index;
            checkBoxDefaultAdd.Checked = tabControlAdd.SelectedIndex == index;
            UpdateConvUI();
            UpdateAddUI();
        }
    }
}
