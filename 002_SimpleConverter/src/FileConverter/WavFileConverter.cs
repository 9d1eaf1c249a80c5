/*
 * Converts a WAV file into one 16-bit WAV per output rate, rejecting over-long, multichannel and
 * certain 24/32-bit inputs before each write.
 */
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using SimpleConverter.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SimpleConverter.FileConverter
{
    class WavFileConverter : AbstractFileConverter
    {
        public override String FileExtension { get { return ".wav"; } }

        public override String FileTypeDescription { get { return "Wave File"; } }

        public override void Convert(String inputFile, String outputDirectory, String outputfilename)
        {
            foreach (int SAMPLE_RATE_OUTPUT in SAMPLE_RATE_OUTPUTS)
            {
                // The file is reopened on every rate pass, and this reader serves only the format
                // and duration checks.
                using (WaveFileReader wavRead = new WaveFileReader(inputFile))
                {
                    // Any input over 6 hours fails on the first pass at 44100, because that rate
                    // comes first and has the smaller limit.
                    if (wavRead.TotalTime > MAXIMUN_TIME_SPANDS[SAMPLE_RATE_OUTPUT])
                        throw new BigAudioInputException();

                    if (wavRead.WaveFormat.Channels > 2)
                        throw new MoreThan2ChannelsException();

                    // Only extensible-format files reach this check, so a 24-bit file with a plain
                    // PCM header goes on to conversion.
                    if (wavRead.WaveFormat.Encoding == WaveFormatEncoding.Extensible)
                    {
                        if (wavRead.WaveFormat.BitsPerSample == 24 || wavRead.WaveFormat.BitsPerSample == 32)
                        {
                            // Matches when the format's text description contains "PCM".
                            if (wavRead.WaveFormat.ToString().Contains("PCM"))
                            {
                                throw new Wav_24_32_Exception();
                            }
                        }
                    }

                    List<ISampleProvider> samples = new List<ISampleProvider>();
                    samples.Add(new AudioFileReader(inputFile));

                    // For example, a 48000 Hz source is resampled for the 44100 output and written
                    // unchanged for the 48000 output.
                    if (wavRead.WaveFormat.SampleRate != SAMPLE_RATE_OUTPUT)
                        samples.Add(new WdlResamplingSampleProvider(samples[samples.Count - 1], SAMPLE_RATE_OUTPUT));

                    try
                    {
                        WaveFileWriter.CreateWaveFile16(Converter.BuildOutputFilePath(outputDirectory, outputfilename, SAMPLE_RATE_OUTPUT), samples[samples.Count - 1]);
                    }
                    finally
                    {
                        // Disposes entries in the reverse order they were added, and only those
                        // that implement IDisposable.
                        for (int i = samples.Count - 1; i >= 0; i--)
                            if (samples[i] is IDisposable)
                                ((IDisposable)samples[i]).Dispose();
                    }
                }
            }
        }
    }
}
