/*
 * Provides serialization metadata for several HTTP API contract types: a request that sets
 * execution limits, a response listing trigger fire times, a trigger group record and arrays of
 * it, and the constructor parameters of a thread pool record. Each public typed property resolves
 * its JsonTypeInfo through Options.GetTypeInfo on first read and caches it in a backing field. A
 * matching Create_ method builds object metadata from a property initializer and a
 * constructor-parameter initializer. Object instances are created only through parameterized
 * constructors, so each CtorParamInit Position must match the args index cast in
 * ObjectWithParameterizedConstructorCreator. A converter registered on the options at runtime
 * replaces the built metadata.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Quartz.HttpApiContract
{
    ///<summary>
    /// Source-generated System.Text.Json context for the Quartz HTTP API
    /// transport contract.
    ///</summary>
    internal sealed partial class HttpApiJsonContext : JsonSerializerContext
    {
        /// <summary>
        /// Describes the two SchedulerThreadPoolDto constructor parameters in argument order, so
        /// Position 0 and 1 are the indices into the args array a parameterized creator receives.
        /// Neither entry declares a default, so under default options a value missing from the JSON
        /// arrives as null for Type and 0 for Size.
        /// </summary>
        private static JsonParameterInfoValues[] SchedulerThreadPoolDtoCtorParamInit() => new JsonParameterInfoValues[]
        {
            new JsonParameterInfoValues
            {
                // The serializer pairs each constructor parameter with property metadata by name
                // and throws if a parameter matches no property, so renaming the parameter without
                // the property breaks deserialization.
                Name = "Type",
                ParameterType = typeof(string),
                Position = 0,
            },
            new JsonParameterInfoValues
            {
                Name = "Size",
                ParameterType = typeof(int),
                Position = 1,
            },
        };

        /// <summary>
        /// The ??= stores the first Options.GetTypeInfo result in the backing field, so later reads
        /// skip the lookup; the cast relies on the resolver returning the generic JsonTypeInfo for
        /// the requested type.
        /// </summary>
        public JsonTypeInfo<global::Quartz.HttpApiContract.SetExecutionLimitsRequest> SetExecutionLimitsRequest
        {
            get => _SetExecutionLimitsRequest ??= (JsonTypeInfo<global::Quartz.HttpApiContract.SetExecutionLimitsRequest>)Options.GetTypeInfo(typeof(global::Quartz.HttpApiContract.SetExecutionLimitsRequest));
        }
        private JsonTypeInfo<global::Quartz.HttpApiContract.SetExecutionLimitsRequest> Create_SetExecutionLimitsRequest(JsonSerializerOptions options)
        {
            // When the options hold a converter for SetExecutionLimitsRequest added at runtime,
            // that converter-backed metadata is kept and the object description below is never
            // built.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Quartz.HttpApiContract.SetExecutionLimitsRequest>(options, out JsonTypeInfo<global::Quartz.HttpApiContract.SetExecutionLimitsRequest> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::Quartz.HttpApiContract.SetExecutionLimitsRequest> objectInfo = new JsonObjectInfoValues<global::Quartz.HttpApiContract.SetExecutionLimitsRequest>
                {
                    // With no parameterless creator, instances come only from the two-argument
                    // constructor: args[0] is cast to the dictionary and args[1] to bool, matching
                    // Positions 0 and 1 in SetExecutionLimitsRequestCtorParamInit.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Quartz.HttpApiContract.SetExecutionLimitsRequest((global::System.Collections.Generic.Dictionary<string, global::Quartz.HttpApiContract.ExecutionLimitDto>)args[0], (bool)args[1]),
                    PropertyMetadataInitializer = _ => SetExecutionLimitsRequestPropInit(options),
                    ConstructorParameterMetadataInitializer = SetExecutionLimitsRequestCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.SetExecutionLimitsRequest).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(global::System.Collections.Generic.Dictionary<string, global::Quartz.HttpApiContract.ExecutionLimitDto>), typeof(bool) }, null),
                    SerializeHandler = null,
                    PolymorphismOptions = new JsonPolymorphismOptions(),
                    TypeClassifierFactory = null,
                };

                // Turns the description into concrete metadata for these options; resetting
                // NumberHandling to default keeps numbers read and written as JSON numbers rather
                // than quoted strings.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::Quartz.HttpApiContract.SetExecutionLimitsRequest>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default;
            }

            // Set on both branches, so even converter-backed metadata is marked as coming from
            // this context.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static JsonPropertyInfo[] SetExecutionLimitsRequestPropInit(JsonSerializerOptions options)
        {
            // Sized for exactly the two properties filled below; adding a property to the contract
            // requires growing this array.
            JsonPropertyInfo[] properties = new JsonPropertyInfo[2];

            var info0 = new JsonPropertyInfoValues<global::System.Collections.Generic.Dictionary<string, global::Quartz.HttpApiContract.ExecutionLimitDto>>
            {
                // PropertyName holds the CLR name, and since JsonPropertyName is null the JSON key
                // is derived from it through the options' naming policy, if any.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.SetExecutionLimitsRequest),
                Converter = null,
                Getter = static obj => ((global::Quartz.HttpApiContract.SetExecutionLimitsRequest)obj).Limits,
                Setter = static (obj, value) => __set_SetExecutionLimitsRequest_Limits((global::Quartz.HttpApiContract.SetExecutionLimitsRequest)obj, value),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Limits",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.SetExecutionLimitsRequest).GetProperty("Limits", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Collections.Generic.Dictionary<string, global::Quartz.HttpApiContract.ExecutionLimitDto>), global::System.Array.Empty<Type>(), null),
            };

            // No nullability flags are set on Limits afterwards, unlike FireTimesUtc and Name,
            // which fits the constructor parameter being marked nullable.
            properties[0] = JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.Dictionary<string, global::Quartz.HttpApiContract.ExecutionLimitDto>>(options, info0);
            
            var info1 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.SetExecutionLimitsRequest),
                Converter = null,
                Getter = static obj => ((global::Quartz.HttpApiContract.SetExecutionLimitsRequest)obj).UseTriggerGroupWhenUnset,
                Setter = static (obj, value) => __set_SetExecutionLimitsRequest_UseTriggerGroupWhenUnset((global::Quartz.HttpApiContract.SetExecutionLimitsRequest)obj, value),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "UseTriggerGroupWhenUnset",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.SetExecutionLimitsRequest).GetProperty("UseTriggerGroupWhenUnset", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(bool), global::System.Array.Empty<Type>(), null),
            };
            // The bool property has no null state to guard, so it needs no nullability flags.
            properties[1] = JsonMetadataServices.CreatePropertyInfo<bool>(options, info1);
            
            return properties;
        }

        /// <summary>
        /// Because UseTriggerGroupWhenUnset declares a default, JSON that omits it still
        /// deserializes: {"Limits":{}} produces an empty dictionary and false.
        /// </summary>
        private static JsonParameterInfoValues[] SetExecutionLimitsRequestCtorParamInit() => new JsonParameterInfoValues[]
        {
            new JsonParameterInfoValues
            {
                // IsNullable true lets a JSON null for Limits reach the constructor even when the
                // options enforce nullable annotations.
                Name = "Limits",
                ParameterType = typeof(global::System.Collections.Generic.Dictionary<string, global::Quartz.HttpApiContract.ExecutionLimitDto>),
                Position = 0,
                IsNullable = true
            },
            new JsonParameterInfoValues
            {
                Name = "UseTriggerGroupWhenUnset",
                ParameterType = typeof(bool),
                Position = 1,
                DefaultValue = false,
                HasDefaultValue = true,
            },
        };

        public JsonTypeInfo<global::Quartz.HttpApiContract.TriggerFireTimesResponse> TriggerFireTimesResponse
        {
            // Same lazy caching as SetExecutionLimitsRequest, so the metadata is resolved once for
            // each context instance.
            get => _TriggerFireTimesResponse ??= (JsonTypeInfo<global::Quartz.HttpApiContract.TriggerFireTimesResponse>)Options.GetTypeInfo(typeof(global::Quartz.HttpApiContract.TriggerFireTimesResponse));
        }
        private JsonTypeInfo<global::Quartz.HttpApiContract.TriggerFireTimesResponse> Create_TriggerFireTimesResponse(JsonSerializerOptions options)
        {
            // A runtime converter for TriggerFireTimesResponse short-circuits the object metadata
            // below.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Quartz.HttpApiContract.TriggerFireTimesResponse>(options, out JsonTypeInfo<global::Quartz.HttpApiContract.TriggerFireTimesResponse> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::Quartz.HttpApiContract.TriggerFireTimesResponse> objectInfo = new JsonObjectInfoValues<global::Quartz.HttpApiContract.TriggerFireTimesResponse>
                {
                    // The response is built only through its single-argument constructor, with
                    // args[0] cast to a DateTimeOffset array.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Quartz.HttpApiContract.TriggerFireTimesResponse((global::System.DateTimeOffset[])args[0]),
                    PropertyMetadataInitializer = _ => TriggerFireTimesResponsePropInit(options),
                    ConstructorParameterMetadataInitializer = TriggerFireTimesResponseCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.TriggerFireTimesResponse).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(global::System.DateTimeOffset[]) }, null),
                    SerializeHandler = null,
                    PolymorphismOptions = new JsonPolymorphismOptions(),
                    TypeClassifierFactory = null,
                };

                // NumberHandling is reset after creation because the metadata is built first and
                // only then adjusted.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::Quartz.HttpApiContract.TriggerFireTimesResponse>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default;
            }

            // Marks the metadata as originating from this context whichever branch produced it.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static JsonPropertyInfo[] TriggerFireTimesResponsePropInit(JsonSerializerOptions options)
        {
            // One slot for the single FireTimesUtc property.
            JsonPropertyInfo[] properties = new JsonPropertyInfo[1];
            
            // The element type is DateTimeOffset, so each fire time is handled by the serializer's
            // built-in DateTimeOffset handling for these options.
            var info0 = new JsonPropertyInfoValues<global::System.DateTimeOffset[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.TriggerFireTimesResponse),
                Converter = null,
                Getter = static obj => ((global::Quartz.HttpApiContract.TriggerFireTimesResponse)obj).FireTimesUtc,
                Setter = static (obj, value) => __set_TriggerFireTimesResponse_FireTimesUtc((global::Quartz.HttpApiContract.TriggerFireTimesResponse)obj, value),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "FireTimesUtc",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.TriggerFireTimesResponse).GetProperty("FireTimesUtc", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.DateTimeOffset[]), global::System.Array.Empty<Type>(), null),
            };

            // The property info must exist before its nullability flags can be changed, so the two
            // assignments follow creation.
            properties[0] = JsonMetadataServices.CreatePropertyInfo<global::System.DateTimeOffset[]>(options, info0);
            // Marking both directions non-nullable means that, when the options respect nullable
            // annotations, writing a null FireTimesUtc or reading a JSON null into it is rejected
            // instead of passing silently.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            return properties;
        }

        /// <summary>
        /// No IsNullable and no default here, so the constructor parameter carries the same
        /// non-null expectation as the property.
        /// </summary>
        private static JsonParameterInfoValues[] TriggerFireTimesResponseCtorParamInit() => new JsonParameterInfoValues[]
        {
            new JsonParameterInfoValues
            {
                Name = "FireTimesUtc",
                ParameterType = typeof(global::System.DateTimeOffset[]),
                Position = 0,
            }
        };

        public JsonTypeInfo<global::Quartz.HttpApiContract.TriggerGroupDto> TriggerGroupDto
        {
            // Cached on first access through Options.GetTypeInfo, like the other typed properties
            // in this context.
            get => _TriggerGroupDto ??= (JsonTypeInfo<global::Quartz.HttpApiContract.TriggerGroupDto>)Options.GetTypeInfo(typeof(global::Quartz.HttpApiContract.TriggerGroupDto));
        }
        private JsonTypeInfo<global::Quartz.HttpApiContract.TriggerGroupDto> Create_TriggerGroupDto(JsonSerializerOptions options)
        {
            // A runtime converter for TriggerGroupDto takes precedence and the object metadata is
            // skipped.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Quartz.HttpApiContract.TriggerGroupDto>(options, out JsonTypeInfo<global::Quartz.HttpApiContract.TriggerGroupDto> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::Quartz.HttpApiContract.TriggerGroupDto> objectInfo = new JsonObjectInfoValues<global::Quartz.HttpApiContract.TriggerGroupDto>
                {
                    // Instances come only from the (string, bool) constructor, with args[0] as
                    // Name and args[1] as Paused, matching the parameter Positions in
                    // TriggerGroupDtoCtorParamInit.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Quartz.HttpApiContract.TriggerGroupDto((string)args[0], (bool)args[1]),
                    PropertyMetadataInitializer = _ => TriggerGroupDtoPropInit(options),
                    ConstructorParameterMetadataInitializer = TriggerGroupDtoCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.TriggerGroupDto).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(string), typeof(bool) }, null),
                    SerializeHandler = null,
                    PolymorphismOptions = new JsonPolymorphismOptions(),
                    TypeClassifierFactory = null,
                };

                // NumberHandling stays default, so Paused and any numbers keep their ordinary JSON
                // forms.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::Quartz.HttpApiContract.TriggerGroupDto>(options, objectInfo);
                jsonTypeInfo.NumberHandling = default;
            }

            // Stamped on both branches so the metadata reports this context as its resolver.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static JsonPropertyInfo[] TriggerGroupDtoPropInit(JsonSerializerOptions options)
        {
            // Two slots, for Name and Paused, filled in that order.
            JsonPropertyInfo[] properties = new JsonPropertyInfo[2];
            
            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.TriggerGroupDto),
                Converter = null,
                Getter = static obj => ((global::Quartz.HttpApiContract.TriggerGroupDto)obj).Name,
                Setter = static (obj, value) => __set_TriggerGroupDto_Name((global::Quartz.HttpApiContract.TriggerGroupDto)obj, value),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Name",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.TriggerGroupDto).GetProperty("Name", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<Type>(), null),
            };

            // Name is created first so its nullability flags can be set on the resulting property
            // info.
            properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            // Name is declared non-null in both directions, so with nullable annotations enforced
            // a null group name is refused on write and on read.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            
            var info1 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.TriggerGroupDto),
                Converter = null,
                Getter = static obj => ((global::Quartz.HttpApiContract.TriggerGroupDto)obj).Paused,
                Setter = static (obj, value) => __set_TriggerGroupDto_Paused((global::Quartz.HttpApiContract.TriggerGroupDto)obj, value),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Paused",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.TriggerGroupDto).GetProperty("Paused", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(bool), global::System.Array.Empty<Type>(), null),
            };
            // Paused is a bool and needs no nullability adjustment.
            properties[1] = JsonMetadataServices.CreatePropertyInfo<bool>(options, info1);
            
            return properties;
        }

        /// <summary>
        /// No defaults are declared, so under default options a missing Name arrives as null and a
        /// missing Paused as false.
        /// </summary>
        private static JsonParameterInfoValues[] TriggerGroupDtoCtorParamInit() => new JsonParameterInfoValues[]
        {
            new JsonParameterInfoValues
            {
                Name = "Name",
                ParameterType = typeof(string),
                Position = 0,
            },
            new JsonParameterInfoValues
            {
                Name = "Paused",
                ParameterType = typeof(bool),
                Position = 1,
            },
        };
        /// <summary>
        /// Array metadata is cached on first read like the object metadata, and depends on the
        /// element metadata for TriggerGroupDto when serializing items.
        /// </summary>
        public JsonTypeInfo<global::Quartz.HttpApiContract.TriggerGroupDto[]> TriggerGroupDtoArray
        {
            get => _TriggerGroupDtoArray ??= (JsonTypeInfo<global::Quartz.HttpApiContract.TriggerGroupDto[]>)Options.GetTypeInfo(typeof(global::Quartz.HttpApiContract.TriggerGroupDto[]));
        }
        /// <summary>
        /// Builds metadata for an array of TriggerGroupDto rather than for an object, so there are
        /// no property or constructor initializers.
        /// </summary>
        private JsonTypeInfo<global::Quartz.HttpApiContract.TriggerGroupDto[]> Create_TriggerGroupDtoArray(JsonSerializerOptions options)
        {
            // A runtime converter registered for the array type itself replaces the collection
            // metadata.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Quartz.HttpApiContract.TriggerGroupDto[]>(options, out JsonTypeInfo<global::Quartz.HttpApiContract.TriggerGroupDto[]> jsonTypeInfo))
            {
                JsonCollectionInfoValues<global::Quartz.HttpApiContract.TriggerGroupDto[]> collectionInfo = new JsonCollectionInfoValues<global::Quartz.HttpApiContract.TriggerGroupDto[]>
                {
                    // No creator is supplied because the array converter builds the result from
                    // the elements it reads.
                    ObjectCreator = null,
                    SerializeHandler = null,
                    PolymorphismOptions = new JsonPolymorphismOptions(),
                    TypeClassifierFactory = null
                };

                // CreateArrayInfo is given the element type, and each element is handled through
                // the TriggerGroupDto metadata for the same options.
                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo<global::Quartz.HttpApiContract.TriggerGroupDto>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = default;
            }

            // Marks the array metadata as coming from this context, as with the object types.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Resolves and caches the TriggerHeaderDto metadata on first read through
        /// Options.GetTypeInfo, like the other typed properties.
        /// </summary>
        public JsonTypeInfo<global::Quartz.HttpApiContract.TriggerHeaderDto> TriggerHeaderDto
        {
            get => _TriggerHeaderDto ??= (JsonTypeInfo<global::Quartz.HttpApiContract.TriggerHeaderDto>)Options.GetTypeInfo(typeof(global::Quartz.HttpApiContract.TriggerHeaderDto));
        }
    }
}
