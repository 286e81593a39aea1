/*
 * Produces a BitmapImage thumbnail for a device entry. It gets the thumbnail from the system by
 * creating an empty placeholder file or folder in the app's temporary folder and asking for that
 * item's scaled image. DeviceFile values are keyed by extension and size, a file with a blank
 * extension uses one shared key per size, and every other value gets a folder thumbnail. Each
 * thumbnail is kept in a static cache, so the temp item and the thumbnail are made once per key
 * for the life of the process.
 */
using System;
using System.Collections.Generic;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media.Imaging;
using was.droidtransfer.features.files.data;

namespace was.droidtransfer.features.files.converters {
	class FileThumbnailConverter : IValueConverter {
		/// <summary>
		/// The cache is shared by all converter instances and is never cleared. Its keys combine a
		/// resource string with the size, and with the extension for files.
		/// </summary>
		static readonly Dictionary<String , StorageItemThumbnail> cachedItemThumbnails
			= new Dictionary<String , StorageItemThumbnail>();

		public Object Convert(
			Object value,
			Type targetType,
			Object parameter,
			String language) {
            // The default size is 48. A parameter such as "32" replaces it, and a parameter that
            // does not parse is ignored.
            UInt32 size   = 48;

            if( parameter is String  sizeText
                &&  UInt32.TryParse( sizeText , out UInt32  parsedSize )  )
                size   = parsedSize;

            if( value is DeviceFile  file ) {
                StorageItemThumbnail  thumbnail;
                // Only the extension is used here, so every file with the same extension shares
                // one cached thumbnail.
                String  mimetype   =   file.Extension;

                if( !String.IsNullOrWhiteSpace( mimetype ) ) {
                    // For extension "txt" and size 32, the key is "txt", then resource string
                    // 23160, then "32".
                    if(     !cachedItemThumbnails.TryGetValue(
                                mimetype
                                +   StringResources.GetString( 23160 )
                                +   size
                                ,
                                out   thumbnail
                            ) )
                    {
                        // The placeholder's name joins resource 23198, the size, resource 23186
                        // and the extension, so the system picks the icon for that type.
                        // OpenIfExists reuses a placeholder left from an earlier run, and both
                        // async calls are waited on synchronously because Convert must return a
                        // value.
                        thumbnail   =   ApplicationData.Current.TemporaryFolder
                                    .CreateFileAsync(
                                        StringResources.GetString( 23198 )
                                        +   size
                                        +   StringResources.GetString( 23186 )
                                        +   mimetype
                                        ,
                                        CreationCollisionOption
                                            .OpenIfExists
                                    )
                                    .GetAwaiter()
                                    .GetResult()
                                    .GetScaledImageAsThumbnailAsync(
                                        ThumbnailMode.SingleItem ,
                                        size
                                    )
                                    .GetAwaiter()
                                    .GetResult();

                        cachedItemThumbnails[
                                mimetype
                                +   StringResources.GetString( 23160 )
                                +   size
                            ]
                            =   thumbnail;
                    }
                }
                else
                {
                    // A blank extension uses a key made of resource 23184, the size and resource
                    // 23205.
                    if(     !cachedItemThumbnails.TryGetValue(
                                StringResources.GetString( 23184 ) +
                                size +
                                StringResources.GetString( 23205 )
                            ,
                            out   thumbnail
                        ) )
                        {
                            // This placeholder has no extension appended, so it gets the thumbnail
                            // for a file without a type.
                            thumbnail   =   ApplicationData.Current.TemporaryFolder
                                        .CreateFileAsync(
                                            StringResources.GetString( 23198 )
                                            +   size
                                        ,
                                            CreationCollisionOption
                                                .OpenIfExists
                                        )
                                        .GetAwaiter()
                                        .GetResult()
                                        .GetScaledImageAsThumbnailAsync(
                                            ThumbnailMode.SingleItem ,
                                            size
                                        )
                                        .GetAwaiter()
                                        .GetResult();

                            cachedItemThumbnails[
                                    StringResources.GetString( 23184 ) +
                                    size
                                    + StringResources.GetString( 23205 )
                                ]
                                =   thumbnail;
                        }
                }

                var  fileImage  =   new BitmapImage();
                // CloneStream gives each image its own stream, so the cached thumbnail can be read
                // again for the next binding.
                fileImage.SetSource( thumbnail.CloneStream() );
                return  fileImage;
            }

            // Any value that is not a DeviceFile, null included, falls through to the folder
            // thumbnail.
            if(     !cachedItemThumbnails.TryGetValue(
                            StringResources.GetString( 23203 ) +
                            size +
                            StringResources.GetString( 23205 )
                            ,
                        out   var  folderThumbnail
                    )
                )
            {
                // A temp folder named from resource 23222 and the size stands in for any folder
                // when the system thumbnail is requested.
                folderThumbnail   =   ApplicationData.Current.TemporaryFolder
                            .CreateFolderAsync(
                                StringResources.GetString( 23222 ) +
                                size
                                ,
                                CreationCollisionOption
                                    .OpenIfExists
                            )
                            .GetAwaiter()
                            .GetResult()
                            .GetScaledImageAsThumbnailAsync(
                                ThumbnailMode.SingleItem ,
                                size
                            )
                            .GetAwaiter()
                            .GetResult();

                cachedItemThumbnails[
                        StringResources.GetString( 23203 ) +
                        size
                        + StringResources.GetString( 23205 )
                    ]
                    =   folderThumbnail;
            }
            
            var  folderImage  =   new BitmapImage();
            folderImage.SetSource( folderThumbnail.CloneStream() );
            return  folderImage;
        }

		public Object ConvertBack(
			Object value,
			Type targetType,
			Object parameter,
			String language)
			=> throw new NotImplementedException();
	}
}
