/*
 * Reads and writes RIFF WAVE files and clips samples to 16 bits. ReadFormat and ReadSamples walk
 * the chunk list from offset 12 and skip chunks they do not need. Write always produces the fixed
 * 44-byte header form: PCM, mono, 8000 Hz, 16-bit. Clip turns computed values into samples.
 */
namespace CalneTia
{
    using System;
    using System.IO;

    /// <summary>Reads and writes the PCM WAV files that the sounders take (8 kHz, 16-bit, mono).</summary>
    public static class Wave
    {
        public const int SampleRate = 8000;
        public const int HeaderSize = 44;

        /// <summary>The fields of the fmt chunk, or null when the file is no RIFF WAVE.</summary>
        public static int[] ReadFormat(string path)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                // A file shorter than 12 bytes, or one without RIFF at the start, gives null.
                if (reader.BaseStream.Length < 12 || new string(reader.ReadChars(4)) != "RIFF") return null;
                // Skips the RIFF size field.
                reader.ReadInt32();
                if (new string(reader.ReadChars(4)) != "WAVE") return null;
                while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                {
                    string id = new string(reader.ReadChars(4));
                    int size = reader.ReadInt32();
                    if (id == "fmt ")
                    {
                        // format tag, channels, samples per second, bytes per second, block align, bits per sample
                        return new int[] { reader.ReadInt16(), reader.ReadInt16(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt16(), reader.ReadInt16() };
                    }
                    // A chunk of odd size is followed by a pad byte, so a size of 5 moves on 6
                    // bytes.
                    reader.BaseStream.Position += size + (size & 1);
                }
            }
            return null;
        }

        /// <summary>The 16-bit samples of the data chunk; none for a missing file.</summary>
        public static short[] ReadSamples(string path)
        {
            // An empty path or a missing file gives an empty array rather than an exception.
            if (path == "" || !File.Exists(path)) return new short[0];
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                // Starts past the RIFF header without checking it, unlike ReadFormat.
                reader.BaseStream.Position = 12;
                while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                {
                    string id = new string(reader.ReadChars(4));
                    int size = reader.ReadInt32();
                    if (id == "data")
                    {
                        // A data chunk longer than what remains in the file is cut to the bytes
                        // present; for example, a size of 1000 with 600 bytes left gives 300
                        // samples. An odd byte count drops the last byte.
                        size = (int)Math.Min(size, reader.BaseStream.Length - reader.BaseStream.Position);
                        short[] samples = new short[size / 2];
                        for (int i = 0; i < samples.Length; i++) samples[i] = reader.ReadInt16();
                        return samples;
                    }
                    reader.BaseStream.Position += size + (size & 1);
                }
            }
            return new short[0];
        }

        public static void Write(string path, short[] samples)
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write("RIFF".ToCharArray());
                // The RIFF size is 36 plus the data bytes: 4 for WAVE, 24 for the fmt chunk and 8
                // for the data header.
                writer.Write(36 + samples.Length * 2);
                writer.Write("WAVEfmt ".ToCharArray());
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(SampleRate);
                // Byte rate is 8000 samples times 2 bytes, so 16000, with a block align of 2.
                writer.Write(SampleRate * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write("data".ToCharArray());
                writer.Write(samples.Length * 2);
                foreach (short sample in samples) writer.Write(sample);
            }
        }

        public static short Clip(double value)
        {
            // Rounds first (to even on halves) and then clamps, so 40000.4 gives 32767 and -2.5
            // gives -2.
            return (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, Math.Round(value)));
        }
    }
}
