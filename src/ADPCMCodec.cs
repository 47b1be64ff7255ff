namespace CalneTia
{
    using System;
    using System.IO;

    /// <summary>
    /// 4-bit IMA ADPCM at 8 kHz, the sounders' encoded format, with the peak normalisation and
    /// amplification of the messages. The encoded file (name.adp, two samples a byte, low nibble
    /// first) and its decoded-back WAV (name_dec.wav) lie in the System folder of the message.
    /// </summary>
    public class ADPCMCodec
    {
        private static readonly int[] IndexTable = { -1, -1, -1, -1, 2, 4, 6, 8, -1, -1, -1, -1, 2, 4, 6, 8 };
        private static readonly int[] StepTable =
        {
            7, 8, 9, 10, 11, 12, 13, 14, 16, 17, 19, 21, 23, 25, 28, 31, 34, 37, 41, 45, 50, 55, 60, 66,
            73, 80, 88, 97, 107, 118, 130, 143, 157, 173, 190, 209, 230, 253, 279, 307, 337, 371, 408,
            449, 494, 544, 598, 658, 724, 796, 876, 963, 1060, 1166, 1282, 1411, 1552, 1707, 1878, 2066,
            2272, 2499, 2749, 3024, 3327, 3660, 4026, 4428, 4871, 5358, 5894, 6484, 7132, 7845, 8630,
            9493, 10442, 11487, 12635, 13899, 15289, 16818, 18500, 20350, 22385, 24623, 27086, 29794, 32767
        };

        public string encodedFilePath = "";
        public string decodedFilePath = "";

        public ADPCMCodec(string filePath)
        {
            encodedFilePath = filePath;
        }

        /// <summary>Names the encoded and decoded files of the WAV copy, or "" where they do not exist.</summary>
        public void getFilesPath(string wavFile, ref string encodedFile, ref string decodedFile)
        {
            string folder = Path.GetDirectoryName(wavFile);
            string name = Path.GetFileNameWithoutExtension(wavFile);
            encodedFile = File.Exists(Path.Combine(folder, name + ".adp")) ? Path.Combine(folder, name + ".adp") : "";
            decodedFile = File.Exists(Path.Combine(folder, name + "_dec.wav")) ? Path.Combine(folder, name + "_dec.wav") : "";
        }

        /// <summary>Encodes the WAV file and decodes it back, into two files beside it.</summary>
        public void EncodeFile(string wavFile)
        {
            string folder = Path.GetDirectoryName(wavFile);
            string name = Path.GetFileNameWithoutExtension(wavFile);
            byte[] encoded = Encode(Wave.ReadSamples(wavFile));
            encodedFilePath = Path.Combine(folder, name + ".adp");
            decodedFilePath = Path.Combine(folder, name + "_dec.wav");
            File.WriteAllBytes(encodedFilePath, encoded);
            Wave.Write(decodedFilePath, Decode(encoded));
        }

        public static byte[] Encode(short[] samples)
        {
            byte[] result = new byte[(samples.Length + 1) / 2];
            int predicted = 0, index = 0;
            for (int i = 0; i < samples.Length; i++)
            {
                int step = StepTable[index];
                int difference = samples[i] - predicted;
                int code = 0;
                if (difference < 0) { code = 8; difference = -difference; }
                if (difference >= step) { code |= 4; difference -= step; }
                if (difference >= step / 2) { code |= 2; difference -= step / 2; }
                if (difference >= step / 4) code |= 1;
                Step(code, ref predicted, ref index);
                result[i / 2] |= (byte)((i & 1) == 0 ? code : code << 4);
            }
            return result;
        }

        public static short[] Decode(byte[] encoded)
        {
            short[] samples = new short[encoded.Length * 2];
            int predicted = 0, index = 0;
            for (int i = 0; i < samples.Length; i++)
            {
                int code = (i & 1) == 0 ? encoded[i / 2] & 0x0F : encoded[i / 2] >> 4;
                Step(code, ref predicted, ref index);
                samples[i] = (short)predicted;
            }
            return samples;
        }

        private static void Step(int code, ref int predicted, ref int index)
        {
            int step = StepTable[index];
            int change = step >> 3;
            if ((code & 4) != 0) change += step;
            if ((code & 2) != 0) change += step >> 1;
            if ((code & 1) != 0) change += step >> 2;
            predicted += (code & 8) != 0 ? -change : change;
            predicted = Math.Max(short.MinValue, Math.Min(short.MaxValue, predicted));
            index = Math.Max(0, Math.Min(StepTable.Length - 1, index + IndexTable[code]));
        }

        /// <summary>The peak of the samples in percent of full scale; 0 for a silent or missing file.</summary>
        public short GetNormalization(string wavFile)
        {
            return (short)Math.Round(Peak(Wave.ReadSamples(wavFile)) * 100.0 / short.MaxValue);
        }

        /// <summary>Scales the samples so that the peak is 99% of full scale.</summary>
        public void NormalizeFile(string wavFile, short peak)
        {
            short[] samples = Wave.ReadSamples(wavFile);
            int max = Peak(samples);
            if (max == 0) return;
            double factor = 0.99 * short.MaxValue / max;
            for (int i = 0; i < samples.Length; i++) samples[i] = Wave.Clip(samples[i] * factor);
            Wave.Write(wavFile, samples);
        }

        public void UpdateNormalization(string wavFile)
        {
            short peak = GetNormalization(wavFile);
            if (peak != 99) NormalizeFile(wavFile, peak);
        }

        /// <summary>Writes source amplified by percent into target, clipped to full scale.</summary>
        public void FileAmplification(string sourceFile, string targetFile, int percent)
        {
            short[] samples = Wave.ReadSamples(sourceFile);
            for (int i = 0; i < samples.Length; i++) samples[i] = Wave.Clip(samples[i] * percent / 100.0);
            Wave.Write(targetFile, samples);
        }

        private static int Peak(short[] samples)
        {
            int max = 0;
            foreach (short sample in samples) max = Math.Max(max, Math.Abs((int)sample));
            return max;
        }
    }
}
