/*
 * Reads and writes the tags of audio files through TagLib. It can check for and extract embedded
 * pictures, replace the cover art, and fill in missing track details from a TrackDetail. Each
 * method opens the file itself with TagLib.File.Create and works on its Tag, so calls share no
 * state. The Image overload of EmbedArtwork encodes the image as PNG and hands the bytes to the
 * byte-array overload, which writes them labelled as PNG. Exceptions are swallowed: readers return
 * false or null, and writers return without reporting anything.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using TagLib;
using was.droidtransfer.features.music.data;
using File = System.IO.File;

namespace was.droidtransfer.features.music.utilities
{
    public static class Id3Tag
    {
        /// <summary>
        /// Returns true only when the file exists and its tag holds at least one picture. An empty
        /// or null path, a missing file, or any exception while reading yields false.
        /// </summary>
        public static bool FileContainsArtwork(string file)
        {
            try
            {
                if (string.IsNullOrEmpty(file)) return false;
                if (!File.Exists(file)) return false;
                // TagLib.File is written out in full because File is aliased to System.IO.File
                // above.
                var tagFile = TagLib.File.Create(file);
                if (tagFile.Tag == null ||
                    tagFile.Tag.Pictures == null ||
                    tagFile.Tag.Pictures.Length <= 0)
                {
                    tagFile.Dispose();
                    return false;
                }

                tagFile.Dispose();
                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Decodes the first embedded picture into a Bitmap. Returns null when the path is null,
        /// the file is missing, there are no pictures, or reading or decoding throws.
        /// </summary>
        public static Bitmap GetEmbededArtwork(string file)
        {
            try
            {
                if (file == null) return null;
                if (!File.Exists(file)) return null;
                var tagFile = TagLib.File.Create(file);
                if (tagFile == null) return null;
                if (tagFile.Tag == null ||
                    tagFile.Tag.Pictures == null ||
                    tagFile.Tag.Pictures.Length <= 0)
                {
                    tagFile.Dispose();
                    return null;
                }

                var ms = new MemoryStream(tagFile.Tag.Pictures[0].Data.Data);
                tagFile.Dispose();
                // The MemoryStream stays open because GDI+ needs a Bitmap's source stream for the
                // Bitmap's whole lifetime.
                return new Bitmap(ms);
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Encodes the image as PNG and delegates to the byte-array overload. A null image, or one
        /// that fails to save, throws inside the try and nothing is written.
        /// </summary>
        public static void EmbedArtwork(string file, Image artwork)
        {
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return;
            }
            using (var tagFile = TagLib.File.Create(file))
            {
                if (tagFile == null)
                {
                    return;
                }
                try
                {
                    // convert image in bytes
                    byte[] data;
                    using (var ms = new MemoryStream())
                    {
                        artwork.Save(ms, ImageFormat.Png);
                        data = ms.GetBuffer();
                        ms.Flush();
                        ms.Close();
                        ms.Dispose();
                        if (data == null)
                        {
                            return;
                        }
                        // embed data in file
                        EmbedArtwork(file, data);
                    }
                }
                catch (Exception)
                {
                }
                tagFile.Dispose();
            }
        }

        /// <summary>
        /// Replaces the file's pictures with a single front-cover picture labelled image/png, so
        /// callers are expected to pass PNG bytes.
        /// </summary>
        public static void EmbedArtwork(string file, byte[] artworkData)
        {
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return;
            }
            try
            {
                using (var tagFile = TagLib.File.Create(file))
                {
                    if (tagFile == null)
                    {
                        return;
                    }
                    try
                    {
                        var pic = new TagLib.Picture(new ByteVector(artworkData))
                        {
                            Type = PictureType.FrontCover,
                            Description = "Cover",
                            MimeType = "image/png"
                        };
                        IPicture[] pictures =
                        {
                            pic
                        };
                        // Assigning the array drops all previous pictures rather than adding to
                        // them. Save then writes the change to disk.
                        tagFile.Tag.Pictures = pictures;
                        tagFile.Save();
                    }
                    catch (Exception)
                    {
                    }
                    tagFile.Dispose();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fills in only tag fields that are empty, so values already in the file win. A file with
        /// Title "Intro" keeps it whatever track.TrackName says, while Track 0 with TrackNumber 3
        /// becomes 3. A null track throws inside the try and nothing is saved.
        /// </summary>
        public static void EmbedMetaData(string filePath, TrackDetail track)
        {
            try
            {
                using (var tagFile = TagLib.File.Create(filePath))
                {
                    if (!string.IsNullOrEmpty(track.Artist))
                    {
                        // A null array does not compare equal to zero here, so only a present but
                        // empty list is filled.
                        if (tagFile.Tag.AlbumArtists?.Length == 0)
                        {
                            tagFile.Tag.AlbumArtists = new[]
                                                       {
                                                           track.Artist
                                                       };
                        }
                        if (tagFile.Tag.Performers?.Length == 0)
                        {
                            tagFile.Tag.Performers = new[]
                                                     {
                                                         track.Artist
                                                     };
                        }
                    }
                    if (string.IsNullOrEmpty(tagFile.Tag.Album) && !string.IsNullOrEmpty(track.Album))
                        tagFile.Tag.Album = track.Album;
                    if (string.IsNullOrEmpty(tagFile.Tag.Title) && !string.IsNullOrEmpty(track.TrackName))
                        tagFile.Tag.Title = track.TrackName;
                    // Zero or below counts as unset, both for the track number and for the year
                    // further down.
                    if (tagFile.Tag.Track <= 0 && track.TrackNumber > 0)
                        tagFile.Tag.Track = track.TrackNumber;
                    if (tagFile.Tag.Genres?.Length == 0 && !string.IsNullOrEmpty(track.Genre))
                        tagFile.Tag.Genres = new[]
                                             {
                                                 track.Genre
                                             };
                    if (tagFile.Tag.Year <= 0 && track.Year > 0)
                        tagFile.Tag.Year = track.Year;
                    tagFile.Save();
                    tagFile.Dispose();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
