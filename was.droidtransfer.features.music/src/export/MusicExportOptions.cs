/*
 * Carries the settings for a music export: the file structure that builds each track's folder and
 * file name, whether existing files may be overwritten, and whether album artwork is saved.
 */
using was.droidtransfer.features.music.data;

namespace was.droidtransfer.features.music.export;

public class MusicExportOptions
{
    public bool AllowsOverwrite { get; set; }

    public MusicExportFileStructure ExportFileStructure { get; set; }

    public bool ExportMusicArtwork { get; set; }

    public MusicExportOptions(MusicExportFileStructure exportFileStructure)
    {
        ExportFileStructure = exportFileStructure;
    }
}
