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
		long Size { get; }
		DeviceFolder Parent { get; }
		double Opacity { get; }

		Task<bool> DeleteAsync();
	}
}
