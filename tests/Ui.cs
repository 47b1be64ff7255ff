/*
 * Builds the main window the way the program does, on reset static state, and drives it from
 * tests. Start clears the queued answers, the recorded messages and several static fields, then
 * starts a 50 ms Windows Forms timer. On each tick the timer answers one visible dialog, using the
 * next action queued by Answer or OK by default, and records message-box text into Messages. A
 * WinForms timer ticks on the UI thread's message loop, which a modal dialog keeps running. So
 * tests queue answers first and then call handlers through reflection (Call, Click, Import), and
 * the blocked call returns once the timer has closed the dialog. The remaining helpers make
 * temporary folders, WAV files and sounder copies, and test parallelization is turned off because
 * all of this state is static.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CalneTia.Tests
{
    /// <summary>Starts the main window as Program does and drives it: handlers, dialogs, files.</summary>
    static class Ui
    {
        public static readonly string AppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/QUANOMEX/LOADER";
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Filled only from forms that have a msgbox_text field, and cleared by Start.
        /// </summary>
        public static readonly List<string> Messages = new List<string>();
        private const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        /// <summary>
        /// Consumed one action per answered dialog, in the order Answer queued them.
        /// </summary>
        private static readonly Queue<Action<Form>> steps = new Queue<Action<Form>>();
        /// <summary>
        /// A dialog can still be visible on the next tick before it closes; this set stops it from
        /// being answered or recorded twice.
        /// </summary>
        private static readonly HashSet<Form> answered = new HashSet<Form>();
        /// <summary>
        /// Disposed and replaced on each Start, so only one timer answers dialogs.
        /// </summary>
        private static System.Windows.Forms.Timer timer;

        /// <summary>A new main window on fresh program state, with the sounders of the folder given.</summary>
        public static StartForm Start(string sounders = "", params string[] args)
        {
            Environment.SetEnvironmentVariable("SOUNDERS", sounders);
            // Deleted so that startup has to create the file again, which StartTests checks.
            File.Delete(AppData + "/ProgramData.xml");
            // Resets a UI culture that an earlier test may have left, such as the Spanish one.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            // Only writable static fields are reset, and only those whose type is in the CalneTia
            // namespace and has a public parameterless constructor. They get new instances so a
            // previous window's state does not carry over, while read-only and other fields keep
            // their values.
            foreach (FieldInfo field in typeof(StartForm).GetFields(All).Where(f => f.IsStatic && !f.IsInitOnly))
                if (field.FieldType.Namespace == "CalneTia" && field.FieldType.GetConstructor(System.Type.EmptyTypes) != null)
                    field.SetValue(null, Activator.CreateInstance(field.FieldType));
            steps.Clear();
            answered.Clear();
            Messages.Clear();
            if (timer != null) timer.Dispose();
            timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += delegate { AnswerDialog(); };
            timer.Start();
            StartForm form = new StartForm(args);
            form.Show();
            // Runs the message loop for 200 ms so that startup events and timer ticks are handled
            // before the test reads controls.
            Pump(200);
            return form;
        }

        public static void Pump(int milliseconds)
        {
            // Uses wall-clock time, and DoEvents processes pending messages every 10 ms until the
            // deadline passes.
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>The answers to the next dialogs, in order.</summary>
        public static void Answer(params Action<Form>[] answers)
        {
            // Answers are appended, so several calls build up one queue until the next Start.
            foreach (Action<Form> answer in answers) steps.Enqueue(answer);
        }

        private static void AnswerDialog()
        {
            // Copied into a list because answering a dialog can close it and change OpenForms
            // during the loop.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (form is StartForm || !form.Visible || answered.Contains(form)) continue;
                // A form with this field is treated as a message box, and its text is recorded
                // even when a queued action answers it.
                FieldInfo text = form.GetType().GetField("msgbox_text", All);
                if (text != null) Messages.Add((string)text.GetValue(form));
                // With nothing queued, a form that is not a message box is left for the test to
                // drive itself. The return also skips any later forms on this tick.
                if (steps.Count == 0 && text == null) return;
                answered.Add(form);
                // At most one form is answered per tick. For example, a message box found while
                // the queue is empty has its text added and gets DialogResult OK.
                if (steps.Count > 0) steps.Dequeue()(form);
                else form.DialogResult = DialogResult.OK;
                return;
            }
        }

        public static Action<Form> Reply(DialogResult result)
        {
            // Setting DialogResult on a modal form closes it, which lets the blocked ShowDialog
            // call return.
            return form => form.DialogResult = result;
        }

        /// <summary>Picks the file in a file dialog.</summary>
        public static Action<Form> Pick(string path)
        {
            return form =>
            {
                // Only controls whose exact type is ComboBox count, subclasses excluded.
                // ElementAt(1) takes the second such control in Controls' depth-first order.
                Controls(form).OfType<ComboBox>().Where(c => c.GetType() == typeof(ComboBox)).ElementAt(1).Text = path;
                Controls(form).OfType<Button>().First(b => b.Text == "Open").PerformClick();
            };
        }

        /// <summary>Chooses the folder in a folder dialog.</summary>
        public static Action<Form> Folder(string path)
        {
            return form =>
            {
                ((FolderBrowserDialog)form.GetType().GetField("owner", All).GetValue(form)).SelectedPath = path;
                Controls(form).OfType<Button>().First(b => b.Text == "OK").PerformClick();
            };
        }

        /// <summary>Types the text into a dialog's text box and presses its first button.</summary>
        public static Action<Form> Type(string text)
        {
            return form =>
            {
                // Both the text box and the button are the first ones in depth-first order.
                Controls(form).OfType<TextBox>().First().Text = text;
                Controls(form).OfType<Button>().First().PerformClick();
            };
        }

        public static IEnumerable<Control> Controls(Control parent)
        {
            // Yields each child before that child's descendants, lazily and to any depth.
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandchild in Controls(child)) yield return grandchild;
            }
        }

        public static object Call(object target, string method, params object[] args)
        {
            // Passing a Type as the target reaches static members.
            System.Type type = target as System.Type ?? target.GetType();
            // Matches on name and parameter count only, so among overloads with the same count the
            // first one found is used.
            MethodInfo info = type.GetMethods(All).First(m => m.Name == method && m.GetParameters().Length == args.Length);
            try { return info.Invoke(info.IsStatic ? null : target, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        public static T Get<T>(object target, string field)
        {
            // Follows the same rule as Call: a Type target reads static fields.
            System.Type type = target as System.Type ?? target.GetType();
            FieldInfo info = type.GetField(field, All);
            return (T)info.GetValue(info.IsStatic ? null : target);
        }

        public static T Static<T>(string field)
        {
            return Get<T>(typeof(StartForm), field);
        }

        /// <summary>Clicks cell (column, row) of a grid through the form's handler.</summary>
        public static void Click(StartForm form, string grid, string handler, int column, int row)
        {
            DataGridView view = Get<DataGridView>(form, grid);
            // The cell is made current first so the handler sees it as selected. The handler then
            // gets the grid as sender and the (column, row) arguments.
            view.CurrentCell = view[column, row];
            Call(form, handler, view, new DataGridViewCellEventArgs(column, row));
        }

        /// <summary>Imports the WAV file into a message row through the grid's search column.</summary>
        public static void Import(StartForm form, int row, string wav, string grid = "dataGridViewConv", string handler = "dataGridViewConv_CellContentClick")
        {
            // Queued before the click because the click opens a modal file dialog and does not
            // return until the timer answers it.
            Answer(Pick(wav));
            Click(form, grid, handler, 2, row);
        }

        /// <summary>A new empty folder under the temporary folder.</summary>
        public static string Folder()
        {
            // The "N" format gives 32 hex digits with no hyphens, so each call gets its own folder
            // under loader-tests.
            string path = Path.Combine(Path.GetTempPath(), "loader-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>Writes a 16-bit mono WAV of a 440 Hz tone.</summary>
        public static string Wav(string path, double seconds, int rate = 8000, double amplitude = 0.5)
        {
            // For example, 0.5 seconds at 8000 Hz gives 4000 samples, which is 8000 data bytes.
            int count = (int)(seconds * rate);
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                // Writing a char array puts down only the ASCII bytes, while Write(string) would
                // add a length prefix.
                writer.Write("RIFF".ToCharArray());
                // The RIFF size counts everything after this field: 4 bytes of "WAVE", 24 of the
                // format chunk and 8 of the data header, plus the samples. For 8000 data bytes
                // that is 8036.
                writer.Write(36 + count * 2);
                writer.Write("WAVEfmt ".ToCharArray());
                // The format chunk is 16 bytes long, followed by format 1 (PCM) and one channel.
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(rate);
                // The byte rate is rate times 2 bytes per mono 16-bit sample, and the block align
                // is 2.
                writer.Write(rate * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write("data".ToCharArray());
                writer.Write(count * 2);
                // With amplitude 0.5 the peak is about 16383, and sample i takes the sine of the
                // 440 Hz phase at time i/rate.
                for (int i = 0; i < count; i++) writer.Write((short)(amplitude * short.MaxValue * Math.Sin(2 * Math.PI * 440 * i / rate)));
            }
            return path;
        }

        /// <summary>A copy of the two simulated sounders, with the versions given.</summary>
        public static string Sounders(string conventionalVersion = "02", string addressableVersion = "02")
        {
            string root = Folder();
            foreach (string name in new[] { "conventional", "addressable" })
            {
                string folder = Path.Combine(root, name);
                Directory.CreateDirectory(folder);
                // Each stub is read from the stubs folder two levels above the output folder.
                string text = File.ReadAllText(Path.Combine(Bin, "../../stubs/sounders", name, "sounder.txt"));
                // With the default "02" the text stays the same, and if the stub has no
                // "version=02" nothing is replaced.
                text = text.Replace("version=02", "version=" + (name == "conventional" ? conventionalVersion : addressableVersion));
                File.WriteAllText(Path.Combine(folder, "sounder.txt"), text);
            }
            return root;
        }
    }
}
