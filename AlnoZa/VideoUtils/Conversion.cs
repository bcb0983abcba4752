/*
 * Holds the data passed around a conversion. BasicInfo carries a file's tags, ConversionInfo adds
 * stream choices and timing, and ConversionItem ties a source file to them, its audio tracks and
 * an output name. ProgressState reports percents, and BasicErrorInfo wraps a failure. The two
 * exception types carry a code or kind that says why a conversion or the adding of a file failed.
 */
using System;
using System.Collections.Generic;

namespace AlnoZa.VideoUtils
{
    /// <summary>
    /// Tags of a media file.
    /// </summary>
    public class BasicInfo
    {
        public string TagAlbum { get; set; }
        public string TagArtist { get; set; }
        // Path of a picture file.
        public string TagArtWork { get; set; }
        public string TagComment { get; set; }
        public string TagGenreName { get; set; }
        public string TagTitle { get; set; }
        public string TagTrack { get; set; }
        public string TagYear { get; set; }
    }

    /// <summary>
    /// What is taken from a source file: its tracks, its length and the tags to write.
    /// </summary>
    public class ConversionInfo : BasicInfo
    {
        public ConversionInfo()
        {
            // The first audio track is chosen until the caller edits the list; the list can be
            // changed in place, only the property can't be replaced.
            SelectedAudioTrackIds = new List<int> { 0 };
        }

        public int SelectedVideoTrackId { get; set; }
        // Indexes into the item's audio tracks.
        public IList<int> SelectedAudioTrackIds { get; private set; }
        public double Duration { get; set; }
        public double OriginalFrameRate { get; set; }
    }

    /// <summary>
    /// Stream indexes of a file's audio tracks.
    /// </summary>
    public class TrackSet
    {
        public TrackSet(IList<int> tracks)
        {
            // The list is kept as passed in, so later changes to it show through Tracks.
            Tracks = tracks;
        }

        public IList<int> Tracks { get; private set; }
    }

    public class ConversionItem
    {
        public ConversionItem(string fileName, string name, ConversionInfo info, TrackSet tracks)
        {
            FileName = fileName;
            Info = info;
            TrackSet = tracks;
        }

        public string FileName { get; private set; }
        public ConversionInfo Info { get; private set; }
        public TrackSet TrackSet { get; private set; }
        /// <summary>
        /// Unlike the other properties, this one can be set after construction.
        /// </summary>
        public string OutFileName { get; set; }
    }

    public class ProgressState
    {
        public ProgressState(bool isTotal, double value)
        {
            IsTotal = isTotal;
            Value = value;
        }

        public bool IsTotal { get; private set; }
        // Whole percents.
        public double Value { get; private set; }
    }

    public class BasicErrorInfo
    {
        public BasicErrorInfo(Exception exc)
        {
            Exc = exc;
        }

        public Exception Exc { get; private set; }
    }

    public class MediaConvertionException : Exception
    {
        public MediaConvertionException(string message, VideoDefs.DVSConverterError code) : base(message)
        {
            // The enum is stored as its number, e.g. CONVERSION_FAILED gives 2 and NO_ERROR 0.
            Code = (int)code;
        }

        public int Code { get; private set; }
    }

    public class FileAdditionException : Exception
    {
        public enum ErrorTypeEnum
        {
            AlreadyExist,
            CannotOpen
        }

        public FileAdditionException(string message, ErrorTypeEnum errorType) : base(message)
        {
            // Tells a file that is already in the list apart from one that could not be opened.
            ErrorType = errorType;
        }

        public ErrorTypeEnum ErrorType { get; private set; }
    }
}
