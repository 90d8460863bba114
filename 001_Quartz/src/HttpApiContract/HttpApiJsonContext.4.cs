/*
 * Supplies System.Text.Json source-generated metadata for several HTTP API contract types: arrays
 * of job run statuses, key DTOs and their arrays, misfire count responses and misfire history
 * entries. Each public property fetches a JsonTypeInfo from Options.GetTypeInfo on first access
 * and caches it in a backing field. Each Create_ method first lets a converter registered at
 * runtime in the options take over; otherwise it builds array or object metadata. Object metadata
 * combines a property initializer (getters, setters, names) with a constructor-parameter
 * initializer. Deserialization goes through a parameterized constructor whose argument slots
 * follow the Position values of those parameter descriptors.
 */
using System;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

#nullable enable annotations
#nullable disable warnings

// Suppress warnings about [Obsolete] member usage in generated code.
#pragma warning disable CS0612, CS0618

namespace Quartz.HttpApiContract
{
    internal sealed partial class HttpApiJsonContext : JsonSerializerContext
    {

        /// <summary>
        /// Describes the fourteen constructor parameters of JobRunStatusDto in constructor order,
        /// Position 0 through 13. The order must match the argument indexes the constructor
        /// delegate reads, or values would land in the wrong parameters or fail their casts.
        /// IsNullable is true only for the string and Nullable&lt;DateTimeOffset&gt; parameters. It
        /// is false for the KeyDto, DateTimeOffset, JobRunResult, TimeSpan, int and long
        /// parameters. None declares a default value.
        /// </summary>
        private static JsonParameterInfoValues[] JobRunStatusDtoCtorParamInit() => new JsonParameterInfoValues[]
        {
            new()
            {
                // Name must equal the constructor parameter name, because the serializer binds an
                // incoming JSON property to a parameter by this name under the options' matching
                // rules.
                Name = "Job",
                ParameterType = typeof(global::Quartz.HttpApiContract.KeyDto),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "LastFiredAtUtc",
                ParameterType = typeof(global::System.DateTimeOffset),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "LastResult",
                ParameterType = typeof(global::Quartz.HttpApiContract.JobRunResult),
                Position = 2,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "LastDuration",
                ParameterType = typeof(global::System.TimeSpan),
                Position = 3,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "LastSchedulerInstanceId",
                ParameterType = typeof(string),
                Position = 4,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = true,
            },
            new()
            {
                Name = "LastEntryId",
                ParameterType = typeof(string),
                Position = 5,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = true,
            },
            new()
            {
                Name = "LastSummary",
                ParameterType = typeof(string),
                Position = 6,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = true,
            },
            new()
            {
                Name = "LastSucceededAtUtc",
                ParameterType = typeof(global::System.Nullable<global::System.DateTimeOffset>),
                Position = 7,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = true,
            },
            new()
            {
                Name = "LastFailedAtUtc",
                ParameterType = typeof(global::System.Nullable<global::System.DateTimeOffset>),
                Position = 8,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = true,
            },
            new()
            {
                Name = "LastFailureMessage",
                ParameterType = typeof(string),
                Position = 9,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = true,
            },
            new()
            {
                Name = "ConsecutiveFailures",
                ParameterType = typeof(int),
                Position = 10,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "RunCount",
                ParameterType = typeof(long),
                Position = 11,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "FailureCount",
                ParameterType = typeof(long),
                Position = 12,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "FirstFiredAtUtc",
                ParameterType = typeof(global::System.DateTimeOffset),
                Position = 13,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
        };

        /// <summary>
        /// Defines the source generated JSON serialization contract for the array <see cref="global::Quartz.HttpApiContract.JobRunStatusDto"/>.
        /// </summary>
        public JsonTypeInfo<global::Quartz.HttpApiContract.JobRunStatusDto[]> JobRunStatusDtoArray
        {
            // The ?? assignment fetches the metadata once and returns the cached instance
            // afterward. The cast assumes the resolver hands back the generic JsonTypeInfo for
            // exactly JobRunStatusDto[].
            get => _JobRunStatusDtoArray ?? (_JobRunStatusDtoArray = (JsonTypeInfo<global::Quartz.HttpApiContract.JobRunStatusDto[]>)Options.GetTypeInfo(typeof(global::Quartz.HttpApiContract.JobRunStatusDto[])));
        }

        /// <summary>
        /// Builds the metadata for JobRunStatusDto[]; the element contract is not built here but
        /// looked up from the options when the array is processed.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Quartz.HttpApiContract.JobRunStatusDto[]> Create_JobRunStatusDtoArray(JsonSerializerOptions options)
        {
            // When the options carry a custom converter for this type, this helper returns
            // metadata wrapping that converter and the generated array description below is
            // skipped.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Quartz.HttpApiContract.JobRunStatusDto[]>(options, out JsonTypeInfo<global::Quartz.HttpApiContract.JobRunStatusDto[]> jsonTypeInfo))
            {
                // No ObjectCreator is needed because the array converter builds the array from the
                // elements it reads. A null SerializeHandler means no fast-path writer, so writing
                // goes through the metadata. The empty PolymorphismOptions declares no derived
                // types.
                JsonCollectionInfoValues<global::Quartz.HttpApiContract.JobRunStatusDto[]> collectionInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = null,
                    PolymorphismOptions = new global::System.Text.Json.Serialization.Metadata.JsonPolymorphismOptions()
                    {
                    },
                    TypeClassifierFactory = null,
                };

                // CreateArrayInfo takes the element type, not the array type, as its generic
                // argument.
                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo<global::Quartz.HttpApiContract.JobRunStatusDto>(options, collectionInfo);
                // A null NumberHandling leaves number handling to the options-level setting rather
                // than overriding it for this type.
                jsonTypeInfo.NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?);
            }
            // Set on both branches, so even metadata produced for a runtime converter is tagged as
            // coming from this context.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Metadata for type <see cref="global::Quartz.HttpApiContract.KeyDto"/>.
        /// </summary>
        public JsonTypeInfo<global::Quartz.HttpApiContract.KeyDto> KeyDto
        {
            // Same lazy fetch-and-cache pattern as the other properties, here for the single
            // KeyDto contract.
            get => _KeyDto ?? (_KeyDto = (JsonTypeInfo<global::Quartz.HttpApiContract.KeyDto>)Options.GetTypeInfo(typeof(global::Quartz.HttpApiContract.KeyDto)));
        }

