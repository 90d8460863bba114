/*
 * Describes to System.Text.Json how to read and write several HTTP API contract shapes: misfire
 * history entries, arrays of them, an operation-applied flag response and a paged execution
 * history result. The public properties lazily fetch a JsonTypeInfo from Options and cache it in a
 * backing field. Each Create_ method builds that metadata from property and constructor-parameter
 * descriptors, unless the options already hold a custom converter for the type. In every case it
 * stamps the result with this context as its originating resolver. The property initializers pair
 * a getter cast with a setter that routes through a __set_ helper, and the constructor-parameter
 * lists tell the serializer which arguments to pass, by position, when it deserializes.
 */
#nullable enable
#pragma warning disable CS0618, CA1869, CA1872, CA1861, IL3050
namespace Quartz.HttpApiContract
{
    internal sealed partial class HttpApiJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Builds the seven property descriptors of MisfireHistoryEntryDto against the caller's
        /// options. JsonPropertyName is left null on every entry, so the JSON name comes from
        /// PropertyName after the options' naming policy is applied.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] MisfireHistoryEntryDtoPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // The array length must equal the number of descriptors filled below; a slot left
            // unfilled would stay null in the returned metadata.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[7];

            // Each descriptor's Getter casts the boxed object back to MisfireHistoryEntryDto and
            // reads the member directly. The Setter does not assign directly but calls the
            // matching __set_ helper.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.MisfireHistoryEntryDto),
                Converter = null,
                Getter = static obj => ((global::Quartz.HttpApiContract.MisfireHistoryEntryDto)obj).SchedulerInstanceId,
                Setter = static (obj, value) => __set_MisfireHistoryEntryDto_SchedulerInstanceId((global::Quartz.HttpApiContract.MisfireHistoryEntryDto)obj, value),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "SchedulerInstanceId",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.MisfireHistoryEntryDto).GetProperty("SchedulerInstanceId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            // CreatePropertyInfo combines the descriptor with the options, which supply the
            // converter because Converter is null.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            // Marking both directions non-nullable means that, when the options enforce nullable
            // annotations, a null SchedulerInstanceId is rejected on write and on read. Without
            // that setting the flags change nothing.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.MisfireHistoryEntryDto),
                Converter = null,
                Getter = static obj => ((global::Quartz.HttpApiContract.MisfireHistoryEntryDto)obj).TriggerGroup,
                Setter = static (obj, value) => __set_MisfireHistoryEntryDto_TriggerGroup((global::Quartz.HttpApiContract.MisfireHistoryEntryDto)obj, value),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "TriggerGroup",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.MisfireHistoryEntryDto).GetProperty("TriggerGroup", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            // TriggerGroup gets the same non-nullable flags as SchedulerInstanceId, so it is
            // treated the same way under enforced nullable annotations.
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.MisfireHistoryEntryDto),
                Converter = null,
                Getter = static obj => ((global::Quartz.HttpApiContract.MisfireHistoryEntryDto)obj).TriggerName,
                Setter = static (obj, value) => __set_MisfireHistoryEntryDto_TriggerName((global::Quartz.HttpApiContract.MisfireHistoryEntryDto)obj, value),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "TriggerName",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.MisfireHistoryEntryDto).GetProperty("TriggerName", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            // TriggerName is the third string with non-nullable flags; all three string members
            // share this handling.
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            // JobKey is a nested KeyDto object, so its converter comes from the options' metadata
            // for KeyDto.
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Quartz.HttpApiContract.KeyDto>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.MisfireHistoryEntryDto),
                Converter = null,
                Getter = static obj => ((global::Quartz.HttpApiContract.MisfireHistoryEntryDto)obj).JobKey,
                Setter = static (obj, value) => __set_MisfireHistoryEntryDto_JobKey((global::Quartz.HttpApiContract.MisfireHistoryEntryDto)obj, value),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "JobKey",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.MisfireHistoryEntryDto).GetProperty("JobKey", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::Quartz.HttpApiContract.KeyDto), global::System.Array.Empty<global::System.Type>(), null),
            };
            // No nullability flags are set here, unlike the three strings, so a null JobKey keeps
            // the default and is allowed. This matches IsNullable = true on its constructor
            // parameter.
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Quartz.HttpApiContract.KeyDto>(options, info3);

            // MisfiredAtUtc is a non-nullable DateTimeOffset, so a JSON null cannot be stored in
            // it.
            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.DateTimeOffset>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.MisfireHistoryEntryDto),
                Converter = null,
                Getter = static obj => ((global::Quartz.HttpApiContract.MisfireHistoryEntryDto)obj).MisfiredAtUtc,
                Setter = static (obj, value) => __set_MisfireHistoryEntryDto_MisfiredAtUtc((global::Quartz.HttpApiContract.MisfireHistoryEntryDto)obj, value),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "MisfiredAtUtc",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.MisfireHistoryEntryDto).GetProperty("MisfiredAtUtc", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.DateTimeOffset), global::System.Array.Empty<global::System.Type>(), null),
            };
            // As a value type, MisfiredAtUtc needs no nullability flags; the DateTimeOffset
            // converter alone decides what text it accepts.
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.DateTimeOffset>(options, info4);

            // ScheduledFireTimeUtc is a nullable DateTimeOffset, so a JSON null maps to no value
            // rather than failing.
            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.DateTimeOffset?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.MisfireHistoryEntryDto),
                Converter = null,
                Getter = static obj => ((global::Quartz.HttpApiContract.MisfireHistoryEntryDto)obj).ScheduledFireTimeUtc,
                Setter = static (obj, value) => __set_MisfireHistoryEntryDto_ScheduledFireTimeUtc((global::Quartz.HttpApiContract.MisfireHistoryEntryDto)obj, value),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ScheduledFireTimeUtc",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.MisfireHistoryEntryDto).GetProperty("ScheduledFireTimeUtc", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.DateTimeOffset?), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.DateTimeOffset?>(options, info5);

            // Reason is a Quartz.MisfireReason enum with Converter null. It is written the way the
            // options format enums, which is numeric unless a string enum converter is registered.
            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Quartz.MisfireReason>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.MisfireHistoryEntryDto),
                Converter = null,
                Getter = static obj => ((global::Quartz.HttpApiContract.MisfireHistoryEntryDto)obj).Reason,
                Setter = static (obj, value) => __set_MisfireHistoryEntryDto_Reason((global::Quartz.HttpApiContract.MisfireHistoryEntryDto)obj, value),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Reason",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.MisfireHistoryEntryDto).GetProperty("Reason", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::Quartz.MisfireReason), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Slot 6 is the last slot, matching the array length of 7 and Reason's constructor
            // position 6.
            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Quartz.MisfireReason>(options, info6);

            return properties;
        }

        /// <summary>
        /// Describes the seven constructor parameters used to build a MisfireHistoryEntryDto during
        /// deserialization. Position fixes the slot in the argument array. When a JSON property is
        /// absent, a parameter without a default receives default(T), and Reason receives
        /// MisfireReason.Missed. For example, an object lacking Reason and ScheduledFireTimeUtc is
        /// constructed with Missed and null.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] MisfireHistoryEntryDtoCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                // Parameter names mirror the property names, which is how the serializer pairs
                // each JSON property with its constructor argument. IsNullable is true only for
                // JobKey and ScheduledFireTimeUtc.
                Name = "SchedulerInstanceId",
                ParameterType = typeof(string),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "TriggerGroup",
                ParameterType = typeof(string),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "TriggerName",
                ParameterType = typeof(string),
                Position = 2,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "JobKey",
                ParameterType = typeof(global::Quartz.HttpApiContract.KeyDto),
                Position = 3,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = true,
            },
            new()
            {
                Name = "MisfiredAtUtc",
                ParameterType = typeof(global::System.DateTimeOffset),
                Position = 4,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "ScheduledFireTimeUtc",
                ParameterType = typeof(global::System.DateTimeOffset?),
                Position = 5,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = true,
            },
            new()
            {
                Name = "Reason",
                ParameterType = typeof(global::Quartz.MisfireReason),
                Position = 6,
                HasDefaultValue = true,
                DefaultValue = global::Quartz.MisfireReason.Missed,
                IsNullable = false,
            },
        };

        /// <summary>Metadata for type <see cref="global::System.Text.Json.Serialization.Metadata.JsonTypeInfo{T}"/>.</summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Quartz.HttpApiContract.MisfireHistoryEntryDto[]> MisfireHistoryEntryDtoArray
        {
            // Uses the cached type info when present; otherwise it asks Options for it and stores
            // the result. Two threads reading this for the first time at the same moment may each
            // call GetTypeInfo, and the later assignment replaces the earlier one.
            get => _MisfireHistoryEntryDtoArray ?? (_MisfireHistoryEntryDtoArray = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Quartz.HttpApiContract.MisfireHistoryEntryDto[]>)Options.GetTypeInfo(typeof(global::Quartz.HttpApiContract.MisfireHistoryEntryDto[])));
        }

        /// <summary>
        /// Produces metadata for MisfireHistoryEntryDto[]. Element handling comes from the options'
        /// metadata for MisfireHistoryEntryDto.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Quartz.HttpApiContract.MisfireHistoryEntryDto[]> Create_MisfireHistoryEntryDtoArray(global::System.Text.Json.JsonSerializerOptions options)
        {
            // If the options already supply a custom converter for the array type, that
            // converter's type info is used and the array metadata below is never built.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Quartz.HttpApiContract.MisfireHistoryEntryDto[]>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Quartz.HttpApiContract.MisfireHistoryEntryDto[]>? jsonTypeInfo))
            {
                // ObjectCreator and SerializeHandler are null, so the serializer builds and writes
                // the array itself, element by element.
                var info = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::Quartz.HttpApiContract.MisfireHistoryEntryDto[]>
                {
                    ObjectCreator = null,
                    SerializeHandler = null,
                    PolymorphismOptions = new global::System.Text.Json.Serialization.Metadata.JsonPolymorphismOptions(),
                    TypeClassifierFactory = null,
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateArrayInfo(options, info);
                // A null NumberHandling means the array follows whatever number handling the
                // options define.
                jsonTypeInfo.NumberHandling = null;
            }

            // This runs on both branches, so even converter-backed type info is recorded as coming
            // from this context.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>Metadata for type <see cref="global::System.Text.Json.Serialization.Metadata.JsonTypeInfo{T}"/>.</summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Quartz.HttpApiContract.OperationAppliedResponse> OperationAppliedResponse
        {
            // Same lazy fetch-and-cache pattern as MisfireHistoryEntryDtoArray, here for
            // OperationAppliedResponse.
            get => _OperationAppliedResponse ?? (_OperationAppliedResponse = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Quartz.HttpApiContract.OperationAppliedResponse>)Options.GetTypeInfo(typeof(global::Quartz.HttpApiContract.OperationAppliedResponse)));
        }

        /// <summary>
        /// Produces object metadata for OperationAppliedResponse. With ObjectCreator null,
        /// deserialization must go through its single-bool constructor.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Quartz.HttpApiContract.OperationAppliedResponse> Create_OperationAppliedResponse(global::System.Text.Json.JsonSerializerOptions options)
        {
            // A custom converter registered in the options for OperationAppliedResponse takes
            // precedence and skips building this object metadata.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Quartz.HttpApiContract.OperationAppliedResponse>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Quartz.HttpApiContract.OperationAppliedResponse>? jsonTypeInfo))
            {
                var info = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Quartz.HttpApiContract.OperationAppliedResponse>
                {
                    // ObjectCreator is null, so there is no parameterless path for creating the
                    // object.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Quartz.HttpApiContract.OperationAppliedResponse((bool)args[0]),
                    PropertyMetadataInitializer = _ => OperationAppliedResponsePropInit(options),
                    ConstructorParameterMetadataInitializer = OperationAppliedResponseCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.OperationAppliedResponse).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[] { typeof(bool) }, null),
                    SerializeHandler = null,
                    PolymorphismOptions = new global::System.Text.Json.Serialization.Metadata.JsonPolymorphismOptions(),
                    TypeClassifierFactory = null,
                };
                // CreateObjectInfo combines the creators, property and parameter initializers with
                // the options into the final metadata.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Quartz.HttpApiContract.OperationAppliedResponse>(options, info);
                // A null NumberHandling leaves number handling to the options.
                jsonTypeInfo.NumberHandling = null;
            }

            // This is set on both branches, marking the metadata, custom-converter or not, as
            // produced by this context.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Builds the one property descriptor of OperationAppliedResponse, Applied. No nullability
        /// flags are needed because bool cannot be null.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] OperationAppliedResponsePropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[1];

            // Applied is a bool, so its converter is the options' bool converter.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.OperationAppliedResponse),
                Converter = null,
                Getter = static obj => ((global::Quartz.HttpApiContract.OperationAppliedResponse)obj).Applied,
                Setter = static (obj, value) => __set_OperationAppliedResponse_Applied((global::Quartz.HttpApiContract.OperationAppliedResponse)obj, value),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Applied",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.OperationAppliedResponse).GetProperty("Applied", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
            };
            // The returned array has exactly one entry, matching the single Applied property.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info0);
            return properties;
        }

        /// <summary>
        /// Applied has no default value. A JSON object without Applied therefore constructs the
        /// response with false, the default for bool.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] OperationAppliedResponseCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Applied",
                ParameterType = typeof(bool),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
        };

        /// <summary>Metadata for type <see cref="global::System.Text.Json.Serialization.Metadata.JsonTypeInfo{T}"/>.</summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Quartz.HttpApiContract.PagedResultDto<global::Quartz.HttpApiContract.ExecutionHistoryEntryDto>> PagedResultDtoExecutionHistoryEntryDto
        {
            // Lazily fetches and caches metadata for PagedResultDto closed over
            // ExecutionHistoryEntryDto. The same GetTypeInfo-then-store pattern is used, so
            // concurrent first reads may each compute the value.
            get => _PagedResultDtoExecutionHistoryEntryDto ?? (_PagedResultDtoExecutionHistoryEntryDto = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Quartz.HttpApiContract.PagedResultDto<global::Quartz.HttpApiContract.ExecutionHistoryEntryDto>>)Options.GetTypeInfo(typeof(global::Quartz.HttpApiContract.PagedResultDto<global::Quartz.HttpApiContract.ExecutionHistoryEntryDto>)));
        }
    }
}
#pragma warning restore CS0618, CA1869, CA1872, CA1861, IL3050
