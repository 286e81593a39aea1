using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace was.droidtransfer.features.messaging.data {
  /// <summary>
  /// Raises change notifications so bound views can refresh when values like the picture change
  /// after loading.
  /// </summary>
  public interface IMessageConversation : INotifyPropertyChanged {
    object Id { get; }
    string Title { get; }
    IEnumerable<IMessageParticipant> Participants { get; }
    long LastUpdatedToken { get; }
    /// <summary>
    /// False when the conversation holds nothing that can be read.
    /// </summary>
    bool HasContent { get; }
    bool IsFromKnownParticiapnts { get; }

    byte[] PictureData { get; }
    Task RetrievePictureDataAsync();
  }
}
