// A stand-in for the Android device running the companion app. It answers the requests whose
// method names the program spells out, computing each reply from the folder named by the
// environment variable STANDIN_PHONE_DIR:
//   storage/         the phone's storage; music, photos and videos are the media files found in it
//   device.json      DeviceInformation's fields plus HelperVersion, BatteryLevel, PluggedIn; without it
//                    the device requests fail. RefusedFeatures: the features (EDeviceFunctionality names)
//                    whose permission the phone refuses when one is selected
//   disconnect       a file whose presence is the phone asking to disconnect; the answer consumes it
//   contacts.json    List<ContactDetail>;  contactphotos/<id>  a contact's picture
//   messages.json    conversations: Conversation's fields plus "Messages": List<Message>;
//                    messageparts/<PartId>  a part's content
//   calendars.json   calendars: Calendar's fields plus "Events": List<CalendarEvent>
//   clipboard.json   the phone's clipboard: one ClipboardData
// Writes (uploads, deletes, new folders, the clipboard, new contacts) change the folder.
// Any other request gets a failed response.

using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using was.android.communication.client;
using was.android.connect.common;
using was.android.connect.common.calendars;
using was.android.connect.common.clipboard;
using was.android.connect.common.contact;
using was.android.connect.common.files;
using was.android.connect.common.media;
using was.android.connect.common.messages;

namespace was.android.communication.client
{
    internal sealed class StandInPhone
    {
        public const string FolderVariable = "STANDIN_PHONE_DIR";

        // Names of the photo requests; the photos feature's AndroidCommand constants carry them.
        // A video thumbnail needs a decoder the stand-in lacks; an image serves as its own thumbnail.
        private const string GetAllPhotos = "GetAllPhotos", GetAllVideos = "GetAllVideos",
            GetImageThumbnail = "GetImageThumbnail", GetImageData = "GetImageData", GetVideoData = "GetVideoData";
        private const string AddContact = "com0c6b086745d085122ecd966eb70a67";
        private const string SetContactPicture = "me15c4994c082c41328a99d67c479d31";

        // Requests that switch a phone-side state on or off, sent as [key, bool].
        private static readonly HashSet<string> Switches =
        [
            RequestMethods.ChangeSubscription, AndroidRequestMethods.ChangeHelperSubscription,
            AndroidCommons.AndroidRequests_PcUsesAfcCommands, AndroidJsonRequests.BackgroundMode,
            "IgnoreBackpressure", "/music", "_set_mediastorematerialsync_", "reset_albums",
            "async_album_saving", "FunctionalityActiveState", AccessController.ASK_REQUEST, FileCopyRequest.FILE_COPY_REQUEST,
            RequestKeys.DeleteAllContactsRequest, Data.ActionEditContactsBackup, "DroidTransferFsRemoteFeatures",
            "IPC_ACTION_SET_REQUEST_TIMEOUTS_DISABLED_STATE"
        ];

        private static readonly HashSet<string> AudioExtensions = [".mp3", ".m4a", ".aac", ".flac", ".ogg", ".opus", ".wav", ".wma", ".amr"];
        private static readonly HashSet<string> ImageExtensions = [".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp", ".heic", ".heif", ".dng", ".cr2", ".nef", ".arw"];
        private static readonly HashSet<string> VideoExtensions = [".mp4", ".m4v", ".3gp", ".mkv", ".webm", ".mov", ".avi"];

        private static readonly JsonSerializerOptions Json = new()
        {
            PropertyNameCaseInsensitive = true,
            WriteIndented = true,
            Converters = { new JsonStringEnumConverter() }
        };

        private readonly object _lock = new();
        private readonly Dictionary<string, bool> _switchStates = [];
        private readonly StringBuilder _log = new();
        private bool _clipboardChanged;

        private StandInPhone(string root)
        {
            Root = root;
            Storage = Path.Combine(root, "storage");
        }

        public string Root { get; }
        public string Storage { get; }

        /// <summary>The phone in the folder STANDIN_PHONE_DIR names, or null when it names none.</summary>
        public static StandInPhone Open()
        {
            var root = Environment.GetEnvironmentVariable(FolderVariable);
            return string.IsNullOrWhiteSpace(root) || !Directory.Exists(root) ? null : new StandInPhone(Path.GetFullPath(root));
        }

        /// <summary>True once after the clipboard changed while its change notification was subscribed.</summary>
        public bool TakeClipboardChange()
        {
            lock (_lock)
            {
                var changed = _clipboardChanged;
                _clipboardChanged = false;
                return changed;
            }
        }

