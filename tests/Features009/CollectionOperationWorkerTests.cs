using was.droidtransfer.features.copying;
using Xunit;

namespace Tests.Features009;

/// <summary>The base of every copy-to-PC worker, driven as the feature workers drive it.</summary>
public class CollectionOperationWorkerTests
{
    private sealed class TextExportWorker : CollectionOperationWorker<string>
    {
        public void Export(string folder, IEnumerable<string> items)
        {
            ItemQueue = new Queue<string>(items);
            TotalItemCount = ItemQueue.Count;
            var status = ECopyStatus.Ongoing;
            while (ItemQueue.Count > 0 && !RequestCancelOperation)
            {
                var item = ItemQueue.Dequeue();
                NumberOfItemsCopied++;
                var path = Path.Combine(folder, $"{NumberOfItemsCopied}.txt");
                var args = new CopyEventArgs(path) { Title = item, ItemIndex = NumberOfItemsCopied, MaximumItemIndex = TotalItemCount };
                OnCopyItemStart(this, args);
                File.WriteAllText(path, item);
                args.CopyStatus = ValidateCopySuccess(path);
                if (args.CopyStatus == ECopyStatus.Fail) status = ECopyStatus.Fail;
                OnCopyItemComplete(this, args);
            }
            OnAllCopyingComplete(this, new CopyEventArgs(folder)
            {
                CopyStatus = RequestCancelOperation ? ECopyStatus.Cancelled : status == ECopyStatus.Ongoing ? ECopyStatus.OK : status
            });
        }
    }

    [Fact]
    public void WorkerCountsEachCopyAndReportsTheResult()
    {
        var folder = Directory.CreateTempSubdirectory("features009-").FullName;
        try
        {
            var worker = new TextExportWorker();
            var copied = new List<ECopyStatus>();
            CopyEventArgs? done = null;
            worker.OnItemCopied += (s, e) => { Assert.Same(worker, s); copied.Add(e.CopyStatus); };
            worker.OnAllItemsCopied += (s, e) => done = e;

            // An empty file is no copy.
            worker.Export(folder, new[] { "a", "", "c" });
            Assert.Equal(new[] { ECopyStatus.OK, ECopyStatus.Fail, ECopyStatus.OK }, copied);
            Assert.Equal((2, 1), (worker.SuccessCount, worker.FailureCount));
            Assert.Equal(ECopyStatus.Fail, done!.CopyStatus);

            // A cancel stops the queue before the next item.
            var cancelling = new TextExportWorker();
            cancelling.OnStartCopyingItem += (s, e) => cancelling.CancelOperation();
            cancelling.OnAllItemsCopied += (s, e) => done = e;
            cancelling.Export(folder, new[] { "x", "y", "z" });
            Assert.Equal(1, cancelling.NumberOfItemsCopied);
            Assert.Equal(ECopyStatus.Cancelled, done!.CopyStatus);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
}
