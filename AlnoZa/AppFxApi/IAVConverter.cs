/*
 * Declares the contracts of the media-conversion component and of the tag writer and reader it
 * works with. A converter exposes two groups of members: one opens a file and reports its
 * duration, frame rate and tracks, the other converts a list of items with a preset. A conversion
 * reports progress, each processed item, the move to the next item and completion through events,
 * and collects its failures in ErrorInfos.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using AlnoZa.Utils;
using AlnoZa.VideoUtils;

namespace AlnoZa.AppFxApi
{
    /// <summary>
    /// Reads media files and converts a list of them with a preset, on a worker thread.
    /// </summary>
    public interface IAVConverter
    {
        void SetLogger(ILogWriter log);
        bool Init(IMediaTagsWriter tagsWriter, string avConvDirectory, bool reserved);
        void SetTempPath(string path);

        void Open(string fileName);
        void Close();
        double Duration { get; }
        int FirstVideoTrackIndex { get; }
        double OriginalFrameRate { get; }
        object GetAudioTracks();

        void Convert(IList<ConversionItem> items, Preset preset, bool savePlaylist);
        void Cancel();
        /// <summary>
        /// The signature matches EventHandler, so it can be subscribed directly to an event of the
        /// client.
        /// </summary>
        void ClientIsReadyToReceiveNotifications(object sender, EventArgs e);
        /// <summary>
        /// A failed item's ItemProcessedEventArgs.State holds one of these BasicErrorInfo objects.
        /// </summary>
        IList<BasicErrorInfo> ErrorInfos { get; }

        IList<string> SupportedVideoFormats { get; }
        IList<string> SupportedVideoCodecs { get; }
        IList<string> VideoExtensions { get; }

        event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        event EventHandler<RunWorkerCompletedEventArgs> Complete;
        event EventHandler<ItemProcessedEventArgs> ItemProcessed;
        event EventHandler<EventArgs<int>> ProceedToNextItem;
    }

    public interface IMediaTagsWriter
    {
        bool Init(string avConvDirectory);
        bool Initialized { get; }
        void SetLogger(ILogWriter log);
    }

    public interface IMediaTagsReader
    {
        BasicInfo Read(string fileName);
    }
}