        public AndroidResponse Answer(string method, object[] p)
        {
            lock (_lock)
            {
                if (!method.StartsWith("logs.") && method != "device.wantsdisconnect")
                    _log.AppendLine($"{DateTime.Now:HH:mm:ss} {method}");
                // Each switch-style request gets a null reply, and its last [key, bool] pair is
                // stored in _switchStates. The only stored state read back anywhere here is the
                // clipboard-changed subscription (see SetClipboard). So unlike the phone app these
                // requests switch on, switching them changes nothing else about later answers.
                if (Switches.Contains(method) || method == "files.notify_external_permission_requested"
                    || method == AndroidApi.DATA_DESCRIPTOR_MODULE_REQUESTFULLFILESAUTHORISATION || method == "client.information.machinename")
                {
                    if (p.Length == 2 && p[0] is string key && p[1] is bool on)
                        _switchStates[$"{method}:{key}"] = on;
                    return Ok(null);
                }
                return method switch
                {
                    "device.helperversion" => Device()?.HelperVersion is { } version ? Ok(version) : Fail(),
                    "device.androidversion" => int.TryParse(Device()?.AndroidSdk, out var sdk) ? Ok(sdk) : Fail(),
                    "device.information" => Device() is { } device ? Ok(device.Information()) : Fail(),
                    "device.batterycharge" => Device() is { } battery ? Ok(new BatteryInformation { BatteryLevel = battery.BatteryLevel, PluggedIn = battery.PluggedIn }) : Fail(),
                    "device.wantsdisconnect" => Ok(TakeDisconnectRequest()),
                    "client.featureselect" => Ok(!(Device()?.RefusedFeatures ?? []).Contains(Arg(p, 0), StringComparer.OrdinalIgnoreCase)),
                    "logs.retreive" => Ok(TakeLog()),
                    "logs.record" => Ok(null),
                    AndroidRequests.FreeSpace => Ok(new DriveInfo(Root).AvailableFreeSpace),
                    "files.external_storage_status" or "files.request_external_storage_permission" =>
                        Ok(new ExternalStorageStatus { IsAvailable = false, IsPermissionGranted = true }),
                    AndroidRequests.GetFiles => ListFiles(Arg(p, 0)),
                    AndroidRequests.CreateDirectory => CreateDirectory(Arg(p, 0)),
                    AndroidRequests.DeleteDirectory => DeleteDirectory(Arg(p, 0)),
                    "delete_file_or_directory" => DeleteEntry(Arg(p, 0)),
                    "FILE_REQUEST" or GetImageData or GetVideoData or GetImageThumbnail => MediaBytes(p),
                    AndroidRequest.GET_MUSIC_DATA => Ok(AudioEntries()),
                    AndroidRequest.GET_GENRES => Ok(AudioEntries().SelectMany(e => e.Genres).Distinct(StringComparer.OrdinalIgnoreCase).Order().ToList()),
                    "GetAlbumArt" or AndroidJsonRequests.EMethodName.getMediaMusicArtwork => AlbumArt(p),
                    GetAllPhotos => Ok(MediaFiles(ImageExtensions).Select(PhotoEntry).ToList()),
                    GetAllVideos => Ok(MediaFiles(VideoExtensions).Select(VideoEntry).ToList()),
                    RequestMethods.GetClipboard => Read<ClipboardData>("clipboard.json") is { } clip ? Ok(PlainValue(clip)) : Fail(),
                    RequestMethods.SetClipboardFromPCUI => SetClipboard(Arg(p, 0), Arg(p, 1)),
                    "GetContactsListRequest" => Ok(Contacts()),
                    "GetContactDetailRequest" when p.Length == 0 => Ok(Contacts().Select(c => new Contact { Id = c.Id }).ToList()),
                    "GetContactDetailRequest" => Contacts().FirstOrDefault(c => c.Id == Long(p[0])) is { } contact ? Ok(contact) : Fail(),
                    "GetContactPhotoRequest" => FileBytes(ContactPhoto(Long(p[0]))),
                    AddContact => AddContactDetail(p.FirstOrDefault() as ContactDetail),
                    SetContactPicture => SetContactPhoto(Long(p[0]), p.ElementAtOrDefault(1) as byte[]),
                    "messages.get_conversations" when p.Length == 0 => Ok(Threads().Select(Conversation).ToList()),
                    "messages.get_conversations" => Ok(Messages(p, smsOrMms: null)),
                    "messages.get_conversations_sms" => Ok(Messages(p, smsOrMms: false)),
                    "messages.get_conversations_mms" => Ok(Messages(p, smsOrMms: true)),
                    "messages.get_threads" => Ok(Threads().Where(t => t.ThreadId != null).Select(t => t.ThreadId.Value).ToList()),
                    "messages.get_conversation" => Threads().FirstOrDefault(t => t.ThreadId == Long(p[0])) is { } thread ? Ok(Conversation(thread)) : Fail(),
                    "messages.matches_term" => Ok(MatchesTerm(p)),
                    "messages.get_part" or "messages.get_part_data" => PartContent(Long(p[0])),
                    "GetCalendars" when p.Length == 0 => Ok(Calendars().Select(c => new Calendar { Id = c.Id, DisplayName = c.DisplayName, Color = c.Color }).ToList()),
                    "GetCalendars" => Calendars().FirstOrDefault(c => c.Id == Long(p[0])) is { } calendar ? Ok(calendar.Events ?? []) : Fail(),
                    _ => Fail()
                };
            }
        }