        /// <summary>
        /// Builds object metadata for KeyDto, which is created only through its two-string
        /// constructor.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Quartz.HttpApiContract.KeyDto> Create_KeyDto(JsonSerializerOptions options)
        {
            // A converter registered for KeyDto in the options replaces the generated contract and
            // the block below.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Quartz.HttpApiContract.KeyDto>(options, out JsonTypeInfo<global::Quartz.HttpApiContract.KeyDto> jsonTypeInfo))
            {
                // With ObjectCreator null, the deserializer gathers values and then calls the
                // parameterized creator, where args[0] is Name and args[1] is Group per
                // KeyDtoCtorParamInit. The property initializer ignores its argument and uses the
                // captured options. The constructor lookup by reflection, matching (string,
                // string), is used for reading attributes, not for creating instances.
                JsonObjectInfoValues<global::Quartz.HttpApiContract.KeyDto> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Quartz.HttpApiContract.KeyDto((string)args[0], (string)args[1]),
                    PropertyMetadataInitializer = _ => KeyDtoPropInit(options),
                    ConstructorParameterMetadataInitializer = KeyDtoCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.KeyDto).GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, [typeof(string), typeof(string)], null),
                    SerializeHandler = null,
                    PolymorphismOptions = new global::System.Text.Json.Serialization.Metadata.JsonPolymorphismOptions()
                    {
                    },
                    TypeClassifierFactory = null,
                };

