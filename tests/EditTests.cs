/*
 * Drives the message editor through trimming, recording from Microphone, the memory limit on a
 * recording, and saving back into a grid row. When a grid click opens the editor, it is handled by
 * the callback given to Ui.Answer before that click. Tests that need no form build an Edit
 * directly, passing a byte limit. At 8000 samples per second a RecordTick adds 800 samples, a
 * tenth of a second, until the limit is reached.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CalneTia.Tests
{
    public class EditTests
    {
        [Fact]
        public void TrimmedMessageSavedInTheEditorReplacesTheRow()
        {
            using (StartForm form = Ui.Start())
            {
                Ui.Import(form, 1, Ui.Wav(Path.Combine(Ui.Folder(), "alarm.wav"), 3));
                Ui.Answer(f =>
                {
                    Edit edit = (Edit)f;
                    // Keeping 0.5 s to 1.5 s of the 3 s message leaves one second: 8000 samples,
                    // shown as "00:01" and as 16000 bytes, "16 Kb".
                    Assert.True(edit.Trim(0.5, 1.5));
                    edit.SaveMessage();
                });
                Ui.Click(form, "dataGridViewConv", "dataGridViewConv_CellContentClick", 3, 1);
                DataGridView grid = Ui.Get<DataGridView>(form, "dataGridViewConv");
                // The saved message gets a new name that begins with the original's name and an
                // underscore.
                Assert.StartsWith("alarm_", (string)grid[1, 1].Value);
                Assert.Equal("00:01", grid[4, 1].Value);
                Assert.Equal("16 Kb", grid[8, 1].Value);
            }
        }

        [Fact]
        public void RecordingSavedInTheEditorReplacesTheRowWithItsDefaultRepeat()
        {
            // Points Microphone at a WAV file, so recording gives real samples rather than
            // silence.
            Environment.SetEnvironmentVariable("MICROPHONE", Path.Combine(Ui.Bin, "../../stubs/microphone.wav"));
            using (StartForm form = Ui.Start())
            {
                DataGridView grid = Ui.Get<DataGridView>(form, "dataGridViewAdd");
                bool blocked = false;
                Ui.Answer(f =>
                {
                    Edit edit = (Edit)f;
                    edit.StartRecording();
                    // While recording, AllowUpdates on the Addressable object must be off. The
                    // flag is read inside the callback because it is on again after saving.
                    blocked = !Ui.Get<StartForm.Addressable>(typeof(StartForm), "Add").AllowUpdates;
                    // 30 ticks of 800 samples give 24000 samples, three seconds, shown as "00:03".
                    for (int i = 0; i < 30; i++) edit.RecordTick();
                    edit.SaveMessage();
                });
                Ui.Click(form, "dataGridViewAdd", "dataGridViewAdd_CellContentClick", 3, 4);
                Assert.True(blocked);
                Assert.True(Ui.Get<StartForm.Addressable>(typeof(StartForm), "Add").AllowUpdates);
                Assert.StartsWith("REC_", (string)grid[1, 4].Value);
                Assert.Equal("00:03", grid[4, 4].Value);
                // The Repeat cell shows "2" while the stored Repeat is 1.
                Assert.Equal("2", grid[6, 4].Value);
                Assert.Equal(1, Ui.Static<DB>("MainDB").AddLanguages[4].Files[4].Repeat);
                Ui.Answer(f =>
                {
                    Edit edit = (Edit)f;
                    // Even with the encoded box checked, a recording saved into row 0, the tone
                    // row, is kept unencoded and has no encoded path.
                    Ui.Get<CheckBox>(edit, "checkBoxEncoded").Checked = true;
                    edit.StartRecording();
                    edit.RecordTick();
                    edit.SaveMessage();
                });
                Ui.Click(form, "dataGridViewAdd", "dataGridViewAdd_CellContentClick", 3, 0);
                DB.SounderConfig.SoundItem tone = Ui.Static<DB>("MainDB").AddLanguages[4].Files[0];
                Assert.StartsWith("REC_", tone.inputFilePath);
                Assert.False(tone.Encoded);
                Assert.Equal("", tone.encodedFilePath);
            }
        }

        [Fact]
        public void RecordingStopsAtTheMemoryLimit()
        {
            int blocks = 0, unblocks = 0;
            // The limit is the WAV header plus 2000 bytes, which is room for 1000 samples of 2
            // bytes each.
            using (Edit edit = new Edit(Wave.HeaderSize + 2 * 1000, false))
            {
                edit.Block = () => blocks++;
                edit.UnBlock = () => unblocks++;
                edit.StartRecording();
                edit.RecordTick();
                Assert.Equal(800, edit.Samples.Length);
                edit.RecordTick();
                // A second full tick would reach 1600 samples, but recording stops at the 1000
                // that fit, with Block and UnBlock each called once.
                Assert.Equal(1000, edit.Samples.Length);
                Assert.Equal(new[] { 1, 1 }, new[] { blocks, unblocks });
            }
        }

        [Fact]
        public void TrimKeepsThePartInsideTheMessage()
        {
            using (Edit edit = new Edit(4000000, false))
            {
                edit.LoadNewData(Ui.Wav(Path.Combine(Ui.Folder(), "one.wav"), 1), "");
                // A start before zero is taken as zero, so 0 to 0.5 s keeps 4000 of the 8000
                // samples.
                Assert.True(edit.Trim(-1, 0.5));
                Assert.Equal(4000, edit.Samples.Length);
                // The message is now 0.5 s long, so an end past it is taken as the end, and 0.3 s
                // to 0.5 s keeps 1600 samples.
                Assert.True(edit.Trim(0.3, 9));
                Assert.Equal(1600, edit.Samples.Length);
                // A start after the end is refused and leaves the samples as they were.
                Assert.False(edit.Trim(0.2, 0.1));
                Assert.Equal(1600, edit.Samples.Length);
            }
        }
    }
}
