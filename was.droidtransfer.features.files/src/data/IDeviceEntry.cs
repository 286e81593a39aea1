using System.Threading.Tasks;
using Windows.UI;

namespace was.droidtransfer.features.files.data {
	/// <summary>
	/// A file or folder on the phone; DeleteAsync reports success as a bool rather than throwing.
	/// </summary>
	public interface IDeviceEntry {
		bool IsHidden { get; }
		bool IsReadOnly { get; }
		bool IsRestricted { get; }
		string Name { get; }
		string DevicePath { get; }
		/// <summary>
		/// Kept apart from DevicePath so the browser can show its own path.
		/// </summary>
		string VirtualPath { get; }
		/// <summary>
		/// The entry's full path on the phone (its DevicePath); transfers group and order entries by it.
		/// </summary>
		string FullName { get; }
		/// <summary>
		/// True for an entry that stands for the folder it is listed in; transfers skip it.
		/// </summary>
		bool SameFolder { get; }
		/// <summary>
		/// True once the phone the entry was read from is no longer connected; transfers skip it.
		/// </summary>
		bool Disconnected { get; }
		long Size { get; }
		DeviceFolder Parent { get; }
		double Opacity { get; }

		Task<bool> DeleteAsync();
	}
}
