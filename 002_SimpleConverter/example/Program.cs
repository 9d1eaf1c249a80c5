using System;
using System.IO;

namespace SimpleConverter.Example
{
    class Program
    {
        /// <summary>
        /// Converts the .wav or .mp3 named first into the folder named second, as output\44100\name.wav
        /// and output\48000\name.wav.
        /// </summary>
        static void Main(String[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: Example.exe <input .wav or .mp3> <output folder>");
                return;
            }

            String outputfilename = Path.GetFileNameWithoutExtension(args[0]) + ".wav";

            // Converter writes into one existing folder per rate.
            foreach (int frequency in Converter.getSampleRatesGenerated())
                Directory.CreateDirectory(Path.Combine(args[1], frequency.ToString()));

            Converter.Process(args[0], args[1], outputfilename);

            foreach (int frequency in Converter.getSampleRatesGenerated())
                Console.WriteLine(Converter.BuildOutputFilePath(args[1], outputfilename, frequency));
        }
    }
}
