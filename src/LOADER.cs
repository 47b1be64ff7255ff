namespace CalneTia
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;

    /// <summary>
    /// Loads the config file and the sounds of one family into one sounder, showing the progress,
    /// and closes itself when done.
    /// </summary>
    public class LOADER : Form
    {
        private const byte CmdWriteMemory = 6;
        private const byte CmdEndLoad = 7;

        private readonly DB.USBDevice device;
        private readonly DB.SounderConfig[] languages;
        private readonly string workplacePath;
        private readonly ProgressBar progressBar = new ProgressBar();
        private readonly Label labelState = new Label();

        public LOADER(DB.USBDevice device, DB.SounderConfig[] languages, string workplacePath)
        {
            this.device = device;
            this.languages = languages;
            this.workplacePath = workplacePath;
            Text = "ID " + device.USBDeviceID;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(320, 70);
            labelState.SetBounds(10, 8, 300, 20);
            progressBar.SetBounds(10, 34, 300, 22);
            Controls.Add(labelState);
            Controls.Add(progressBar);
        }

        /// <summary>The files to send: configOUT(id).cfg, then each sound in the order of its #F record.</summary>
        public List<string> FilesToSend()
        {
            List<string> files = new List<string>();
            files.Add(workplacePath + "configOUT" + device.USBDeviceID + ".cfg");
            foreach (DB.SounderConfig language in languages)
            {
                foreach (DB.SounderConfig.SoundItem item in language.Files)
                {
                    string path = item.Encoded ? item.encodedFilePath : item.inputFilePath;
                    long size = item.Encoded ? item.encodedFileSize : item.inputFileSize;
                    if (size > 0 && path != "" && path != "DEFAULT") files.Add(workplacePath + path);
                }
            }
            return files;
        }

        public void Upload()
        {
            USBComm usb = new USBComm();
            usb.Connect();
            int index = usb.IndexOf(device.USBPath);
            List<string> files = FilesToSend();
            progressBar.Maximum = files.Count;
            byte block = 0;
            foreach (string file in files)
            {
                labelState.Text = Path.GetFileName(file);
                byte[] data = File.ReadAllBytes(file);
                usb.Transmitt(CmdWriteMemory, ref block, ref data, data.Length, index);
                progressBar.Value++;
                Application.DoEvents();
            }
            byte[] none = new byte[0];
            usb.Transmitt(CmdEndLoad, ref block, ref none, 0, index);
            Close();
        }
    }
}
