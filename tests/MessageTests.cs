/*
 * Covers what happens to a message in a grid row: import and normalisation, refusal of other
 * formats, the encoded, play-tone and repeat cells, typed names, deleting, the sounder memory
 * limit, and playing. Row 0 of the conventional grid is the tone row. It takes a user tone and
 * keeps its play-tone and encoded cells off. The grid columns used are 1 name, 4 duration, 5 play
 * tone, 6 repeat, 7 encoded, 8 size and 9 play. Imported files are copied into the page's
 * workplace folder, and the tests check them there.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace CalneTia.Tests
{
    public class MessageTests
    {
        private const string Conv = "dataGridViewConv";
        private const string ConvClick = "dataGridViewConv_CellContentClick";

        /// <summary>
        /// Workplace folder of the conventional page, read from StartForm's static Conv object;
        /// file names are appended to it directly.
        /// </summary>
        private static string ConvFolder { get { return Ui.Get<StartForm.Conventional>(typeof(StartForm), "Conv").ConvWorkplacePath; } }

        private static bool ShowsStop(object image)
        {
            // Tells the stop image from the play image by the red channel of its pixel at (8, 8),
            // so no image has to be compared whole.
            return ((Bitmap)image).GetPixel(8, 8).R > 128;
        }

        [Fact]
        public void ImportCopiesNormalisesAndShowsTheMessage()
        {
            string wav = Ui.Wav(Path.Combine(Ui.Folder(), "fire.wav"), 2.5, amplitude: 0.3);
            using (StartForm form = Ui.Start())
            {
                Label percent = Ui.Get<Label>(form, "labelPercentAdd");
                Ui.Import(form, 3, wav, "dataGridViewAdd", "dataGridViewAdd_CellContentClick");
                DataGridView grid = Ui.Get<DataGridView>(form, "dataGridViewAdd");
                Assert.Equal("fire.wav", grid[1, 3].Value);
                Assert.Equal("00:02", grid[4, 3].Value);
                // 2.5 s at 8000 samples of 2 bytes is 40000 bytes, shown as "40 Kb". The duration
                // shows whole seconds, "00:02".
                Assert.Equal("40 Kb", grid[8, 3].Value);
                Assert.StartsWith("40 Kb - 00:02", percent.Text);
                string copy = Ui.Get<StartForm.Addressable>(typeof(StartForm), "Add").AddWorkplacePath + "fire.wav";
                // It is the copy in the workplace folder that was normalised: its peak reads 99
                // although the tone was made at 0.3.
                Assert.Equal(99, new ADPCMCodec("").GetNormalization(copy));
            }
        }

        [Fact]
        public void ToneRowBecomesUserToneAmplifiedThreeTimes()
        {
            string wav = Ui.Wav(Path.Combine(Ui.Folder(), "beep.wav"), 0.5, amplitude: 0.2);
            using (StartForm form = Ui.Start())
            {
                Ui.Import(form, 0, wav);
                // A file imported into the tone row is renamed USER_TONE.WAV, whatever its own
                // name.
                Assert.Equal("USER_TONE.WAV", Ui.Get<DataGridView>(form, Conv)[1, 0].Value);
                // The tone's peak reads 100, full scale, where a message in another row is brought
                // to 99.
                Assert.Equal(100, new ADPCMCodec("").GetNormalization(ConvFolder + "USER_TONE.WAV"));
            }
        }

        [Fact]
        public void WavOfAnotherFormatIsRefused()
        {
            string wav = Ui.Wav(Path.Combine(Ui.Folder(), "cd.wav"), 0.5, 44100);
            using (StartForm form = Ui.Start())
            {
                Ui.Import(form, 1, wav);
                // The refusal message names the 8000 Hz rate. The row stays empty and no copy is
                // made.
                Assert.Contains("8000 Hz", string.Join("|", Ui.Messages));
                Assert.Equal("", Ui.Get<DataGridView>(form, Conv)[1, 1].Value);
                Assert.False(File.Exists(ConvFolder + "cd.wav"));
            }
        }

        /// <summary>A click on a check box cell, as the grid raises it.</summary>
        private static void Check(DataGridView grid, int column, int row)
        {
            // The current cell is set first so the grid is as a real click leaves it. Then the
            // protected OnCellContentClick is called so every CellContentClick handler of the grid
            // runs.
            grid.CurrentCell = grid[column, row];
            Ui.Call(grid, "OnCellContentClick", new DataGridViewCellEventArgs(column, row));
        }

        /// <summary>A pick in the list of a Repeat cell, as its combo box commits it.</summary>
        private static void PickRepeat(DataGridView grid, int row, int index)
        {
            // Column 6 is the Repeat cell, and BeginEdit opens its combo box as the editing
            // control.
            grid.CurrentCell = grid[6, row];
            grid.BeginEdit(false);
            ComboBox combo = (ComboBox)grid.EditingControl;
            combo.SelectedIndex = index;
            // Setting SelectedIndex does not raise SelectionChangeCommitted, which WinForms raises
            // only for a user's pick, so the protected method is called directly.
            Ui.Call(combo, "OnSelectionChangeCommitted", EventArgs.Empty);
        }

        [Fact]
        public void RowSettingsChangeTheMessageAndTheToneRowStaysLocked()
        {
            string wav = Ui.Wav(Path.Combine(Ui.Folder(), "alarm.wav"), 2);
            using (StartForm form = Ui.Start())
            {
                Ui.Import(form, 1, wav);
                DataGridView grid = Ui.Get<DataGridView>(form, Conv);
                DB.SounderConfig.SoundItem[] files = Ui.Static<DB.SounderConfig>("ConvConfig").Files;
                Check(grid, 7, 1);
                // Encoding the 2 s message, 32000 bytes, leaves a quarter, "8 Kb". It also writes
                // an .adp file and a decoded "_dec.wav" file beside the copy.
                Assert.Equal("8 Kb", grid[8, 1].Value);
                Assert.True(File.Exists(ConvFolder + "alarm.adp"));
                Assert.True(File.Exists(ConvFolder + "alarm_dec.wav"));
                Check(grid, 5, 1);
                Assert.True(files[1].PlayTone);
                Check(grid, 5, 0);
                Check(grid, 7, 0);
                // Clicking the play-tone and encoded cells of the tone row changes neither flag.
                Assert.False(files[0].PlayTone || files[0].Encoded);
                PickRepeat(grid, 1, 2);
                // Index 2 in the repeat list stores a Repeat of 2.
                Assert.Equal(2, files[1].Repeat);
                DataGridView addGrid = Ui.Get<DataGridView>(form, "dataGridViewAdd");
                // The same checks are repeated on the addressable grid, whose files go to its own
                // workplace folder.
                Ui.Import(form, 1, wav, "dataGridViewAdd", "dataGridViewAdd_CellContentClick");
                Check(addGrid, 7, 1);
                Assert.True(File.Exists(Ui.Get<StartForm.Addressable>(typeof(StartForm), "Add").AddWorkplacePath + "alarm.adp"));
                PickRepeat(addGrid, 1, 2);
                Assert.Equal(2, Ui.Static<DB.SounderConfig>("AddConfig").Files[1].Repeat);
            }
        }

        [Fact]
        public void TypedFileNameIsTakenOnlyWhenTheFileIsInTheProject()
        {
            string folder = Ui.Folder();
            using (StartForm form = Ui.Start())
            {
                Ui.Import(form, 1, Ui.Wav(Path.Combine(folder, "one.wav"), 1));
                Ui.Import(form, 2, Ui.Wav(Path.Combine(folder, "two.wav"), 2));
                DataGridView grid = Ui.Get<DataGridView>(form, Conv);
                // The name cell of row 2 is made current, so the value set next is taken as an
                // edit of that row.
                grid.CurrentCell = grid[1, 2];
                grid[1, 2].Value = "one.wav";
                // A file already in the project is accepted, and the row takes its duration: one
                // second, not the two seconds of the message it replaced.
                Assert.Equal("00:01", grid[4, 2].Value);
                grid[1, 2].Value = "missing.wav";
                // A name with no file in the project is refused, and both the cell and the stored
                // path are emptied.
                Assert.Equal("", grid[1, 2].Value);
                Assert.Equal("", Ui.Static<DB.SounderConfig>("ConvConfig").Files[2].inputFilePath);
            }
        }

        [Fact]
        public void DeleteKeyClearsTheRowAfterConfirmation()
        {
            string folder = Ui.Folder();
            using (StartForm form = Ui.Start())
            {
                Ui.Import(form, 0, Ui.Wav(Path.Combine(folder, "t.wav"), 0.5));
                Ui.Import(form, 2, Ui.Wav(Path.Combine(folder, "pre.wav"), 0.5));
                DataGridView grid = Ui.Get<DataGridView>(form, Conv);
                // Row 2 is cleared before row 0, each after an OK to the confirmation that is
                // queued just before the Delete key.
                foreach (int row in new[] { 2, 0 })
                {
                    grid.CurrentCell = grid[1, row];
                    Ui.Answer(Ui.Reply(DialogResult.OK));
                    Ui.Call(form, "dataGridViewConv_KeyDown", grid, new KeyEventArgs(Keys.Delete));
                }
                Assert.Equal("", grid[1, 2].Value);
                Assert.Equal("00:00", grid[4, 2].Value);
                // A cleared tone row goes back to "DEFAULT", while a cleared ordinary row shows an
                // empty name and "00:00".
                Assert.Equal("DEFAULT", grid[1, 0].Value);
            }
        }

        [Fact]
        public void MessageOverTheMemoryIsEncodedAndClearedWhenStillTooLarge()
        {
            string folder = Ui.Folder();
            using (StartForm form = Ui.Start(Ui.Sounders("01")))
            {
                // The tick reads the plugged sounders in before anything is imported, so their
                // memory is known at import.
                Ui.Call(form, "timer1_Tick", null, EventArgs.Empty);
                DataGridView grid = Ui.Get<DataGridView>(form, Conv);
                Ui.Import(form, 1, Ui.Wav(Path.Combine(folder, "long.wav"), 40));
                // The 40 s message is 640000 bytes as PCM, and the test expects it encoded on
                // import, which makes it 160000 bytes.
                Assert.Equal(true, grid[7, 1].Value);
                Ui.Import(form, 2, Ui.Wav(Path.Combine(folder, "longer.wav"), 100));
                // Even encoded, the 100 s message is 400000 bytes, which together with the first
                // message's 160000 comes to 560000. The test expects it refused with "do not fit"
                // and its row left empty.
                Assert.Contains("do not fit", string.Join("|", Ui.Messages));
                Assert.Equal("", grid[1, 2].Value);
            }
        }

        [Fact]
        public void PlayShowsStopWhilePlayingAndASecondClickStops()
        {
            using (StartForm form = Ui.Start())
            {
                Ui.Import(form, 1, Ui.Wav(Path.Combine(Ui.Folder(), "long.wav"), 3));
                DataGridView grid = Ui.Get<DataGridView>(form, Conv);
                bool stopShown = false;
                // The click that starts playing returns only when playing ends. So the check and
                // the stopping click run from a timer that fires 300 ms into playback, while that
                // first click is still running.
                Timer second = new Timer { Interval = 300 };
                second.Tick += delegate
                {
                    second.Stop();
                    stopShown = ShowsStop(grid[9, 1].Value);
                    Ui.Click(form, Conv, ConvClick, 9, 1);
                };
                second.Start();
                DateTime start = DateTime.Now;
                Ui.Click(form, Conv, ConvClick, 9, 1);
                Assert.True(stopShown);
                // Returning within 2 s on a 3 s message shows that the second click cut playback
                // short.
                Assert.True(DateTime.Now - start < TimeSpan.FromSeconds(2));
                // Once stopped, the cell shows the play image again.
                Assert.False(ShowsStop(grid[9, 1].Value));
            }
        }

        [Fact]
        public void PlayAllPlaysUntilASecondClickStopsIt()
        {
            using (StartForm form = Ui.Start())
            {
                Ui.Import(form, 1, Ui.Wav(Path.Combine(Ui.Folder(), "alarm.wav"), 0.5));
                Button play = Ui.Get<Button>(form, "buttonPlayConv");
                bool stopShown = false;
                // The timer fires at 1.2 s, after the 0.5 s message would have ended. The player
                // still playing then shows that play-all keeps going until it is stopped.
                Timer second = new Timer { Interval = 1200 };
                second.Tick += delegate
                {
                    second.Stop();
                    stopShown = ShowsStop(play.Image) && Ui.Static<Player>("MainPlayer").IsPlaying();
                    Ui.Call(form, "buttonPlayConv_Click", play, EventArgs.Empty);
                };
                second.Start();
                Ui.Call(form, "buttonPlayConv_Click", play, EventArgs.Empty);
                Assert.True(stopShown);
                Assert.False(ShowsStop(play.Image));
            }
        }
    }
}
