/*
 * Plays a video either from a local path or from a device file copied into a "temp" folder under
 * the app's temporary folder. Setting ClientFile or FilePath runs the matching DisplayVideo
 * overload, and each overload clears the other property, so only one source is set at a time. A
 * shared flag makes the callback raised by that clearing return at once. A request counter lets a
 * newer call make an older download give up after its awaits resume.
 */
using System;
using System.IO;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Storage;
using was.android.communication.client;
using was.droidtransfer.features.data;

namespace was.droidtransfer.features.controls
{
    public sealed partial class VideoFileViewerControl : UserControl
    {
        public static readonly DependencyProperty ClientFileProperty =
        DependencyProperty.Register(
        nameof(ClientFile),
        typeof(IClientFile),
        typeof(VideoFileViewerControl),
        new PropertyMetadata(null, OnClientFileChanged));

        public static readonly DependencyProperty FilePathProperty =
            DependencyProperty.Register(
                nameof(FilePath),
                typeof(string),
                typeof(VideoFileViewerControl),
                new PropertyMetadata(null, OnFilePathChanged));

        /// <summary>
        /// Shared by every instance and passed in by OnClientFileChanged; while it is null, setting
        /// ClientFile loads nothing.
        /// </summary>
        static AndroidClient androidClient;
        /// <summary>
        /// True while this control sets ClientFile or FilePath itself, so the callbacks those sets
        /// raise return without acting.
        /// </summary>
        bool isCurrentlyDisplayingVideo = false;
        /// <summary>
        /// Bumped by both overloads; an async load compares its captured value with this after
        /// awaiting and stops if another call has run since.
        /// </summary>
        int displayVideoRequest = 0;

        public static AndroidClient AndroidClient
        {
            get => androidClient;
            set => androidClient = value;
        }

