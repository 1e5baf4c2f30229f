/*
 * Wraps a ConcurrentQueue with a task that completes while items are waiting, so a consumer can
 * await work instead of polling. Enqueue completes the task, draining the queue through TryDequeue
 * swaps in a new pending one, and cancelling the constructor's token clears the queue and leaves
 * the task cancelled for good. All swaps of the completion source happen under _queueLock.
 */
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using AdvanceGuardCommon.Extensions;
using NLog;

namespace AdvanceGuardCommon.Services.GalvazaApi.Types
{
  /// <summary>
  /// A awaitable ConcurrentQueue
  /// </summary>
  internal class AwaitableConcurrentQueue<T>
  {
    private static readonly Logger Log = LogManager.GetCurrentClassLogger();
    
    private readonly ConcurrentQueue<T> _queue;
    private readonly object             _queueLock;
    /// <summary>
    /// A completion source cannot be un-completed, so resetting means replacing it.
    /// </summary>
    private          TaskCompletionSource<bool> _itemIsAvailableSource;
    private          CancellationTokenRegistration _cancellationTokenRegistration;

    /// <summary>
    /// AwaitableConcurrentQueue
    /// </summary>
    public AwaitableConcurrentQueue(CancellationToken cancellationToken)
    {
      _queue = new ConcurrentQueue<T>();
      _queueLock = new object();
      _itemIsAvailableSource = new TaskCompletionSource<bool>();
      _cancellationTokenRegistration = cancellationToken.Register(Close);
    }

    /// <summary>
    /// Task which resolves once an item is available on the queue
    /// </summary>
    public Task ItemAvailableTask
    {
      get
      {
        lock (_queueLock)
        {
          return _itemIsAvailableSource.Task;
        }
      }
    }

    /// <summary>
    /// <see cref="ConcurrentQueue{T}.Enqueue"/>
    /// </summary>
    public void Enqueue(T item)
    {
      if (item == null)
      {
        Log.Info("Attempted to Enqueue an invalid item");
        return;
      }
      // Once Close has run the task stays cancelled, so every later Enqueue is dropped.
      if (ItemAvailableTask.IsCanceled)
      {
        Log.Info("Attempted to Enqueue an item although this object has been cancelled");
        return;
      }

      lock (_queueLock)
      {
        _queue.Enqueue(item);
        // Only the first item after an empty period completes the task; later enqueues find it
        // already completed.
        if (!_itemIsAvailableSource.Task.IsCompleted)
        {
          Log.Trace("Adding item - marking as complete");
          _itemIsAvailableSource.SetResult(true);
        }
      }
    }

    /// <summary>
    /// <see cref="ConcurrentQueue{T}.TryDequeue"/>
    /// </summary>
    public bool TryDequeue(out T item)
    {
      var ret = false;

      if (ItemAvailableTask.IsCanceled)
      {
        Log.Info("Attempted to TryDequeue an item although this object has been cancelled");
        item = default;
        return ret;
      }
      
      lock (_queueLock)
      {
        ret = _queue.TryDequeue(out item);
        
        // Emptying the queue swaps in a pending task so the next await blocks until Enqueue.
        if (_queue.IsEmpty && _itemIsAvailableSource.Task.IsCompleted)
        {
          Log.Trace("Removing item - now empty, marking as not complete");
          Reset();
        }
      }

      return ret;
    }

    /// <summary>
    /// Stop accepting new items and cancel <see cref="ItemAvailableTask"/>
    /// </summary>
    private void Close()
    {
      lock (_queueLock)
      {
        Log.Debug("Closing queue - clearing, marking as cancelled");
        _cancellationTokenRegistration.Dispose();
        _queue.Clear();
        if (_itemIsAvailableSource.Task.IsCompleted)
        {
          // A completed source cannot be cancelled, so a fresh one is created. The cancelled task
          // makes awaiters throw and turns Enqueue and TryDequeue into no-ops.
          _itemIsAvailableSource = new TaskCompletionSource<bool>();
        }
        _itemIsAvailableSource.SetCanceled();
      }
    }

    /// <summary>
    /// Reset incomplete <see cref="ItemAvailableTask"/>
    /// </summary>
    private void Reset()
    {
      var currentTask = _itemIsAvailableSource;
      if (!currentTask.Task.IsCompleted) return;

      // Swaps in a new source only if the field still holds the instance read above.
      Interlocked.CompareExchange(ref _itemIsAvailableSource, new TaskCompletionSource<bool>(), currentTask);
    }
  }
}