        #region Storage

        /// <summary>
        /// The storage folder of a phone path; "/" is the storage root. Both separators are taken,
        /// and a path that climbs out of the storage gives null.
        /// </summary>
        public string LocalPath(string devicePath)
        {
            if (devicePath == null)
                return null;
            var segments = devicePath.Split(['/', '\\'], StringSplitOptions.RemoveEmptyEntries);
            return segments.Any(s => s is "." or "..") ? null : Path.Combine([Storage, .. segments]);
        }

        private string DevicePath(string localPath)
        {
            var relative = Path.GetRelativePath(Storage, localPath).Replace('\\', '/');
            return relative == "." ? "/" : "/" + relative;
        }

        /// <summary>Copies a phone file to the PC; false when it isn't there.</summary>
        public bool CopyFromPhone(string devicePath, string localFilePath)
        {
            var source = LocalPath(devicePath);
            if (source == null || !File.Exists(source) || string.IsNullOrWhiteSpace(localFilePath))
                return false;
            var folder = Path.GetDirectoryName(Path.GetFullPath(localFilePath));
            if (folder != null)
                Directory.CreateDirectory(folder);
            File.Copy(source, localFilePath, overwrite: true);
            return true;
        }

        /// <summary>Copies a PC file into the phone's storage, creating its folders.</summary>
        public bool CopyToPhone(string localFilePath, string devicePath)
        {
            var target = LocalPath(devicePath);
            if (target == null || target == Storage || !File.Exists(localFilePath))
                return false;
            lock (_lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                File.Copy(localFilePath, target, overwrite: true);
            }
            return true;
        }

        private AndroidResponse ListFiles(string devicePath)
        {
            var folder = LocalPath(devicePath);
            if (folder == null || !Directory.Exists(folder))
                return Fail();
            // IsReadable is always true and IsSDCard is never set, so every entry reads as
            // readable internal storage. IsHidden comes only from a leading dot in the name, and
            // Date is the PC file's local last-write time.
            return Ok(new DirectoryInfo(folder).EnumerateFileSystemInfos().Select(info => new FileSummary
            {
                Path = DevicePath(info.FullName),
                DisplayName = info.Name,
                IsFile = info is FileInfo,
                IsDirectory = info is DirectoryInfo,
                IsHidden = info.Name.StartsWith('.'),
                IsReadable = true,
                IsWritable = !info.Attributes.HasFlag(FileAttributes.ReadOnly),
                Size = info is FileInfo file ? file.Length : 0,
                Date = info.LastWriteTime
            }).ToList());
        }

        private AndroidResponse CreateDirectory(string devicePath)
        {
            var folder = LocalPath(devicePath);
            if (folder == null || File.Exists(folder))
                return Fail();
            Directory.CreateDirectory(folder);
            return Ok(true);
        }

        private AndroidResponse DeleteDirectory(string devicePath)
        {
            var folder = LocalPath(devicePath);
            if (folder == null || folder == Storage || !Directory.Exists(folder))
                return Fail();
            Directory.Delete(folder, recursive: true);
            return Ok(true);
        }

        private AndroidResponse DeleteEntry(string devicePath)
        {
            var entry = LocalPath(devicePath);
            if (entry == null || entry == Storage)
                return Fail();
            if (File.Exists(entry))
                File.Delete(entry);
            else if (Directory.Exists(entry))
                Directory.Delete(entry, recursive: true);
            else
                return Fail();
            return Ok(devicePath);
        }

