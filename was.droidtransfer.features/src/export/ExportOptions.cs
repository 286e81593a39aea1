/*
 * Settings for an export: target folder, file name, and whether an existing file may be replaced.
 */
namespace was.droidtransfer.features.export
{
    public class ExportOptions
    {
        public string DirectoryPath { get; set; }
        public string FileName { get; set; }
        public bool AllowsOverwrite { get; set; }
    }
}