                // Combines the object description with the given options into the final KeyDto
                // metadata.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::Quartz.HttpApiContract.KeyDto>(options, objectInfo);
                // Null keeps the options-wide number handling.
                jsonTypeInfo.NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?);
            }
            // Tags the result with this context as its source resolver.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Returns the two KeyDto properties in a fixed order, Name at index 0 and Group at index
        /// 1.
        /// </summary>
        private static JsonPropertyInfo[] KeyDtoPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[2];

            // Name is read through a direct cast-and-get and written through __set_KeyDto_Name;
            // the null-forgiving value! only silences the nullable warning. With JsonPropertyName
            // null, the JSON name is PropertyName run through the options' naming policy.
            var info0 = new JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.KeyDto),
                Converter = null,
                Getter = static obj => ((global::Quartz.HttpApiContract.KeyDto)obj).Name,
                Setter = static (obj, value) => __set_KeyDto_Name((global::Quartz.HttpApiContract.KeyDto)obj, value!),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "Name",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.KeyDto).GetProperty("Name", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(string), [], null),
            };
            // CreatePropertyInfo binds the descriptor to the options, producing the runtime
            // property metadata stored at slot 0.
            properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            // Marking both directions non-nullable lets the serializer reject a null Name when the
            // options enforce nullable annotations; otherwise these flags have no effect.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            // Same shape as the Name entry, but for Group, written through __set_KeyDto_Group.
            var info1 = new JsonPropertyInfoValues<string>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.KeyDto),
                Converter = null,
                Getter = static obj => ((global::Quartz.HttpApiContract.KeyDto)obj).Group,
                Setter = static (obj, value) => __set_KeyDto_Group((global::Quartz.HttpApiContract.KeyDto)obj, value!),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "Group",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.KeyDto).GetProperty("Group", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(string), [], null),
            };
            // Fills slot 1; the array has exactly two slots, so a third property would need a
            // larger allocation.
            properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            // As with Name, Group is declared non-nullable for reading and writing.
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            // Both slots are filled at this point, so no null entries reach the serializer.
            return properties;
        }

        /// <summary>
        /// Lists the two KeyDto constructor parameters. Name at Position 0 and Group at Position 1
        /// line up with the (string)args[0] and (string)args[1] casts in the constructor delegate.
        /// </summary>
        private static JsonParameterInfoValues[] KeyDtoCtorParamInit() => new JsonParameterInfoValues[]
        {
            new()
            {
                // Both parameters are non-nullable strings with no default value.
                Name = "Name",
                ParameterType = typeof(string),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "Group",
                ParameterType = typeof(string),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
        };

        /// <summary>
        /// Defines the source generated JSON serialization contract for the array <see cref="global::Quartz.HttpApiContract.KeyDto"/>.
        /// </summary>
        public JsonTypeInfo<global::Quartz.HttpApiContract.KeyDto[]> KeyDtoArray
        {
            // Lazily fetches and caches the contract for KeyDto[].
            get => _KeyDtoArray ?? (_KeyDtoArray = (JsonTypeInfo<global::Quartz.HttpApiContract.KeyDto[]>)Options.GetTypeInfo(typeof(global::Quartz.HttpApiContract.KeyDto[])));
        }

        /// <summary>
        /// Array metadata for KeyDto[], built the same way as the JobRunStatusDto[] contract.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Quartz.HttpApiContract.KeyDto[]> Create_KeyDtoArray(JsonSerializerOptions options)
        {
            // A converter registered for KeyDto[] takes precedence over the generated array
            // contract.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Quartz.HttpApiContract.KeyDto[]>(options, out JsonTypeInfo<global::Quartz.HttpApiContract.KeyDto[]> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::Quartz.HttpApiContract.KeyDto[]> collectionInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = null,
                    PolymorphismOptions = new global::System.Text.Json.Serialization.Metadata.JsonPolymorphismOptions()
                    {
                    },
                    TypeClassifierFactory = null,
                };

                // The element type KeyDto supplies the per-item contract when the array is read or
                // written.
                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo<global::Quartz.HttpApiContract.KeyDto>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?);
            }
            // Tags the array metadata with this context.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Metadata for type <see cref="global::Quartz.HttpApiContract.MisfireCountResponse"/>.
        /// </summary>
        public JsonTypeInfo<global::Quartz.HttpApiContract.MisfireCountResponse> MisfireCountResponse
        {
            // Lazily fetches and caches the MisfireCountResponse contract.
            get => _MisfireCountResponse ?? (_MisfireCountResponse = (JsonTypeInfo<global::Quartz.HttpApiContract.MisfireCountResponse>)Options.GetTypeInfo(typeof(global::Quartz.HttpApiContract.MisfireCountResponse)));
        }

        /// <summary>
        /// Builds object metadata for MisfireCountResponse, a type created through its single int
        /// constructor.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Quartz.HttpApiContract.MisfireCountResponse> Create_MisfireCountResponse(JsonSerializerOptions options)
        {
            // A runtime converter for MisfireCountResponse in the options replaces the generated
            // description.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Quartz.HttpApiContract.MisfireCountResponse>(options, out JsonTypeInfo<global::Quartz.HttpApiContract.MisfireCountResponse> jsonTypeInfo))
            {
                // The creator unboxes args[0] with (int), so the value collected for the Count
                // parameter must be a boxed int. The constructor lookup by reflection matches a
                // single int parameter and is used only to read attributes.
                JsonObjectInfoValues<global::Quartz.HttpApiContract.MisfireCountResponse> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Quartz.HttpApiContract.MisfireCountResponse((int)args[0]),
                    PropertyMetadataInitializer = _ => MisfireCountResponsePropInit(options),
                    ConstructorParameterMetadataInitializer = MisfireCountResponseCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.MisfireCountResponse).GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, [typeof(int)], null),
                    SerializeHandler = null,
                    PolymorphismOptions = new global::System.Text.Json.Serialization.Metadata.JsonPolymorphismOptions()
                    {
                    },
                    TypeClassifierFactory = null,
                };

                // Produces the runtime metadata from the description and options.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::Quartz.HttpApiContract.MisfireCountResponse>(options, objectInfo);
                // Null leaves number handling to the options.
                jsonTypeInfo.NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?);
            }
            // Tags the metadata with this context.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Returns the single Count property. Being an int, it cannot hold null, so no nullability
        /// flags are set on it.
        /// </summary>
        private static JsonPropertyInfo[] MisfireCountResponsePropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[1];

            var info0 = new JsonPropertyInfoValues<int>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.MisfireCountResponse),
                Converter = null,
                Getter = static obj => ((global::Quartz.HttpApiContract.MisfireCountResponse)obj).Count,
                Setter = static (obj, value) => __set_MisfireCountResponse_Count((global::Quartz.HttpApiContract.MisfireCountResponse)obj, value!),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "Count",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.MisfireCountResponse).GetProperty("Count", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(int), [], null),
            };
            // Slot 0 is the only slot and is always filled before return.
            properties[0] = JsonMetadataServices.CreatePropertyInfo<int>(options, info0);

            return properties;
        }

        /// <summary>
        /// One parameter, Count at Position 0, matching the args[0] the constructor delegate reads.
        /// </summary>
        private static JsonParameterInfoValues[] MisfireCountResponseCtorParamInit() => new JsonParameterInfoValues[]
        {
            new()
            {
                // Non-nullable with no default value; the name must match the constructor
                // parameter for binding.
                Name = "Count",
                ParameterType = typeof(int),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
        };

        /// <summary>
        /// Metadata for type <see cref="global::Quartz.HttpApiContract.MisfireHistoryEntryDto"/>.
        /// </summary>
        public JsonTypeInfo<global::Quartz.HttpApiContract.MisfireHistoryEntryDto> MisfireHistoryEntryDto
        {
            // Lazily fetches and caches the MisfireHistoryEntryDto contract.
            get => _MisfireHistoryEntryDto ?? (_MisfireHistoryEntryDto = (JsonTypeInfo<global::Quartz.HttpApiContract.MisfireHistoryEntryDto>)Options.GetTypeInfo(typeof(global::Quartz.HttpApiContract.MisfireHistoryEntryDto)));
        }

        /// <summary>
        /// Builds object metadata for MisfireHistoryEntryDto, which has a seven-argument
        /// constructor.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Quartz.HttpApiContract.MisfireHistoryEntryDto> Create_MisfireHistoryEntryDto(JsonSerializerOptions options)
        {
            // A runtime converter for this type overrides the generated contract.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Quartz.HttpApiContract.MisfireHistoryEntryDto>(options, out JsonTypeInfo<global::Quartz.HttpApiContract.MisfireHistoryEntryDto> jsonTypeInfo))
            {
                // The creator casts args[0] through args[6] as three strings, a KeyDto, a
                // DateTimeOffset, a Nullable<DateTimeOffset> and a MisfireReason. A boxed null in
                // args[5] becomes a Nullable with no value, while args[4] and args[6] must hold
                // boxed values of exactly those types. The KeyDto in args[3] is read with the
                // KeyDto contract.
                JsonObjectInfoValues<global::Quartz.HttpApiContract.MisfireHistoryEntryDto> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Quartz.HttpApiContract.MisfireHistoryEntryDto((string)args[0], (string)args[1], (string)args[2], (global::Quartz.HttpApiContract.KeyDto)args[3], (global::System.DateTimeOffset)args[4], (global::System.Nullable<global::System.DateTimeOffset>)args[5], (global::Quartz.HttpApiContract.MisfireReason)args[6]),
                    PropertyMetadataInitializer = _ => MisfireHistoryEntryDtoPropInit(options),
                    ConstructorParameterMetadataInitializer = MisfireHistoryEntryDtoCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.MisfireHistoryEntryDto).GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, [typeof(string), typeof(string), typeof(string), typeof(global::Quartz.HttpApiContract.KeyDto), typeof(global::System.DateTimeOffset), typeof(global::System.Nullable<global::System.DateTimeOffset>), typeof(global::Quartz.HttpApiContract.MisfireReason)], null),
                    SerializeHandler = null,
                    PolymorphismOptions = new global::System.Text.Json.Serialization.Metadata.JsonPolymorphismOptions()
                    {
                    },
                    TypeClassifierFactory = null,
                };

                // Combines the seven-parameter description with the options into runtime metadata.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::Quartz.HttpApiContract.MisfireHistoryEntryDto>(options, objectInfo);
                // Null keeps the options-wide number handling for this type.
                jsonTypeInfo.NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?);
            }
            // Tags the result with this context, as every Create_ method does before returning.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