        #endregion

        #region Media

        /// <summary>A media file's id: a stable number made from its phone path.</summary>
        public static long MediaId(string devicePath)
        {
            // The id comes from the path alone, through a 64-bit FNV-1a hash of its UTF-16
            // characters with the top bit cleared and 0 mapped to 1. It is not a media-database
            // row number, so moving or renaming a file gives it a new id, and an id kept by a
            // caller stops resolving in MediaPath.
            ulong hash = 14695981039346656037;
            foreach (var c in devicePath)
                hash = (hash ^ c) * 1099511628211;
            var id = (long)(hash & long.MaxValue);
            return id == 0 ? 1 : id;
        }

        private IEnumerable<FileInfo> MediaFiles(HashSet<string> extensions) =>
            Directory.Exists(Storage)
                ? new DirectoryInfo(Storage).EnumerateFiles("*", SearchOption.AllDirectories)
                    .Where(f => extensions.Contains(f.Extension.ToLowerInvariant()))
                : [];

        /// <summary>The phone path of the media file with this id, or null.</summary>
        public string MediaPath(long id)
        {
            // Each lookup rescans the whole storage tree and hashes every media path until one
            // matches. If two paths hash to the same id, the first one enumerated wins.
            var all = AudioExtensions.Concat(ImageExtensions).Concat(VideoExtensions).ToHashSet();
            return MediaFiles(all).Select(f => DevicePath(f.FullName)).FirstOrDefault(path => MediaId(path) == id);
        }

        private AndroidResponse MediaBytes(object[] p) =>
            p.Length > 0 && MediaPath(Long(p[0])) is { } path ? FileBytes(LocalPath(path)) : Fail();

        private List<AudioMediaEntry> AudioEntries() => MediaFiles(AudioExtensions).Select(AudioEntry).ToList();

        private AudioMediaEntry AudioEntry(FileInfo file)
        {
            var path = DevicePath(file.FullName);
            var entry = new AudioMediaEntry
            {
                Id = MediaId(path),
                DisplayName = file.Name,
                DataPath = path,
                IsInternal = true,
                Size = file.Length,
                Title = Path.GetFileNameWithoutExtension(file.Name),
                Artist = "<unknown>",
                Album = file.Directory?.Name,
                DateAdded = file.CreationTime.Ticks,
                Genres = [],
                IsPodcast = path.Contains("/Podcasts/", StringComparison.OrdinalIgnoreCase)
            };
            entry.IsMusic = !entry.IsPodcast;
            try
            {
                using var tagged = TagLib.File.Create(file.FullName);
                var tag = tagged.Tag;
                entry.Title = string.IsNullOrWhiteSpace(tag.Title) ? entry.Title : tag.Title;
                entry.Artist = tag.FirstPerformer ?? tag.FirstAlbumArtist ?? entry.Artist;
                entry.Album = string.IsNullOrWhiteSpace(tag.Album) ? entry.Album : tag.Album;
                entry.Composer = tag.FirstComposer;
                entry.Year = (int)tag.Year;
                entry.Track = entry.TrackNumber = (int)tag.Track;
                entry.DiscNumber = (int)tag.Disc;
                entry.Genres = tag.Genres.ToList();
                entry.Duration = (long)tagged.Properties.Duration.TotalMilliseconds;
            }
            catch (Exception exception) when (exception is TagLib.UnsupportedFormatException or TagLib.CorruptFileException or IOException)
            {
                // Untagged or unreadable: the file's own name and folder stand for its tags.
            }
            entry.AlbumId = MediaId("album:" + entry.Album);
            entry.ArtistId = MediaId("artist:" + entry.Artist);
            return entry;
        }

        private AndroidResponse AlbumArt(object[] p)
        {
            if (p.Length == 0 || MediaPath(Long(p[0])) is not { } path)
                return Fail();
            try
            {
                using var tagged = TagLib.File.Create(LocalPath(path));
                var picture = tagged.Tag.Pictures.FirstOrDefault();
                return picture?.Data?.Data is { Length: > 0 } data ? Ok(data) : Fail();
            }
            catch (Exception exception) when (exception is TagLib.UnsupportedFormatException or TagLib.CorruptFileException or IOException)
            {
                return Fail();
            }
        }