        static void OnClientFileChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is VideoFileViewerControl control)
            {
                control.DisplayVideo(e.NewValue as IClientFile, androidClient);
            }
        }

        public IClientFile ClientFile
        {
            get => GetValue(ClientFileProperty) as IClientFile;
            set => SetValue(ClientFileProperty, value);
        }

        static void OnFilePathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is VideoFileViewerControl control)
            {
                control.DisplayVideo(e.NewValue as string);
            }
        }

        public string FilePath
        {
            get => GetValue(FilePathProperty) as string;
            set => SetValue(FilePathProperty, value);
        }

        public bool AutoPlay
        {
            get => videoPlayer.AutoPlay;
            set => videoPlayer.AutoPlay = value;
        }

        public bool AreControlsCompact
        {
            get => videoTransportControls.IsCompact;
            set => videoTransportControls.IsCompact = value;
        }

        public VideoFileViewerControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reuses a cached copy when it is non-empty; otherwise it streams the file into the cache
        /// and plays the copy once it has content. A failed stream or an empty copy ends the call
        /// without setting a source.
        /// </summary>
        public async void DisplayVideo(IClientFile clientFile, AndroidClient androidClient)
        {
            // The flag drops only a request that re-enters while properties are being set; a newer
            // request supersedes one that is still loading.
            if (isCurrentlyDisplayingVideo)
                return;

            // For example, if a FilePath set bumps the counter from 3 to 4 during the download,
            // request stays 3 and this load returns before touching the player.
            int request = ++displayVideoRequest;
            isCurrentlyDisplayingVideo = true;

            try
            {
                // Runs before FilePath is cleared because UnloadVideo reads FilePath to find the
                // previous temporary copy to delete.
                UnloadVideo();
                this.FilePath = null;
                // Cleared before the first await so later changes can start their own request;
                // from here the counter decides which load wins.
                isCurrentlyDisplayingVideo = false;

                if (clientFile == null || androidClient == null)
                {
                    return;
                }

                const string TemporaryFolderName = "temp";
                // Including DateUtc ticks means a file whose date changes gets a fresh cache entry
                // instead of the old copy.
                string tempFilename = $"{clientFile.Id}{ResourceStrings.cxg(4428)}{clientFile.DateUtc.Ticks}{Path.GetExtension(clientFile.DataPath)}";

                StorageFolder tempFolder = ApplicationData.Current.TemporaryFolder;
                tempFolder = await tempFolder.CreateFolderAsync(TemporaryFolderName, CreationCollisionOption.OpenIfExists);

                IStorageItem tempFile = await tempFolder.TryGetItemAsync(tempFilename);

                // A missing name gives null and a folder fails the cast; both count as no cached
                // file.
                bool isNameAStorageFile = tempFile as StorageFile != null;
                //If the file already exists and there is something in it, display that.
                //If the file is length 0 because this is the first time, then keep going.
                if (isNameAStorageFile && (await ((StorageFile)tempFile).GetBasicPropertiesAsync()).Size > 0)
                {
                    if (request != displayVideoRequest)
                        return;
                    // Set again so the FilePath assignment's callback returns instead of unloading
                    // this video; finally clears it.
                    isCurrentlyDisplayingVideo = true;
                    this.FilePath = ((StorageFile)tempFile).Path;
                    SetVideo(((StorageFile)tempFile).Path);
                    return;
                }

                //If the file is empty, continue and fill it up with the content.
                bool success = await was.android.communication.client.Streaming.FileNetworkStream
                .StreamFromClient(
                new was.android.connect.common.files.FileSummary()
                {
                    Path = clientFile.DataPath,
                    IsFile = true,
                },
                    Path.Combine(tempFolder.Path, tempFilename),
                    androidClient);

                if (!success)
                {
                    return;
                }

                StorageFile theFile = await tempFolder.GetFileAsync(tempFilename);
                tempFile = theFile;

                if ((await theFile.GetBasicPropertiesAsync()).Size == 0)
                    return;

                if (request != displayVideoRequest)
                    return;
                isCurrentlyDisplayingVideo = true;


                this.FilePath = ((StorageFile)tempFile).Path;
                SetVideo(((StorageFile)tempFile).Path);
            }

            catch (Exception e)
            {
                // A stale request that fails must not unload a video started by a newer call.
                if (request == displayVideoRequest)
                    UnloadVideo();
            }
            finally
            {
                isCurrentlyDisplayingVideo = false;
            }
        }

        /// <summary>
        /// The counter bump makes any pending device-file load discard its result.
        /// </summary>
        public void DisplayVideo(string filePath)
        {
            if (isCurrentlyDisplayingVideo)
                return;

            isCurrentlyDisplayingVideo = true;
            displayVideoRequest++;

            try
            {
                // Passing the new path keeps it from being deleted, since FilePath may already
                // hold it when this runs from the property callback.
                UnloadVideo(filePath);
                this.ClientFile = null;

                if (filePath != null)
                {
                    SetVideo(filePath);
                }

            }
            finally
            {
                isCurrentlyDisplayingVideo = false;
            }
        }

        /// <summary>
        /// Shows a line of text over the video, or hides it for null or empty text.
        /// </summary>
        public void SetInfoText(string text)
        {
            infoText.Text = text ?? string.Empty;
            infoText.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
        }

        void SetVideo(string file)
        {
            this.videoPlayer.Source = MediaSource.CreateFromUri(new Uri(file));
        }

        /// <summary>
        /// Disposes any MediaSource. It then deletes the file in FilePath if that file exists under
        /// the app temporary folder and differs from pendingVideo. Deletion errors are ignored.
        /// </summary>
        public void UnloadVideo(string pendingVideo = null)
        {
            if (this.videoPlayer.Source is MediaSource ms)
            {
                this.videoPlayer.Source = null;
                ms.Dispose();
            }
            else
            {
                this.videoPlayer.Source = null;
            }

            string theOldFilePath = this.FilePath;
            if (theOldFilePath != null && theOldFilePath != pendingVideo)
            {
                try
                {
                    if (theOldFilePath.StartsWith(ApplicationData.Current.TemporaryFolder.Path) && File.Exists(theOldFilePath))
                        File.Delete(theOldFilePath);
                }
                catch (Exception e)
                {
                }
            }
        }
    }
}
