/*
 * Layouts a file item can be shown in: tile, list, or three icon sizes.
 */
namespace was.droidtransfer.features.files.data {
	public enum FilesItemViewMode {
		Tile,
		List,
		SmallSizedIcon,
		MediumSizedIcon,
		LargeSizedIcon
	}
}
