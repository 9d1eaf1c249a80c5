/*
 * Tests SimpleConverter.Converter: Process must turn a WAV or MP3 into a 16-bit stereo WAV at each
 * rate that getSampleRatesGenerated lists, writing each into a subfolder named after its rate, and
 * must reject unsupported input with specific exception types and messages. xUnit builds a new
 * instance for every test, so each test gets its own random temp folder, with the rate subfolders
 * already in place, and Dispose deletes that folder recursively.
 */
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using SimpleConverter.Exceptions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace SimpleConverter.Tests
{
    public class ConverterTests : IDisposable
    {
        private readonly String folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ConverterTests()
        {
            // Process writes into folder\<rate>\, so these subfolders exist before any test calls
            // it.
            foreach (int frequency in Converter.getSampleRatesGenerated())
                Directory.CreateDirectory(Path.Combine(folder, frequency.ToString()));
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Theory]
        [InlineData("tone.wav")]
        [InlineData("tone.mp3")]
        public void WritesA16BitWavAtEachRate(String name)
        {
            String input = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
            // The MP3 comes with the test binaries, while the WAV is generated on the spot in the
            // temp folder.
            if (name.EndsWith(".wav"))
            {
                input = Path.Combine(folder, name);
                // Half a second of a 22050 Hz stereo signal, written as 16-bit PCM; the expected
                // length is then read back from the file rather than assumed.
                WaveFileWriter.CreateWaveFile16(input, new SignalGenerator(22050, 2).Take(TimeSpan.FromSeconds(0.5)));
            }
            TimeSpan length;
            using (var reader = new AudioFileReader(input))
                length = reader.TotalTime;

            Converter.Process(input, folder, "out.wav");

            foreach (int frequency in Converter.getSampleRatesGenerated())
                using (var output = new WaveFileReader(Path.Combine(folder, frequency.ToString(), "out.wav")))
                {
                    Assert.Equal(new WaveFormat(frequency, 16, 2), output.WaveFormat);
                    // The resampled output may differ from the input's length by at most 10 ms.
                    Assert.InRange((output.TotalTime - length).Duration().TotalMilliseconds, 0, 10);
                    // The buffer is sized as SampleCount times the two interleaved channels.
                    var samples = new float[(int)output.SampleCount * 2];
                    output.ToSampleProvider().Read(samples, 0, samples.Length);
                    // A peak of at least 0.1 shows the signal survived conversion and did not come
                    // out silent.
                    Assert.InRange(samples.Max(), 0.1f, 1f);
                }
        }

        /// <summary>
        /// Each header is chosen to hit one rejection: three channels, 24-bit samples in an
        /// extensible format, and 8 kHz 8-bit mono, a format whose length is then inflated.
        /// </summary>
        private static readonly Dictionary<String, WaveFormat> Formats = new Dictionary<String, WaveFormat>
        {
            { "three.wav", new WaveFormat(44100, 16, 3) },
            { "deep.wav", new WaveFormatExtensible(44100, 24, 2) },
            { "long.wav", new WaveFormat(8000, 8, 1) },
        };

        [Theory]
        [InlineData("clip.ogg", typeof(UnsuportedExtensionException), "This file type is not supported. Use a .wav or .mp3 file.")]
        [InlineData("three.wav", typeof(MoreThan2ChannelsException), "Audio with more than 2 channels is not supported.")]
        [InlineData("deep.wav", typeof(Wav_24_32_Exception), "24-bit and 32-bit PCM WAV files are not supported.")]
        [InlineData("long.wav", typeof(BigAudioInputException), "The audio file is too long to be converted.")]
        public void RejectsWhatItCannotTake(String name, Type exception, String message)
        {
            String input = Path.Combine(folder, name);
            if (Formats.ContainsKey(name))
                using (var writer = new WaveFileWriter(input, Formats[name]))
                    writer.Write(new byte[2 * Formats[name].BlockAlign], 0, 2 * Formats[name].BlockAlign);
            if (name == "long.wav")
                using (var file = new FileStream(input, FileMode.Open))
                {
                    // The data chunk, last in the file, claims a second over six hours; the file is
                    // made that long without writing the samples.
                    long data = file.Length - 2;
                    // 8000 Hz at one byte per sample: (21600 + 1) s × 8000 = 172,808,000 bytes.
                    int size = (6 * 3600 + 1) * 8000;
                    file.Position = data - 4;
                    file.Write(BitConverter.GetBytes(size), 0, 4);
                    // SetLength extends the file without writing, so the file length matches the
                    // size the header claims.
                    file.SetLength(data + size);
                }

            // The test checks the exact type and message; clip.ogg is never created, so the
            // extension alone must trigger its exception.
            var thrown = Assert.Throws(exception, () => Converter.Process(input, folder, "out.wav"));
            Assert.Equal(message, thrown.Message);
        }

        [Fact]
        public async Task ProcessAsyncHandsItsErrorToTheCaller()
        {
            // The exception must surface on the returned task when it is awaited, not be
            // swallowed.
            await Assert.ThrowsAsync<UnsuportedExtensionException>(() => Converter.ProcessAsync(Path.Combine(folder, "clip.ogg"), folder, "out.wav"));
        }
    }
}
