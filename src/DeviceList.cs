namespace CalneTia
{
    using System;
    using System.Drawing;
    using System.Resources;
    using System.Reflection;
    using System.Windows.Forms;

    /// <summary>Chooses a sounder type and version and the file to write for them.</summary>
    public class DeviceList : Form
    {
        public delegate void Set_UID_VERSION_PATH(int uid, int version, string filePath);

        public Set_UID_VERSION_PATH SetData;

        private readonly ComboBox comboBoxType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly ComboBox comboBoxVersion = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly TextBox textBoxPath = new TextBox();

        public DeviceList()
        {
            ResourceManager resources = new ResourceManager("CalneTia.App", Assembly.GetExecutingAssembly());
            Text = "INH32";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 140);
            // Type n is UID n: odd ones are Conventional, even ones Addressable.
            for (int uid = 1; resources.GetString("UID_" + uid.ToString("x2")) != null; uid++)
                comboBoxType.Items.Add(resources.GetString("UID_" + uid.ToString("x2")));
            for (int version = 1; resources.GetString("Version" + version.ToString("x2")) != null; version++)
                comboBoxVersion.Items.Add(version.ToString("x2"));
            comboBoxType.SelectedIndex = 0;
            comboBoxVersion.SelectedIndex = comboBoxVersion.Items.Count - 1;
            comboBoxType.SetBounds(10, 10, 250, 22);
            comboBoxVersion.SetBounds(270, 10, 80, 22);
            textBoxPath.SetBounds(10, 45, 250, 22);
            Button buttonBrowse = new Button { Text = "..." };
            buttonBrowse.SetBounds(270, 44, 80, 25);
            buttonBrowse.Click += buttonBrowse_Click;
            Button buttonOK = new Button { Text = resources.GetString("OK"), DialogResult = DialogResult.OK };
            buttonOK.SetBounds(190, 100, 75, 25);
            buttonOK.Click += buttonOK_Click;
            Button buttonCancel = new Button { Text = resources.GetString("CANCEL"), DialogResult = DialogResult.Cancel };
            buttonCancel.SetBounds(275, 100, 75, 25);
            Controls.AddRange(new Control[] { comboBoxType, comboBoxVersion, textBoxPath, buttonBrowse, buttonOK, buttonCancel });
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog { Filter = "INH32 (*.hex)|*.hex" };
            if (dialog.ShowDialog() == DialogResult.OK) textBoxPath.Text = dialog.FileName;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            if (textBoxPath.Text == "" || SetData == null) return;
            SetData(comboBoxType.SelectedIndex + 1, comboBoxVersion.SelectedIndex + 1, textBoxPath.Text);
        }
    }
}
