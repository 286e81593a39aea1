/*
 * Describes a conversation participant by name and address; picture bytes are requested separately
 * through an AndroidClient.
 */
using Microsoft.UI.Xaml.Media.Imaging;
using System.Threading.Tasks;
using was.android.communication.client;

namespace was.droidtransfer.features.messaging.data {
  public interface IMessageParticipant {
    string Name { get; }
    string Address { get; }
    byte[] PictureData { get; }
    Task RequestPictureData(AndroidClient androidClient);
  }
}
