/*
 * Converts an MP3 file into one 16-bit WAV per output rate, checking duration and channel count
 * before each write.
 */
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using SimpleConverter.Exceptions;
using SimpleConverter.FileConverter;
using System;
using System.Collections.Generic;

namespace SimpleConverter.FileConverter
{
    class Mp3FileConverter : AbstractFileConverter
    {
        public override String FileExtension { get { return ".mp3"; } }

        public override String FileTypeDescription { get { return "Mp3 File"; } }

        public override void Convert(String inputFile, String outputDirectory, String outputFileName)
        {
            foreach (int SAMPLE_RATE_OUTPUT in SAMPLE_RATE_OUTPUTS)
            {
                using (Mp3FileReader wavRead = new Mp3FileReader(inputFile))
                {
                    // Rates run 44100 then 48000, and 44100 has the smaller limit, so any input
                    // longer than 6 hours throws on the first pass before any output is written.
                    if (wavRead.TotalTime > MAXIMUN_TIME_SPANDS[SAMPLE_RATE_OUTPUT])
                        throw new BigAudioInputException();

                    if (wavRead.WaveFormat.Channels > 2)
                        throw new MoreThan2ChannelsException();

                    List<ISampleProvider> samples = new List<ISampleProvider>();
                    // A separate AudioFileReader supplies float samples for the write; the
                    // Mp3FileReader above is used only for the checks.
                    samples.Add(new AudioFileReader(inputFile));

                    // Example: a 44100 Hz source is written directly for the 44100 output and
                    // through the resampler for the 48000 output.
                    if (wavRead.WaveFormat.SampleRate != SAMPLE_RATE_OUTPUT)
                        samples.Add(new WdlResamplingSampleProvider(samples[samples.Count - 1], SAMPLE_RATE_OUTPUT));

                    try
                    {
                        WaveFileWriter.CreateWaveFile16(Converter.BuildOutputFilePath(outputDirectory, outputFileName, SAMPLE_RATE_OUTPUT), samples[samples.Count - 1]);
                    }
                    finally
                    {
                        // Disposes entries from last added to first, and only those that implement
                        // IDisposable.
                        for (int i = samples.Count - 1; i >= 0; i--)
                            if (samples[i] is IDisposable)
                                ((IDisposable)samples[i]).Dispose();
                    }
                }
            }
        }
    }
}
