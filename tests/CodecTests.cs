/*
 * Checks the ADPCM codec on generated test tones, with no form involved. It covers encoding and
 * decoding a file, reading a file's peak level and raising it, and amplifying with clipping. Each
 * test writes its input WAV with Ui.Wav into a folder from Ui.Folder and reads results back with
 * Wave.ReadSamples.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace CalneTia.Tests
{
    public class CodecTests
    {
        [Fact]
        public void EncodedMessageDecodesCloseToTheInputAtAQuarterOfItsSize()
        {
            string folder = Ui.Folder();
            string wav = Ui.Wav(Path.Combine(folder, "voice.wav"), 1, amplitude: 0.6);
            ADPCMCodec codec = new ADPCMCodec("");
            codec.EncodeFile(wav);
            Assert.Equal(Path.Combine(folder, "voice.adp"), codec.encodedFilePath);
            // One second is 8000 samples, or 16000 bytes of PCM, so 4000 bytes is half a byte per
            // sample: a quarter of the input.
            Assert.Equal(4000, new FileInfo(codec.encodedFilePath).Length);
            short[] input = Wave.ReadSamples(wav), output = Wave.ReadSamples(codec.decodedFilePath);
            Assert.Equal(input.Length, output.Length);
            double error = input.Skip(100).Zip(output.Skip(100), (a, b) => Math.Abs(a - b)).Average();
            // The mean absolute difference must stay under 2 percent of full scale, about 655.
            Assert.True(error < 0.02 * short.MaxValue, "mean error " + error);
            string encoded = "", decoded = "";
            codec.getFilesPath(wav, ref encoded, ref decoded);
            Assert.Equal(new[] { codec.encodedFilePath, codec.decodedFilePath }, new[] { encoded, decoded });
        }

        [Fact]
        public void NormalisationBringsThePeakTo99AndSilenceStaysAt0()
        {
            string folder = Ui.Folder();
            ADPCMCodec codec = new ADPCMCodec("");
            string quiet = Ui.Wav(Path.Combine(folder, "quiet.wav"), 0.5, amplitude: 0.1);
            // GetNormalization gives the peak as a percentage of full scale, so a tone made at
            // amplitude 0.1 reads as 10.
            Assert.Equal(10, codec.GetNormalization(quiet));
            codec.UpdateNormalization(quiet);
            Assert.Equal(99, codec.GetNormalization(quiet));
            string silent = Ui.Wav(Path.Combine(folder, "silent.wav"), 0.5, amplitude: 0);
            codec.UpdateNormalization(silent);
            Assert.Equal(0, codec.GetNormalization(silent));
            // A file that does not exist reads as 0, the same as silence, rather than failing.
            Assert.Equal(0, codec.GetNormalization(Path.Combine(folder, "missing.wav")));
        }

        [Fact]
        public void AmplificationClipsAtFullScale()
        {
            string folder = Ui.Folder();
            ADPCMCodec codec = new ADPCMCodec("");
            // A factor of 300 applied to a half-scale tone pushes the peaks past full scale, so
            // they must clip to short.MaxValue and short.MinValue rather than wrap.
            codec.FileAmplification(Ui.Wav(Path.Combine(folder, "a.wav"), 0.5, amplitude: 0.5), Path.Combine(folder, "b.wav"), 300);
            short[] louder = Wave.ReadSamples(Path.Combine(folder, "b.wav"));
            Assert.Equal(short.MaxValue, louder.Max());
            Assert.Equal(short.MinValue, louder.Min());
            // Half a second at 8000 samples per second gives 4000 samples, and the gain does not
            // change the length.
            Assert.Equal(4000, louder.Length);
        }
    }
}
