/*
 * Creates, saves, reopens and closes projects through the File menu handlers. Saving a project
 * named N into a folder writes N/N.xml and copies the messages under
 * N/_N/ConventionalConfig/System. From then on, new imports are copied there directly. The
 * template Generic.xml in AppData is deleted in some tests, so its absence shows that saving a
 * named project did not write it. Name, folder, file and question dialogs are answered in advance
 * with Ui.Answer.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CalneTia.Tests
{
    public class ProjectTests
    {
        [Fact]
        public void SavedProjectOpensWithTheSameMessagesAndTheTemplateStays()
        {
            string folder = Ui.Folder();
            // The template is removed first, so its absence after saving shows the save went only
            // into the project.
            File.Delete(Ui.AppData + "/System/Generic.xml");
            using (StartForm form = Ui.Start())
            {
                Ui.Import(form, 1, Ui.Wav(Path.Combine(folder, "evacuate.wav"), 1.5));
                Ui.Answer(Ui.Type("Site1"), Ui.Folder(folder));
                Ui.Call(form, "toolStripMenuItemSaveAs_Click", null, EventArgs.Empty);
                Assert.True(File.Exists(Path.Combine(folder, "Site1", "Site1.xml")));
                Assert.True(File.Exists(Path.Combine(folder, "Site1", "_Site1", "ConventionalConfig", "System", "evacuate.wav")));
                Assert.False(File.Exists(Ui.AppData + "/System/Generic.xml"));
                Ui.Import(form, 2, Ui.Wav(Path.Combine(folder, "later.wav"), 1));
                // Once the project is saved, an import is copied straight into its sound folder.
                Assert.True(File.Exists(Path.Combine(folder, "Site1", "_Site1", "ConventionalConfig", "System", "later.wav")));
                // "No" answers the save-changes question that the New command raises.
                Ui.Answer(Ui.Reply(DialogResult.No));

                Ui.Call(form, "newToolStripMenuItem_Click", null, EventArgs.Empty);
                DataGridView grid = Ui.Get<DataGridView>(form, "dataGridViewConv");
                Assert.Equal("", grid[1, 1].Value);
                // A new project starts empty and takes the Generic.xml template as its file.
                Assert.EndsWith("Generic.xml", form.Text);

                Ui.Answer(Ui.Pick(Path.Combine(folder, "Site1", "Site1.xml")));
                Ui.Call(form, "openToolStripMenuItem_Click", null, EventArgs.Empty);
                Assert.EndsWith("Site1.xml", form.Text);
                Assert.Equal("evacuate.wav", grid[1, 1].Value);
                Assert.Equal("00:01", grid[4, 1].Value);
                // 1.5 s reads back as "00:01" and as 24000 bytes, "24 Kb", the same as when it was
                // imported.
                Assert.Equal("24 Kb", grid[8, 1].Value);
            }
        }

        [Fact]
        public void SaveAsMakesASecondProjectAndLeavesTheFirst()
        {
            string folder = Ui.Folder();
            using (StartForm form = Ui.Start())
            {
                Ui.Import(form, 1, Ui.Wav(Path.Combine(folder, "evacuate.wav"), 1));
                Ui.Answer(Ui.Type("One"), Ui.Folder(folder));
                // Save on a project that has never been saved asks for a name and a folder, as
                // Save As does.
                Ui.Call(form, "toolStripMenuItemSave_Click", null, EventArgs.Empty);
                string one = File.ReadAllText(Path.Combine(folder, "One", "One.xml"));
                Ui.Import(form, 2, Ui.Wav(Path.Combine(folder, "later.wav"), 1));
                Ui.Answer(Ui.Type("Two"), Ui.Folder(folder));
                Ui.Call(form, "toolStripMenuItemSaveAs_Click", null, EventArgs.Empty);
                Assert.EndsWith("Two.xml", form.Text);
                Assert.Contains("later.wav", File.ReadAllText(Path.Combine(folder, "Two", "Two.xml")));
                string sounds = Path.Combine(folder, "Two", "_Two", "ConventionalConfig", "System");
                Assert.True(File.Exists(Path.Combine(sounds, "evacuate.wav")) && File.Exists(Path.Combine(sounds, "later.wav")));
                // Saving as Two left One.xml exactly as it was written.
                Assert.Equal(one, File.ReadAllText(Path.Combine(folder, "One", "One.xml")));
                Ui.Answer(Ui.Type("Two"), Ui.Folder(folder));
                Ui.Call(form, "toolStripMenuItemSaveAs_Click", null, EventArgs.Empty);
                // Saving over Two again leaves later.wav at 16044 bytes, which is 44 bytes of
                // header and 16000 of samples for one second. So the copy is replaced, not grown.
                Assert.Equal(16044, new FileInfo(Path.Combine(sounds, "later.wav")).Length);
                // Cancel in the folder dialog after the name Three abandons the save, and the form
                // keeps Two.xml as its project.
                Ui.Answer(Ui.Type("Three"), Ui.Reply(DialogResult.Cancel));
                Ui.Call(form, "toolStripMenuItemSaveAs_Click", null, EventArgs.Empty);
                Assert.EndsWith("Two.xml", form.Text);
            }
        }

        [Fact]
        public void CancelInTheNameDialogSavesNothing()
        {
            File.Delete(Ui.AppData + "/System/Generic.xml");
            using (StartForm form = Ui.Start())
            {
                // Clicks the last button of the name dialog, so no name is given.
                Ui.Answer(f => Ui.Controls(f).OfType<Button>().Last().PerformClick());
                // SaveProject is private and is called through reflection; it must report that
                // nothing was saved and write no template.
                Assert.False((bool)Ui.Call(form, "SaveProject", false));
                Assert.False(File.Exists(Ui.AppData + "/System/Generic.xml"));
            }
        }

        [Fact]
        public void ExampleProjectOpensFromTheCopyInAppData()
        {
            using (StartForm form = Ui.Start())
            {
                // The example item is shown, and its file dialog is answered with the copy of
                // Example.xml under AppData.
                Assert.True(Ui.Get<ToolStripMenuItem>(form, "ExampleProjectsToolStripMenuItem2").Available);
                Ui.Answer(Ui.Pick(Ui.AppData + "/Examples/Example.xml"));
                Ui.Call(form, "ExampleProjectsToolStripMenuItem2_Click", null, EventArgs.Empty);
                Assert.EndsWith("Example.xml", form.Text);
                Assert.Equal("alarm.wav", Ui.Get<DataGridView>(form, "dataGridViewConv")[1, 1].Value);
            }
        }

        [Fact]
        public void ClosingAfterAChangeAsksAndCancelStays()
        {
            using (StartForm form = Ui.Start())
            {
                Ui.Import(form, 1, Ui.Wav(Path.Combine(Ui.Folder(), "a.wav"), 0.5));
                Ui.Answer(Ui.Reply(DialogResult.Cancel));
                Ui.Call(form, "exitToolStripMenuItem_Click", null, EventArgs.Empty);
                // Cancel at the save-changes question keeps the form open.
                Assert.False(form.IsDisposed);
                Assert.Contains("Save the changes", string.Join("|", Ui.Messages));
                Ui.Answer(Ui.Reply(DialogResult.No));
                form.Close();
                // "No" lets the form close without saving, and closing disposes it.
                Assert.True(form.IsDisposed);
            }
        }
    }
}
