namespace com.melmetia.import.subscription
{
    /// <summary>
    /// One entry of an object event (jobEvent, allocationEvent, ...): the changed object type and the
    /// objects it touched.
    /// </summary>
    class ObjectEventPayload
    {
        public int EventId { get; set; }
        public string ObjectType { get; set; } = string.Empty;
        public List<Dependency> Dependencies { get; set; } = new List<Dependency>();
    }

    class Dependency
    {
        public int Id { get; set; }
        public string SourceMutationObjectType { get; set; } = string.Empty;
    }
}