        private PhotoMediaEntry PhotoEntry(FileInfo file)
        {
            var path = DevicePath(file.FullName);
            return new PhotoMediaEntry
            {
                Id = MediaId(path),
                DisplayName = file.Name,
                DataPath = path,
                IsInternal = true,
                Size = file.Length,
                BucketDisplayName = file.Directory?.Name,
                BucketId = MediaId(DevicePath(file.DirectoryName!)).ToString(),
                DateTaken = new DateTimeOffset(file.LastWriteTimeUtc).ToUnixTimeMilliseconds(),
                DateModified = new DateTimeOffset(file.LastWriteTimeUtc).ToUnixTimeSeconds(),
                DateAdded = new DateTimeOffset(file.CreationTimeUtc).ToUnixTimeSeconds()
            };
        }

        private VideoMediaEntry VideoEntry(FileInfo file)
        {
            var photo = PhotoEntry(file);
            return new VideoMediaEntry
            {
                Id = photo.Id, DisplayName = photo.DisplayName, DataPath = photo.DataPath, IsInternal = true, Size = photo.Size,
                BucketDisplayName = photo.BucketDisplayName, BucketId = photo.BucketId,
                DateTaken = photo.DateTaken, DateModified = photo.DateModified, DateAdded = photo.DateAdded
            };
        }

        #endregion

        #region Device, clipboard, contacts

        private sealed class StandInDevice : DeviceInformation
        {
            public string HelperVersion { get; set; }
            public int BatteryLevel { get; set; }
            public bool PluggedIn { get; set; }
            public List<string> RefusedFeatures { get; set; }

            public DeviceInformation Information() => new()
            {
                Manufacturer = Manufacturer, Model = Model, SerialNumber = SerialNumber,
                Resolution = Resolution, AndroidVersion = AndroidVersion, AndroidSdk = AndroidSdk
            };
        }

        private StandInDevice Device() => Read<StandInDevice>("device.json");

        /// <summary>True once for each disconnect the phone asks for: the "disconnect" file, removed here.</summary>
        private bool TakeDisconnectRequest()
        {
            var request = Path.Combine(Root, "disconnect");
            if (!File.Exists(request))
                return false;
            File.Delete(request);
            return true;
        }

        /// <summary>The phone's log: the requests it answered since the log was last retrieved.</summary>
        private string TakeLog()
        {
            var log = _log.ToString();
            _log.Clear();
            return log;
        }

        /// <summary>Value comes back from JSON as a JsonElement; the clipboard holds it as text.</summary>
        private static ClipboardData PlainValue(ClipboardData clip)
        {
            if (clip.Value is JsonElement element)
                clip.Value = element.ValueKind == JsonValueKind.String ? element.GetString() : element.GetRawText();
            return clip;
        }

        private AndroidResponse SetClipboard(string text, string html)
        {
            var isHtml = !string.IsNullOrEmpty(html);
            Write("clipboard.json", new ClipboardData
            {
                DataType = isHtml ? ClipboardDataType.Html : ClipboardDataType.Text,
                Text = text ?? string.Empty,
                Value = isHtml ? html : text ?? string.Empty,
                DateTime = DateTime.Now
            });
            // Only this PC-side write sets the change flag. TakeClipboardChange therefore reports
            // the PC's own write back as a phone clipboard change, provided the clipboard-changed
            // subscription was last switched on. Editing clipboard.json by hand raises nothing.
            _clipboardChanged = _switchStates.GetValueOrDefault($"{AndroidRequestMethods.ChangeHelperSubscription}:{ClipboardData.ClipboardChangedNotification}");
            return Ok(true);
        }

        private List<ContactDetail> Contacts() => Read<List<ContactDetail>>("contacts.json") ?? [];

        private string ContactPhoto(long id)
        {
            var folder = Path.Combine(Root, "contactphotos");
            return Directory.Exists(folder)
                ? Directory.EnumerateFiles(folder).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == id.ToString())
                : null;
        }

        private AndroidResponse AddContactDetail(ContactDetail contact)
        {
            if (contact == null)
                return Fail();
            var contacts = Contacts();
            var added = JsonSerializer.Deserialize<ContactDetail>(JsonSerializer.Serialize(contact, Json), Json)!;
            // A new id follows the largest existing one: with ids 3 and 7 the contact gets 8, and
            // with no contacts it gets 1. The JSON round trip above makes a copy, so setting Id
            // here leaves the caller's object untouched.
            added.Id = contacts.Count == 0 ? 1 : contacts.Max(c => c.Id) + 1;
            contacts.Add(added);
            Write("contacts.json", contacts);
            return Ok(added.Id);
        }

