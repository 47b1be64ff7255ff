namespace CalneTia
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Resources;
    using System.Windows.Forms;
    using ZedGraph;
    using Label = System.Windows.Forms.Label;

    /// <summary>
    /// The message editor: shows a message as a waveform, plays it, records a new one from the
    /// microphone (8 kHz, 16-bit, mono, up to the memory it is given), trims it, and saves the
    /// result as a WAV in the workplace folder, handing its path back to the grid.
    /// </summary>
    public class Edit : Form
    {
        public delegate void RecordedFile(string path, bool encoded, bool recorded);
        public delegate void BlockAll();
        public delegate void UnBlockAll();

        public RecordedFile RecordedFileLocation;
        public Player player;
        public BlockAll Block;
        public UnBlockAll UnBlock;

        private readonly ResourceManager m_ResourceManager = new ResourceManager("CalneTia.App", Assembly.GetExecutingAssembly());
        private readonly long maxMemory;
        private short[] samples = new short[0];
        private string workplacePath = "";
        private string messageName = "";
        private bool recorded;
        private Microphone microphone;

        private readonly ZedGraphControl graph = new ZedGraphControl();
        private readonly Label labelLength = new Label();
        private readonly NumericUpDown numericStart = new NumericUpDown();
        private readonly NumericUpDown numericEnd = new NumericUpDown();
        private readonly CheckBox checkBoxEncoded = new CheckBox();
        private readonly Button buttonRecord = new Button();
        private readonly Timer recordTimer = new Timer();

        public Edit(long maxMemory, bool encoded)
        {
            this.maxMemory = maxMemory;
            Text = m_ResourceManager.GetString("tsEdit");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.Manual;
            ClientSize = new Size(600, 330);
            graph.SetBounds(10, 10, 580, 220);
            graph.GraphPane.Title.Text = "";
            graph.GraphPane.XAxis.Title.Text = "s";
            graph.GraphPane.YAxis.Title.Text = "";
            labelLength.SetBounds(10, 240, 120, 20);
            Label labelFrom = new Label { Text = m_ResourceManager.GetString("From") };
            labelFrom.SetBounds(140, 240, 50, 20);
            numericStart.SetBounds(190, 238, 70, 22);
            Label labelTo = new Label { Text = m_ResourceManager.GetString("To") };
            labelTo.SetBounds(270, 240, 40, 20);
            numericEnd.SetBounds(310, 238, 70, 22);
            foreach (NumericUpDown numeric in new[] { numericStart, numericEnd })
            {
                numeric.DecimalPlaces = 1;
                numeric.Increment = 0.1m;
            }
            AddButton("Trim", 390, 237, delegate { Trim((double)numericStart.Value, (double)numericEnd.Value); });
            checkBoxEncoded.Text = m_ResourceManager.GetString("Encoded");
            checkBoxEncoded.Checked = encoded;
            checkBoxEncoded.SetBounds(480, 240, 110, 20);
            AddButton("Play", 10, 290, delegate { PlayMessage(); });
            AddButton("Stop", 95, 290, delegate { if (player != null) player.stopAll(); });
            buttonRecord.Text = m_ResourceManager.GetString("Record");
            buttonRecord.SetBounds(180, 290, 80, 27);
            buttonRecord.Click += delegate { if (recordTimer.Enabled) StopRecording(); else StartRecording(); };
            AddButton("OK", 420, 290, delegate { SaveMessage(); });
            AddButton("CANCEL", 510, 290, delegate { Close(); });
            Controls.AddRange(new Control[] { graph, labelLength, labelFrom, numericStart, labelTo, numericEnd, checkBoxEncoded, buttonRecord });
            recordTimer.Interval = 100;
            recordTimer.Tick += delegate { RecordTick(); };
            FormClosing += delegate { if (recordTimer.Enabled) StopRecording(); if (player != null) player.stopAll(); };
        }

        private Button AddButton(string key, int x, int y, EventHandler click)
        {
            Button button = new Button { Text = m_ResourceManager.GetString(key) };
            button.SetBounds(x, y, 80, 27);
            button.Click += click;
            Controls.Add(button);
            return button;
        }

        /// <summary>The most samples that maxMemory bytes hold as a WAV file.</summary>
        public long MaxSamples
        {
            get { return Math.Max(0, (maxMemory - Wave.HeaderSize) / 2); }
        }

        public short[] Samples
        {
            get { return samples; }
        }

        public void LoadNewData(string file, string workplacePath)
        {
            this.workplacePath = workplacePath;
            messageName = Path.GetFileNameWithoutExtension(file);
            samples = File.Exists(file) && Wave.ReadFormat(file) != null ? Wave.ReadSamples(file) : new short[0];
            recorded = false;
            ShowData();
        }

        public void StartRecording()
        {
            if (player != null) player.stopAll();
            if (Block != null) Block();
            microphone = new Microphone();
            samples = new short[0];
            recorded = true;
            messageName = "REC";
            buttonRecord.Text = m_ResourceManager.GetString("Stop");
            recordTimer.Start();
        }

        /// <summary>Takes what the microphone heard in one tick; stops at the memory limit.</summary>
        public void RecordTick()
        {
            long room = MaxSamples - samples.Length;
            short[] heard = microphone.Read((int)Math.Min(Wave.SampleRate * recordTimer.Interval / 1000, room));
            short[] joined = new short[samples.Length + heard.Length];
            samples.CopyTo(joined, 0);
            heard.CopyTo(joined, samples.Length);
            samples = joined;
            if (samples.Length >= MaxSamples) StopRecording();
            else labelLength.Text = Length();
        }

        public void StopRecording()
        {
            recordTimer.Stop();
            buttonRecord.Text = m_ResourceManager.GetString("Record");
            if (UnBlock != null) UnBlock();
            ShowData();
        }

        /// <summary>Keeps the samples from start to end seconds, clamped to the message; false when nothing is left.</summary>
        public bool Trim(double start, double end)
        {
            int first = (int)Math.Max(0, Math.Min(samples.Length, Math.Round(start * Wave.SampleRate)));
            int last = (int)Math.Max(0, Math.Min(samples.Length, Math.Round(end * Wave.SampleRate)));
            if (last <= first) return false;
            short[] kept = new short[last - first];
            Array.Copy(samples, first, kept, 0, kept.Length);
            samples = kept;
            ShowData();
            return true;
        }

        private void PlayMessage()
        {
            if (player == null || samples.Length == 0) return;
            string preview = Path.Combine(Path.GetTempPath(), "edit_preview.wav");
            player.stopAll();
            Wave.Write(preview, samples);
            player.play(preview);
        }

        /// <summary>Writes the message into the workplace folder under a new name and hands it back.</summary>
        public void SaveMessage()
        {
            if (recordTimer.Enabled) StopRecording();
            if (samples.Length == 0) return;
            string path = workplacePath + messageName + "_" + DateTime.Now.ToString("HHmmss") + ".wav";
            for (int n = 1; File.Exists(path); n++)
                path = workplacePath + messageName + "_" + DateTime.Now.ToString("HHmmss") + "_" + n + ".wav";
            Wave.Write(path, samples);
            if (RecordedFileLocation != null) RecordedFileLocation(path, checkBoxEncoded.Checked, recorded);
            Close();
        }

        private string Length()
        {
            return (samples.Length / (double)Wave.SampleRate).ToString("0.0") + " s";
        }

        private void ShowData()
        {
            labelLength.Text = Length();
            decimal seconds = Math.Ceiling(samples.Length * 10m / Wave.SampleRate) / 10;
            numericStart.Maximum = numericEnd.Maximum = Math.Max(seconds, 0.1m);
            numericStart.Value = 0;
            numericEnd.Value = seconds;
            PointPairList points = new PointPairList();
            int step = Math.Max(1, samples.Length / 2000);
            for (int i = 0; i < samples.Length; i += step) points.Add(i / (double)Wave.SampleRate, samples[i]);
            graph.GraphPane.CurveList.Clear();
            graph.GraphPane.AddCurve("", points, Color.Blue, SymbolType.None);
            graph.AxisChange();
            graph.Invalidate();
        }
    }
}
