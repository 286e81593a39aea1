using was.droidtransfer.features.photos.data;

namespace was.droidtransfer.features.photos.data
{
    /// <summary>
    /// Photos album
    /// </summary>
    public class PhotosAlbum
    {
        #region Public properties

        /// <summary>
        /// Gets unique identifier
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// Gets the album's title
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// Gets the album's type
        /// </summary>
        public PhotosAlbumType AlbumType { get; }

        /// <summary>
        /// Gets the library's type
        /// </summary>
        public PhotosLibraryType LibraryType { get; }

        #endregion

        #region Constructor and destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="PhotosAlbum" /> class
        /// </summary>
        /// <param name="id">Unique identifier</param>
        /// <param name="title">Title</param>
        /// <param name="albumType">Album's type</param>
        /// <param name="libraryType">Library's type</param>
        public PhotosAlbum(
            int id, 
            string title,
            PhotosAlbumType albumType = PhotosAlbumType.Album,
            PhotosLibraryType libraryType = PhotosLibraryType.Undefined)
        {
            // Every value is stored as passed, with no check on the title or the identifier. An
            // album built from only an id and a title has the Album type and an Undefined library
            // type.
            Id = id;
            // Title may be null, in which case ToString prints an empty segment in its place.
            Title = title;
            AlbumType = albumType;
            LibraryType = libraryType;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns a string that represents the current object
        /// </summary>
        /// <returns>
        /// A string that represents the current object
        /// </returns>
        public override string ToString() => $"{this.AlbumType}, {this.Id}, {this.Title}";

        #endregion
    }
}
