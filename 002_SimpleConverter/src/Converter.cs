/*
 * Dispatches an audio file to the converter whose extension matches, which writes one 16-bit WAV
 * per output sample rate. ProcessAsync runs that work on the thread pool, and the other methods
 * expose the rate list and the output path layout the converters share.
 */
using SimpleConverter.Exceptions;
using SimpleConverter.FileConverter;
using System;
using System.Text;
using System.Threading.Tasks;

namespace SimpleConverter
{
    public class Converter
    {
        /// <summary>
        /// Process searches these in order, and the first entry whose extension equals the
        /// lowercased input extension handles the file.
        /// </summary>
        private static readonly AbstractFileConverter[] Converters = new AbstractFileConverter[]
        {
            new WavFileConverter(),
            new Mp3FileConverter(),
        };

        public static void Process(String inputFilePath, String outputFolderPath, String outputfilename)
        {
            // Lowercased so "Song.MP3" matches ".mp3". A path with no extension gives an empty
            // string, matches nothing and throws.
            String inputFileExtension = System.IO.Path.GetExtension(inputFilePath).ToLower();
            Boolean deteced = false;

            foreach (var converter in Converters)
                if (inputFileExtension == converter.FileExtension)
                {
                    converter.Convert(inputFilePath, outputFolderPath, outputfilename);
                    deteced = true;
                    break;
                }

            if(deteced == false)
                throw new UnsuportedExtensionException();
        }



        /// <summary>
        /// Exceptions thrown by Process reach the caller through the returned task.
        /// </summary>
        public static async Task ProcessAsync(String inputFilePath, String outputFolderPath, String outputfilename)
        {
            await Task.Run(() => Process(inputFilePath, outputFolderPath, outputfilename));
        }



        /// <summary>
        /// Returns the same array instance the converters loop over.
        /// </summary>
        public static int[] getSampleRatesGenerated()
        {
            return AbstractFileConverter.SAMPLE_RATE_OUTPUTS;
        }


        /// <summary>
        /// For example ("C:\out", "a.wav", 48000) gives "C:\out\48000\a.wav".
        /// </summary>
        public static String BuildOutputFilePath(String outputRootPath, String outputfilename, int frequency)
        {
            return outputRootPath + @"\" + frequency + @"\" + outputfilename;
        }
    }
}
