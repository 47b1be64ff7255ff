namespace CalneTia
{
    using System;
    using System.Windows.Forms;

    public static class Program
    {
        /// <summary>args[0], when given, is the culture name of the UI language (e.g. "es").</summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new StartForm(args));
        }
    }
}
