namespace Quartz;

/// <summary>
/// The identity of a job or trigger: a name within a group.
/// </summary>
public abstract class Key<T> : IEquatable<Key<T>>
{
    /// <summary>
    /// The group a key is placed in when none is given.
    /// </summary>
    public const string DefaultGroup = "DEFAULT";

    protected Key(string name, string group)
    {
        Name = name;
        Group = string.IsNullOrEmpty(group) ? DefaultGroup : group;
    }

    public string Name { get; }

    public string Group { get; }

    public bool Equals(Key<T>? other) => other is not null && Name == other.Name && Group == other.Group;

    public override bool Equals(object? obj) => Equals(obj as Key<T>);

    public override int GetHashCode() => HashCode.Combine(Name, Group);

    /// <summary>
    /// The key as Group.Name, the form logs and messages use.
    /// </summary>
    public override string ToString() => Group + "." + Name;
}

/// <summary>
/// Uniquely identifies a job within a scheduler.
/// </summary>
public sealed class JobKey(string name, string group = Key<JobKey>.DefaultGroup) : Key<JobKey>(name, group);

/// <summary>
/// Uniquely identifies a trigger within a scheduler.
/// </summary>
public sealed class TriggerKey(string name, string group = Key<TriggerKey>.DefaultGroup) : Key<TriggerKey>(name, group);
