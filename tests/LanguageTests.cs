/*
 * Exercises the language tabs, the tab context menu, the interface language setting, F1 help and
 * the about box, all through a form from Ui.Start. Each language tab keeps its own list of
 * messages in the DB language arrays. The grid is refilled from the list of whichever tab is
 * shown. Dialogs raised by handlers are answered in advance with Ui.Answer, with several answers
 * queued when one call raises several dialogs.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CalneTia.Tests
{
    public class LanguageTests
    {
        [Fact]
        public void EachLanguageTabShowsItsOwnMessages()
        {
            using (StartForm form = Ui.Start())
            {
                Ui.Get<TabControl>(form, "tabControl1").SelectedIndex = 1;
                TabControl tabs = Ui.Get<TabControl>(form, "tabControlConv");
                DataGridView grid = Ui.Get<DataGridView>(form, "dataGridViewConv");
                tabs.SelectedIndex = 1;
                Ui.Import(form, 1, Ui.Wav(Path.Combine(Ui.Folder(), "second.wav"), 1));
                // Language tab 3 has nothing in row 1, so the shared grid must show an empty name
                // there.
                tabs.SelectedIndex = 3;
                Assert.Equal("", grid[1, 1].Value);
                tabs.SelectedIndex = 1;
                Assert.Equal("second.wav", grid[1, 1].Value);
                // The import was stored only in the list of the tab shown at the time, index 1.
                Assert.Equal("second.wav", Ui.Static<DB>("MainDB").ConvLanguages[1].Files[1].inputFilePath);
            }
        }

        [Fact]
        public void DefaultLanguageCheckMakesTheShownTabTheDefault()
        {
            using (StartForm form = Ui.Start())
            {
                Ui.Get<TabControl>(form, "tabControl1").SelectedIndex = 1;
                Ui.Get<TabControl>(form, "tabControlConv").SelectedIndex = 1;
                CheckBox check = Ui.Get<CheckBox>(form, "checkBoxDefaultConv");
                Assert.False(check.Checked);
                Ui.Call(form, "checkBoxDefaultConv_Click", check, EventArgs.Empty);
                Assert.True(check.Checked);
                // For tab index 1 the stored language is 2, one above the index, both in MainDB
                // and in the SystemInformation record.
                Assert.Equal(2, Ui.Static<DB>("MainDB").Language);
                Assert.Equal(2, Ui.Get<StartForm.SystemREC>(form, "SystemInformation").Language);
                Assert.EndsWith(": Language 4", check.Text);
            }
        }

        [Fact]
        public void TabMenuRenamesAndClearsTheClickedTab()
        {
            using (StartForm form = Ui.Start())
            {
                TabControl tabs = Ui.Get<TabControl>(form, "tabControlAdd");
                // The click point lies inside the rectangle of the third tab, index 2, so the menu
                // items that follow act on that tab.
                Rectangle third = tabs.GetTabRect(2);
                Ui.Call(form, "tabControlAdd_MouseClick", tabs, new MouseEventArgs(MouseButtons.Right, 1, third.X + 5, third.Y + 5, 0));
                // The menu opened by the right click is closed, so it does not stay open while its
                // items' handlers are called directly.
                Ui.Get<ContextMenuStrip>(form, "contextMenuStripLanguage").Close();
                Ui.Answer(Ui.Type("English"));
                Ui.Call(form, "renameToolStripMenuItem_Click", null, EventArgs.Empty);
                Assert.Equal("English", tabs.TabPages[2].Text);
                Assert.Equal("English", Ui.Static<DB>("MainDB").AddLanguages[2].LanguageName);
                Ui.Answer(Ui.Reply(DialogResult.OK));
                Ui.Call(form, "clearToolStripMenuItem_Click", null, EventArgs.Empty);
                // Clearing brings back the default name: "Language" followed by the tab's number
                // counted from 1.
                Assert.Equal("Language 3", tabs.TabPages[2].Text);
                // Two answers are queued, the typed name for the rename and OK for the clear-all
                // confirmation.
                Ui.Answer(Ui.Type("Other"), Ui.Reply(DialogResult.OK));
                Ui.Call(form, "renameToolStripMenuItem_Click", null, EventArgs.Empty);
                Ui.Call(form, "clearAllToolStripMenuItem_Click", null, EventArgs.Empty);
                // After clearing all, every tab's stored name is "Language", with no number.
                Assert.All(Ui.Static<DB>("MainDB").AddLanguages, l => Assert.Equal("Language", l.LanguageName));
            }
        }

        [Fact]
        public void SettingsMenuSwitchesToSpanishForThisAndTheNextStart()
        {
            using (StartForm form = Ui.Start())
            {
                ToolStripMenuItem settings = Ui.Get<ToolStripMenuItem>(form, "SettingsToolStripMenuItem");
                ToolStripItem spanish = settings.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "español");
                Ui.Call(form, "SettingsToolStripMenuItem_DropDownItemClicked", settings, new ToolStripItemClickedEventArgs(spanish));
                // The item is looked up again after the switch, so the image check is made on the
                // item the menu holds now.
                spanish = settings.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "español");
                Assert.Equal("Convencional", Ui.Get<TabPage>(form, "tabPageConventional").Text);
                Assert.Equal("Reproducir", Ui.Get<DataGridView>(form, "dataGridViewAdd").Columns[9].HeaderText);
                // The item for the chosen language carries an image marking it.
                Assert.NotNull(spanish.Image);
            }
            // A form made directly, without Ui.Start, shows whether the choice was kept for the
            // next start.
            using (StartForm form = new StartForm(new string[0]))
            {
                Assert.Equal("Archivo", Ui.Get<ToolStripMenuItem>(form, "fileToolStripMenuItem").Text);
            }
        }

        [Fact]
        public void F1OpensTheHelpViewerAndClosingEndsIt()
        {
            // Puts the stubs folder first on the search path, so the hh process that F1 starts is
            // the one in that folder.
            Environment.SetEnvironmentVariable("PATH", Path.GetFullPath(Path.Combine(Ui.Bin, "../../stubs")) + ":" + Environment.GetEnvironmentVariable("PATH"));
            using (StartForm form = Ui.Start())
            {
                Ui.Call(form, "StartForm_KeyDown", form, new KeyEventArgs(Keys.F1));
                // The pause lets the viewer process start before the process list is read.
                Ui.Pump(300);
                Assert.Single(Process.GetProcessesByName("hh"));
                form.Close();
                Ui.Pump(300);
                // Closing the form must also end the help viewer it started.
                Assert.Empty(Process.GetProcessesByName("hh"));
            }
        }

        [Fact]
        public void AboutShowsTheProductNameAndVersion()
        {
            using (StartForm form = Ui.Start())
            {
                Ui.Call(form, "aboutToolStripMenuItem1_Click", null, EventArgs.Empty);
                // The about box is expected as a single message with the product name and version.
                Assert.Equal("LOADER 1.0.0.0", Ui.Messages.Single());
            }
        }
    }
}
