namespace Quartz;

/// <summary>
/// Named values handed to a job, from its definition and from the trigger that fires it.
/// </summary>
public class JobDataMap : Dictionary<string, object>
{
    public JobDataMap()
    {
    }

    public JobDataMap(IDictionary<string, object> map) : base(map)
    {
    }

    /// <summary>
    /// Set by the indexer; cleared once a change has been taken in.
    /// </summary>
    public bool Dirty { get; private set; }

    public new object this[string key]
    {
        get => base[key];
        set
        {
            base[key] = value;
            Dirty = true;
        }
    }

    public void ClearDirtyFlag() => Dirty = false;
}