        private AndroidResponse SetContactPhoto(long id, byte[] picture)
        {
            if (picture is not { Length: > 0 } || Contacts().All(c => c.Id != id))
                return Fail();
            if (ContactPhoto(id) is { } old)
                File.Delete(old);
            Directory.CreateDirectory(Path.Combine(Root, "contactphotos"));
            File.WriteAllBytes(Path.Combine(Root, "contactphotos", id.ToString()), picture);
            return Ok(null);
        }

        #endregion

        #region Messages and calendars

        private sealed class StandInThread : Conversation
        {
            public List<Message> Messages { get; set; } = [];
        }

        private sealed class StandInCalendar : Calendar
        {
            public List<CalendarEvent> Events { get; set; } = [];
        }

        private List<StandInThread> Threads() => Read<List<StandInThread>>("messages.json") ?? [];

        private List<StandInCalendar> Calendars() => Read<List<StandInCalendar>>("calendars.json") ?? [];

        private static Conversation Conversation(StandInThread thread) =>
            new() { ThreadId = thread.ThreadId, Address = thread.Address, DisplayName = thread.DisplayName };

        /// <summary>
        /// [threadId, start ms, end ms, limit, offset]: the thread's messages, newest first, within the
        /// range when both ends are above 0; sms/mms only when asked, one page when a limit is given.
        /// </summary>
        private List<Message> Messages(object[] p, bool? smsOrMms)
        {
            var threadId = Long(p[0]);
            double start = p.Length > 2 ? Number(p[1]) : 0, end = p.Length > 2 ? Number(p[2]) : 0;
            IEnumerable<Message> messages = Threads().FirstOrDefault(t => t.ThreadId == threadId)?.Messages ?? [];
            messages = messages.Where(m => (smsOrMms == null || m.IsMMS == smsOrMms) && (start <= 0 || end <= 0 || (m.Date >= start && m.Date <= end)))
                .OrderByDescending(m => m.Date);
            // The limit and offset apply only when all five arguments are given. For example, [5,
            // 0, 0, 20, 40] gives the 41st to 60th newest messages of thread 5, while a shorter
            // array returns every message that passes the filter.
            if (p.Length > 4)
                messages = messages.Skip((int)Long(p[4])).Take((int)Long(p[3]));
            return messages.ToList();
        }

        private bool MatchesTerm(object[] p)
        {
            var term = Arg(p, 1) ?? string.Empty;
            // The term comes second, so [thread, term, start, end] becomes [thread, start, end]
            // for Messages. With three arguments or fewer the whole thread is searched.
            object[] range = p.Length > 3 ? [p[0], p[2], p[3]] : [p[0]];
            return Messages(range, smsOrMms: null).Any(m =>
                (m.Text?.Contains(term, StringComparison.OrdinalIgnoreCase) ?? false)
                || (m.Parts ?? []).Any(part => part.ContentType?.StartsWith("text/") == true
                    && PartContent(part.PartId).responseObject is string text && text.Contains(term, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>A part's content: text for a text/* part, else its bytes.</summary>
        private AndroidResponse PartContent(long partId)
        {
            var part = Threads().SelectMany(t => t.Messages).SelectMany(m => m.Parts ?? []).FirstOrDefault(x => x.PartId == partId);
            var file = Path.Combine(Root, "messageparts", partId.ToString());
            if (part == null || !File.Exists(file))
                return Fail();
            return part.ContentType?.StartsWith("text/") == true ? Ok(File.ReadAllText(file)) : Ok(File.ReadAllBytes(file));
        }

        #endregion

        #region Helpers

        private static AndroidResponse Ok(object reply) => new(true, reply);

        private static AndroidResponse Fail() => new(false);

        private static AndroidResponse FileBytes(string path) =>
            path != null && File.Exists(path) ? Ok(File.ReadAllBytes(path)) : Fail();

        private static string Arg(object[] p, int index) => p.ElementAtOrDefault(index)?.ToString();

        private static long Long(object value) => Convert.ToInt64(value, global::System.Globalization.CultureInfo.InvariantCulture);

        private static double Number(object value) => Convert.ToDouble(value, global::System.Globalization.CultureInfo.InvariantCulture);

        private T Read<T>(string name) where T : class
        {
            var path = Path.Combine(Root, name);
            return File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path), Json) : null;
        }

        private void Write<T>(string name, T value) =>
            File.WriteAllText(Path.Combine(Root, name), JsonSerializer.Serialize(value, Json));

        #endregion
    }
}
