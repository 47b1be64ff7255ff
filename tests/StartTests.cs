/*
 * Starts the main window through Ui on reset state and checks what it shows at startup. One test
 * checks the default message rows of both grids and the files startup writes. Another moves the
 * English and Spanish satellite resource assemblies away and checks the settings menu. The last
 * passes the culture argument "es" and checks Spanish captions.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CalneTia.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainWindowShowsTheDefaultMessagesOfBothFamilies()
        {
            // Ui.Start deletes only ProgramData.xml, so this file is removed here to make the
            // check at the end read a file that this start wrote.
            File.Delete(Ui.AppData + "/VersionData.xml");
            using (StartForm form = Ui.Start())
            {
                Assert.EndsWith("Generic.xml", form.Text);
                DataGridView conv = Ui.Get<DataGridView>(form, "dataGridViewConv");
                // Column 0 holds the message names, and rows are compared in grid order.
                Assert.Equal(new[] { "Tone", "Alarm", "Pre-alarm" }, conv.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value));
                DataGridView add = Ui.Get<DataGridView>(form, "dataGridViewAdd");
                Assert.Equal(new[] { "Tone", "Silence", "Test", "Evacuate", "Pulse", "Alarm" }, add.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value));
                // The grid indexer takes the column first, so this is the second column of the
                // first row.
                Assert.Equal("DEFAULT", add[1, 0].Value);
                Assert.Equal(5, Ui.Get<TabControl>(form, "tabControlConv").TabCount);
                Assert.Equal(0, Ui.Get<ProgressBar>(form, "progressBarConvCapacity").Value);
                Assert.True(File.Exists(Ui.AppData + "/ProgramData.xml"));
                Assert.Contains("<Memory>4000000</Memory>", File.ReadAllText(Ui.AppData + "/VersionData.xml"));
            }
        }

        [Fact]
        public void StartsWithNoLanguageFolderBesideTheProgram()
        {
            string[] satellites = { Path.Combine(Ui.Bin, "en", "App.resources.dll"), Path.Combine(Ui.Bin, "es", "App.resources.dll") };
            // The files are renamed rather than deleted so that the finally block can restore them
            // for the later tests, which run one at a time.
            foreach (string satellite in satellites) File.Move(satellite, satellite + ".away");
            try
            {
                using (StartForm form = Ui.Start())
                    Assert.Equal(0, Ui.Get<ToolStripMenuItem>(form, "SettingsToolStripMenuItem").DropDownItems.Count);
            }
            finally
            {
                foreach (string satellite in satellites) File.Move(satellite + ".away", satellite);
            }
        }

        [Fact]
        public void CultureArgumentStartsInSpanish()
        {
            // The empty first argument leaves the sounders folder blank, and "es" becomes the only
            // program argument.
            using (StartForm form = Ui.Start("", "es"))
            {
                Assert.Equal("Convencional", Ui.Get<TabPage>(form, "tabPageConventional").Text);
                Assert.Equal("Archivo", Ui.Get<ToolStripMenuItem>(form, "fileToolStripMenuItem").Text);
            }
        }
    }
}
