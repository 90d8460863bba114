/*
 * Supplies System.Text.Json with ready-made type metadata for the HTTP API's request, response and
 * agent message types, so the serializer can handle them without discovering their shape through
 * reflection at runtime. The attribute list on the context fixes which root types it can resolve.
 * FireInstanceDto is not listed itself; its metadata serves where it appears inside a listed root
 * such as PagedResultDto<FireInstanceDto>. For FireInstanceDto, one method builds the thirteen
 * property descriptors (JSON name, getter, setter, nullability) and another lists the ten
 * constructor parameters. On read, the serializer fills the constructor from JSON values matched
 * by name and then assigns the remaining properties through their setters. The array slots, the
 * constructor Positions and the DTO's members must stay in step when any of them changes.
 */
namespace Quartz.HttpApiContract
{
    // Metadata mode means this context hands the serializer only type descriptions: property
    // accessors, constructor parameters and nullability. The serializer runs its own converters
    // over them, so naming policies, ignore rules and custom converters from the options keep
    // applying at runtime. Each JsonSerializable entry below registers a root type the context can
    // resolve directly. Arrays, List<ITrigger> and each closed PagedResultDto<T> need their own
    // entry, because to the resolver a closed generic or an array is a separate type from its
    // element.
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(GenerationMode = global::System.Text.Json.Serialization.JsonSourceGenerationMode.Metadata)]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.AddCalendarRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.AddJobRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.BackfillRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.DeleteJobsRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.JobKeySetPauseRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.JobKeySetRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.KeyDto[]))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.PauseRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.RescheduleJobRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.ScheduleJobRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.ScheduleJobsRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.SetExecutionLimitsRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.TriggerJobRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.TriggerKeySetPauseRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.TriggerKeySetRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.UnscheduleJobsRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.UpdateTriggerDetailsRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.AffectedGroupsResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.AppliedJobKeysResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.AppliedTriggerKeysResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.BackfillResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.ClusterNodeDto[]))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.ExecutionHistoryEntryDto))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.ExecutionLimitsResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.ExecutionStatisticsDto))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.ExistsResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.FireInstanceLogResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.GroupPausedResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.JobDetailDto))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.JobDetailDto[]))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.JobRunStatusDto))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.JobRunStatusDto[]))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.MisfireCountResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.OperationAppliedResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.PagedResultDto<global::Quartz.HttpApiContract.ExecutionHistoryEntryDto>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.PagedResultDto<global::Quartz.HttpApiContract.FireInstanceDto>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.PagedResultDto<global::Quartz.HttpApiContract.JobGroupDto>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.PagedResultDto<global::Quartz.HttpApiContract.JobHeaderDto>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.PagedResultDto<global::Quartz.HttpApiContract.JobRunStatusDto>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.PagedResultDto<global::Quartz.HttpApiContract.MisfireHistoryEntryDto>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.PagedResultDto<string>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.PagedResultDto<global::Quartz.HttpApiContract.TriggerGroupDto>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.PagedResultDto<global::Quartz.HttpApiContract.TriggerHeaderDto>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.PagedResultDto<global::Quartz.HttpApiContract.TriggerRunStatusDto>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.ProblemDetailsDto))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.RescheduleJobResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.ScheduleJobResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.SchedulerContextDto))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.SchedulerDto))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.SchedulerEvent))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.SchedulerEventKind))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.SchedulerHeaderDto[]))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.TriggerFireTimesResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.TriggerRunStatusDto))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.TriggerRunStatusDto[]))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.TriggerStateDto))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.UpcomingFiresResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.AgentRegistration))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.AgentRegistered))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.AgentHeartbeat))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.AgentRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.HttpApiContract.AgentAnswer))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.ICalendar))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quartz.ITrigger))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.List<global::Quartz.ITrigger>))]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Text.Json.SourceGeneration", "11.0.15.3018")]
    internal sealed partial class HttpApiJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        // Builds the descriptors the serializer uses to read and write FireInstanceDto, one per
        // public property. No Order value is set on any of them, so the array order is also the
        // order in which properties are written to JSON. The options argument supplies the
        // converters, naming policy and ignore defaults that each descriptor is bound to when
        // CreatePropertyInfo is called.
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] FireInstanceDtoPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // The length 13 must equal the number of infoN blocks below. Adding a property to the
            // DTO means growing this length, adding a block and filling the next slot, so that no
            // slot stays null and no index runs past the end.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[13];

            // FireInstanceId: PropertyName is the member's own name and JsonPropertyName is null,
            // so the JSON key is that name passed through the options' naming policy. With a
            // camel-case policy the key becomes fireInstanceId; with no policy it stays
            // FireInstanceId.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
            {
                // These flags describe a public, non-virtual property rather than a field.
                // IgnoreCondition null leaves skipping to the options' DefaultIgnoreCondition, and
                // NumberHandling null leaves number parsing to the options too. The Getter casts
                // the boxed instance to FireInstanceDto, so it only works on instances of that
                // type. The Setter passes the value to __set_FireInstanceDto_FireInstanceId with
                // the null-forgiving operator, which silences the compile-time warning but adds no
                // runtime null check.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.FireInstanceDto),
                Converter = null,
                Getter = static obj => ((global::Quartz.HttpApiContract.FireInstanceDto)obj).FireInstanceId,
                Setter = static (obj, value) => __set_FireInstanceDto_FireInstanceId((global::Quartz.HttpApiContract.FireInstanceDto)obj, value!),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "FireInstanceId",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.FireInstanceDto).GetProperty("FireInstanceId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), new global::System.Type[] {}, null),
            };
            // Converter is null, so CreatePropertyInfo resolves the string converter from the
            // options and binds these values to them.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            // Marking both directions non-nullable lets the serializer refuse a null
            // FireInstanceId on write and on read when the options turn on
            // RespectNullableAnnotations. With that option off, these flags change nothing and
            // null passes through.
            properties[0].IsGetNullable = false;
            // The set flag covers deserialization. A payload with "FireInstanceId": null is
            // rejected under enforcement instead of producing a DTO with a null id.
            properties[0].IsSetNullable = false;


            // TriggerName has the same shape as FireInstanceId: a non-nullable string whose key
            // comes from the naming policy.
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
            {
                // The AttributeProviderFactory in this block is a deferred reflection lookup that
                // runs only if something asks this descriptor for its attribute provider. It looks
                // for an instance property named TriggerName, public or not, with return type
                // string and an empty index-parameter list, so an indexer is never matched.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.FireInstanceDto),
                Converter = null,
                Getter = static obj => ((global::Quartz.HttpApiContract.FireInstanceDto)obj).TriggerName,
                Setter = static (obj, value) => __set_FireInstanceDto_TriggerName((global::Quartz.HttpApiContract.FireInstanceDto)obj, value!),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "TriggerName",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.FireInstanceDto).GetProperty("TriggerName", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), new global::System.Type[] {}, null),
            };
            // Slot 1 keeps the declaration order: the id first, then the trigger key parts.
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            // Non-nullable like slot 0, so under RespectNullableAnnotations an explicit null
            // TriggerName fails in either direction.
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;


            // TriggerGroup is the third of the four non-nullable strings, which sit in slots 0, 1,
            // 2 and 5.
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
            {
                // As in every block here, IsExtensionData is false. A JSON key that matches none
                // of the thirteen names is therefore handled by the options' unmapped-member
                // setting rather than collected into this DTO.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.FireInstanceDto),
                Converter = null,
                Getter = static obj => ((global::Quartz.HttpApiContract.FireInstanceDto)obj).TriggerGroup,
                Setter = static (obj, value) => __set_FireInstanceDto_TriggerGroup((global::Quartz.HttpApiContract.FireInstanceDto)obj, value!),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "TriggerGroup",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.FireInstanceDto).GetProperty("TriggerGroup", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), new global::System.Type[] {}, null),
            };
            // Slot 2 completes the trigger name and group pair.
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
            // The same non-nullable marking as slots 0 and 1; without these two lines the
            // serializer would treat TriggerGroup as nullable.
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;


            // JobName differs from the first three strings: no nullability lines follow its
            // CreatePropertyInfo call, and its constructor parameter is marked nullable. Null is
            // therefore accepted in both directions even when nullable annotations are enforced.
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
            {
                // With DefaultIgnoreCondition set to WhenWritingNull in the options, a DTO whose
                // JobName is null is written with no JobName key at all. With the default, Never,
                // it is written as "JobName": null.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.FireInstanceDto),
                Converter = null,
                Getter = static obj => ((global::Quartz.HttpApiContract.FireInstanceDto)obj).JobName,
                Setter = static (obj, value) => __set_FireInstanceDto_JobName((global::Quartz.HttpApiContract.FireInstanceDto)obj, value!),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "JobName",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.FireInstanceDto).GetProperty("JobName", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), new global::System.Type[] {}, null),
            };
            // The serializer pairs a constructor parameter with its property by name, while the
            // parameter's Position fixes where its value goes in the argument list. Slot 3 and
            // Position 3 coincide here, but the pairing does not rely on that.
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info3);

            // JobGroup is nullable like JobName, both here and in its constructor parameter.
            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.FireInstanceDto),
                Converter = null,
                Getter = static obj => ((global::Quartz.HttpApiContract.FireInstanceDto)obj).JobGroup,
                Setter = static (obj, value) => __set_FireInstanceDto_JobGroup((global::Quartz.HttpApiContract.FireInstanceDto)obj, value!),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "JobGroup",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.FireInstanceDto).GetProperty("JobGroup", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), new global::System.Type[] {}, null),
            };
            // Slot 4 also gets no nullability override, so a null JobGroup is written and read as
            // null.
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info4);

            // SchedulerInstanceId is the last of the four non-nullable strings.
            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.FireInstanceDto),
                Converter = null,
                Getter = static obj => ((global::Quartz.HttpApiContract.FireInstanceDto)obj).SchedulerInstanceId,
                Setter = static (obj, value) => __set_FireInstanceDto_SchedulerInstanceId((global::Quartz.HttpApiContract.FireInstanceDto)obj, value!),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "SchedulerInstanceId",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.FireInstanceDto).GetProperty("SchedulerInstanceId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), new global::System.Type[] {}, null),
            };
            // Slot 5 sits between the job key parts and the State enum.
            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info5);
            // The non-nullable marking applies here as in slots 0 to 2, so under enforcement a
            // null SchedulerInstanceId is refused on write as well as on read.
            properties[5].IsGetNullable = false;
            properties[5].IsSetNullable = false;


            // State is the FireInstanceState enum. Converter null means its wire form comes from
            // the options: a number by default, a name only if a string enum converter applies.
            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Quartz.HttpApiContract.FireInstanceState>()
            {
                // An enum is a value type and cannot be null, so no nullability flags are needed.
                // A JSON null for State fails to convert and deserialization stops with an error.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.FireInstanceDto),
                Converter = null,
                Getter = static obj => ((global::Quartz.HttpApiContract.FireInstanceDto)obj).State,
                Setter = static (obj, value) => __set_FireInstanceDto_State((global::Quartz.HttpApiContract.FireInstanceDto)obj, value!),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "State",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.FireInstanceDto).GetProperty("State", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::Quartz.HttpApiContract.FireInstanceState), new global::System.Type[] {}, null),
            };
            // Slot 6 holds the enum descriptor, which is typed to FireInstanceState rather than to
            // its underlying integer.
            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Quartz.HttpApiContract.FireInstanceState>(options, info6);

            // FireTimeUtc is a plain DateTimeOffset, which the default converter reads and writes
            // as ISO 8601 text that keeps the offset.
            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.DateTimeOffset>()
            {
                // Being a non-nullable value type, a JSON null here fails just as it does for
                // State.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.FireInstanceDto),
                Converter = null,
                Getter = static obj => ((global::Quartz.HttpApiContract.FireInstanceDto)obj).FireTimeUtc,
                Setter = static (obj, value) => __set_FireInstanceDto_FireTimeUtc((global::Quartz.HttpApiContract.FireInstanceDto)obj, value!),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "FireTimeUtc",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.FireInstanceDto).GetProperty("FireTimeUtc", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.DateTimeOffset), new global::System.Type[] {}, null),
            };
            // Slot 7 is also constructor Position 7, whose parameter is non-nullable.
            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.DateTimeOffset>(options, info7);

            // ScheduledFireTimeUtc is Nullable<DateTimeOffset>, so unlike FireTimeUtc it accepts
            // and writes JSON null. The ! in its setter does not unwrap the Nullable; a null still
            // reaches __set_FireInstanceDto_ScheduledFireTimeUtc unchanged.
            var info8 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Nullable<global::System.DateTimeOffset>>()
            {
                // The getter returns the Nullable as is. When HasValue is false, the serializer
                // writes null, or skips the key under WhenWritingNull.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.FireInstanceDto),
                Converter = null,
                Getter = static obj => ((global::Quartz.HttpApiContract.FireInstanceDto)obj).ScheduledFireTimeUtc,
                Setter = static (obj, value) => __set_FireInstanceDto_ScheduledFireTimeUtc((global::Quartz.HttpApiContract.FireInstanceDto)obj, value!),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ScheduledFireTimeUtc",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.FireInstanceDto).GetProperty("ScheduledFireTimeUtc", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.Nullable<global::System.DateTimeOffset>), new global::System.Type[] {}, null),
            };
            // Slot 8 is the only nullable timestamp that is also a constructor parameter;
            // InterruptRequestedUtc in slot 12 is not one.
            properties[8] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Nullable<global::System.DateTimeOffset>>(options, info8);

            // ExecutionGroup is a nullable string and the last property that also appears in the
            // constructor.
            var info9 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.FireInstanceDto),
                Converter = null,
                Getter = static obj => ((global::Quartz.HttpApiContract.FireInstanceDto)obj).ExecutionGroup,
                Setter = static (obj, value) => __set_FireInstanceDto_ExecutionGroup((global::Quartz.HttpApiContract.FireInstanceDto)obj, value!),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ExecutionGroup",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.FireInstanceDto).GetProperty("ExecutionGroup", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), new global::System.Type[] {}, null),
            };
            // Slot 9 ends the constructor-backed properties; the three after it are filled only
            // through their setters when reading.
            properties[9] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info9);

            // Progress is Nullable<int>. NumberHandling null means a quoted number such as "50" is
            // rejected unless the options allow reading numbers from strings, while 50 or null are
            // read directly.
            var info10 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Nullable<int>>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.FireInstanceDto),
                Converter = null,
                Getter = static obj => ((global::Quartz.HttpApiContract.FireInstanceDto)obj).Progress,
                Setter = static (obj, value) => __set_FireInstanceDto_Progress((global::Quartz.HttpApiContract.FireInstanceDto)obj, value!),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Progress",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.FireInstanceDto).GetProperty("Progress", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.Nullable<int>), new global::System.Type[] {}, null),
            };
            // Slot 10 is the first of the setter-only properties, assigned after the constructor
            // has run.
            properties[10] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Nullable<int>>(options, info10);

            // ProgressMessage is a nullable string with no constructor parameter. On read, the DTO
            // is built first and this value is then assigned through
            // __set_FireInstanceDto_ProgressMessage. If the key is absent, the setter is not
            // called and the property keeps whatever it holds after construction.
            var info11 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.FireInstanceDto),
                Converter = null,
                Getter = static obj => ((global::Quartz.HttpApiContract.FireInstanceDto)obj).ProgressMessage,
                Setter = static (obj, value) => __set_FireInstanceDto_ProgressMessage((global::Quartz.HttpApiContract.FireInstanceDto)obj, value!),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ProgressMessage",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.FireInstanceDto).GetProperty("ProgressMessage", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), new global::System.Type[] {}, null),
            };
            // Slot 11 gets no nullability override, so null round-trips.
            properties[11] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info11);

            // InterruptRequestedUtc is a nullable timestamp and, like Progress and
            // ProgressMessage, is set only after construction.
            var info12 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Nullable<global::System.DateTimeOffset>>()
            {
                // A null here is written as JSON null or omitted, depending on the options'
                // DefaultIgnoreCondition.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.FireInstanceDto),
                Converter = null,
                Getter = static obj => ((global::Quartz.HttpApiContract.FireInstanceDto)obj).InterruptRequestedUtc,
                Setter = static (obj, value) => __set_FireInstanceDto_InterruptRequestedUtc((global::Quartz.HttpApiContract.FireInstanceDto)obj, value!),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "InterruptRequestedUtc",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.FireInstanceDto).GetProperty("InterruptRequestedUtc", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.Nullable<global::System.DateTimeOffset>), new global::System.Type[] {}, null),
            };
            // Slot 12 fills the last slot, so all thirteen entries are set before the array is
            // returned.
            properties[12] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Nullable<global::System.DateTimeOffset>>(options, info12);

            // The array is returned without sorting or filtering. Ignore rules are applied later
            // by the serializer from each descriptor's IgnoreCondition and the options.
            return properties;
        }

        // Describes the constructor the serializer calls to create a FireInstanceDto while
        // reading. Its ten parameters match properties 0 to 9. The serializer collects their
        // values from the JSON by name, places each at its Position in the argument array, calls
        // the constructor, and then sets Progress, ProgressMessage and InterruptRequestedUtc
        // through their setters. For example, with
        // {"FireInstanceId":"a","TriggerName":"t","Progress":50}, "a" goes to argument 0, "t" to
        // argument 1, and 50 is assigned to Progress after construction.
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] FireInstanceDtoCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                // HasDefaultValue is false for all ten entries. A key missing from the JSON
                // therefore makes the serializer pass default(T): null for strings, 0 for State,
                // DateTimeOffset.MinValue for FireTimeUtc. If RespectRequiredConstructorParameters
                // is on, it throws instead. IsNullable is false for FireInstanceId, TriggerName,
                // TriggerGroup, SchedulerInstanceId, State and FireTimeUtc, and true for JobName,
                // JobGroup, ScheduledFireTimeUtc and ExecutionGroup. Under
                // RespectNullableAnnotations, an explicit null is refused only for the first
                // group.
                Name = "FireInstanceId",
                ParameterType = typeof(string),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "TriggerName",
                ParameterType = typeof(string),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "TriggerGroup",
                ParameterType = typeof(string),
                Position = 2,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "JobName",
                ParameterType = typeof(string),
                Position = 3,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = true,
            },
            new()
            {
                Name = "JobGroup",
                ParameterType = typeof(string),
                Position = 4,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = true,
            },
            new()
            {
                Name = "SchedulerInstanceId",
                ParameterType = typeof(string),
                Position = 5,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "State",
                ParameterType = typeof(global::Quartz.HttpApiContract.FireInstanceState),
                Position = 6,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "FireTimeUtc",
                ParameterType = typeof(global::System.DateTimeOffset),
                Position = 7,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "ScheduledFireTimeUtc",
                ParameterType = typeof(global::System.Nullable<global::System.DateTimeOffset>),
                Position = 8,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = true,
            },
            new()
            {
                Name = "ExecutionGroup",
                ParameterType = typeof(string),
                Position = 9,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = true,
            },
        };
    }
}
