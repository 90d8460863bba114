/*
 * Keeps a per-circuit stack of toast messages. Success, Error and Info append a message with a new
 * id, and Dismiss removes one by id. Both raise Changed so the display can render again from a
 * Messages snapshot. The list is guarded by a lock, and Changed is raised after the lock is
 * released.
 */
namespace Quartz.Dashboard.Services;

public enum ToastLevel
{
    Success,
    Error,
    Info
}

/// <summary>
/// One message of the toast stack.
/// </summary>
public sealed record ToastMessage(long Id, ToastLevel Level, string Message);

/// <summary>
/// Messages confirming actions, per circuit; each stays until dismissed.
/// </summary>
public class ToastService
{
    private readonly List<ToastMessage> _messages = [];
    private long _nextId;

    public event EventHandler? Changed;

    public IReadOnlyList<ToastMessage> Messages
    {
        get
        {
            lock (_messages)
            {
                // Returns a copy, so callers can enumerate it while other threads add or dismiss
                // messages.
                return _messages.ToList();
            }
        }
    }

    public void Success(string message) => Add(ToastLevel.Success, message);

    public void Error(string message) => Add(ToastLevel.Error, message);

    public void Info(string message) => Add(ToastLevel.Info, message);

    public void Dismiss(long id)
    {
        lock (_messages)
        {
            if (_messages.RemoveAll(toast => toast.Id == id) == 0)
            {
                return;
            }
        }

        Changed?.Invoke(this, EventArgs.Empty);
    }

    private void Add(ToastLevel level, string message)
    {
        var toast = new ToastMessage(Interlocked.Increment(ref _nextId), level, message);
        lock (_messages)
        {
            _messages.Add(toast);
        }

        Changed?.Invoke(this, EventArgs.Empty);
    }
}
