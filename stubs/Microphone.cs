// Stand-in for the sound card's microphone input, which this machine does not have: it gives the
// samples of the 8 kHz, 16-bit, mono WAV file that the environment variable MICROPHONE names, and
// silence after its end or without it.
namespace CalneTia
{
    using System;
    using System.IO;

    public class Microphone
    {
        private readonly short[] source;
        private int position;

        public Microphone()
        {
            string file = Environment.GetEnvironmentVariable("MICROPHONE");
            source = string.IsNullOrEmpty(file) || !File.Exists(file) ? new short[0] : Wave.ReadSamples(file);
        }

        /// <summary>The next count samples heard.</summary>
        public short[] Read(int count)
        {
            short[] samples = new short[count];
            if (position < source.Length) Array.Copy(source, position, samples, 0, Math.Min(count, source.Length - position));
            position += count;
            return samples;
        }
    }
}
