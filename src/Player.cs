namespace CalneTia
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Media;

    /// <summary>
    /// Plays one WAV file at a time, asynchronously. A sound counts as playing for the length
    /// that its header gives. stopAll() calls back every function registered to learn of it.
    /// </summary>
    public class Player
    {
        public delegate void StoppedFile(string keycode);

        public bool isStopAll = true;

        private SoundPlayer soundPlayer;
        private DateTime playingUntil = DateTime.MinValue;
        private readonly List<KeyValuePair<StoppedFile, string>> stopFunctions = new List<KeyValuePair<StoppedFile, string>>();

        /// <summary>Starts playing path; false when it is no playable WAV file.</summary>
        public bool play(string path)
        {
            closePlay();
            try
            {
                int[] format = Wave.ReadFormat(path);
                if (format == null || format[3] == 0) return false;
                long dataBytes = new FileInfo(path).Length - Wave.HeaderSize;
                soundPlayer = new SoundPlayer(path);
                soundPlayer.Load();
                soundPlayer.Play();
                playingUntil = DateTime.Now.AddSeconds(Math.Max(0, dataBytes) / (double)format[3]);
                isStopAll = false;
                return true;
            }
            catch
            {
                return false;
            }
        }

        public void closePlay()
        {
            if (soundPlayer != null)
            {
                soundPlayer.Stop();
                soundPlayer.Dispose();
                soundPlayer = null;
            }
            playingUntil = DateTime.MinValue;
        }

        public void stopAll()
        {
            closePlay();
            isStopAll = true;
            List<KeyValuePair<StoppedFile, string>> functions = new List<KeyValuePair<StoppedFile, string>>(stopFunctions);
            stopFunctions.Clear();
            foreach (KeyValuePair<StoppedFile, string> function in functions) function.Key(function.Value);
        }

        public void AddStopFunc(StoppedFile function, string keycode)
        {
            stopFunctions.Add(new KeyValuePair<StoppedFile, string>(function, keycode));
        }

        public bool IsPlaying()
        {
            return DateTime.Now < playingUntil;
        }

        public string getStatus()
        {
            return IsPlaying() ? "playing" : "stopped";
        }

        /// <summary>A field of the WAV header as text: samplespersec, bitspersample, bytespersec or channels.</summary>
        public string getState(string file, string item)
        {
            int[] format;
            try { format = Wave.ReadFormat(file); }
            catch { return ""; }
            if (format == null) return "";
            switch (item)
            {
                case "channels": return format[1].ToString();
                case "samplespersec": return format[2].ToString();
                case "bytespersec": return format[3].ToString();
                case "bitspersample": return format[5].ToString();
                default: return "";
            }
        }
    }
}
