/*
 * Defines the converter's error types. Each overrides Message to return a text from the
 * ExceptionMessages resources, and all share one abstract base so callers can catch every
 * converter-specific failure with a single catch clause.
 */
using SimpleConverter.Properties;
using System;

namespace SimpleConverter.Exceptions
{
    /// <summary>
    /// Abstract, so only the concrete subclasses below can be thrown.
    /// </summary>
    public abstract class SimpleConverterException : Exception
    {
    }

    public class UnsuportedExtensionException : SimpleConverterException
    {
        public override String Message { get { return ExceptionMessages.UnsuportedExtension; } }
    }

    public class Wav_24_32_Exception : SimpleConverterException
    {
        public override String Message { get { return ExceptionMessages.Wav_24_32_Exception; } }
    }

    public class MoreThan2ChannelsException : SimpleConverterException
    {
        public override String Message { get { return ExceptionMessages.MoreThan2ChannelsException; } }
    }

    public class BigAudioInputException : SimpleConverterException
    {
        public override String Message { get { return ExceptionMessages.BigAudioInputException; } }
    }
}
