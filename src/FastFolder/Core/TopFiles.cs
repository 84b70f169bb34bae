namespace FastFolder.Core;

/// <summary>
/// The N largest files seen so far, fed from the scan's parallel threads. Every file of a drive
/// passes through <see cref="Offer"/>, so once the list is full a file that can't get in is
/// turned away by one read of the smallest kept size, without taking the lock.
/// </summary>
public sealed class TopFiles
{
    private readonly int _capacity;
    private readonly PriorityQueue<FileHit, long> _smallestFirst;
    private readonly object _lock = new();
    private long _threshold = -1;

    public TopFiles(int capacity)
    {
        _capacity = capacity;
        _smallestFirst = new PriorityQueue<FileHit, long>(capacity);
    }

    public void Offer(string directory, string name, long length, DateTime modified)
    {
        if (length <= Volatile.Read(ref _threshold))
        {
            return;
        }

        lock (_lock)
        {
            if (_smallestFirst.Count < _capacity)
            {
                _smallestFirst.Enqueue(new FileHit(directory, name, length, modified), length);
            }
            else if (length > _smallestFirst.Peek().Length)
            {
                _smallestFirst.EnqueueDequeue(new FileHit(directory, name, length, modified), length);
            }

            if (_smallestFirst.Count == _capacity)
            {
                Volatile.Write(ref _threshold, _smallestFirst.Peek().Length);
            }
        }
    }

    /// <summary>Largest first.</summary>
    public List<FileHit> ToSortedList()
    {
        lock (_lock)
        {
            return _smallestFirst.UnorderedItems.Select(item => item.Element).OrderByDescending(hit => hit.Length).ToList();
        }
    }
}
