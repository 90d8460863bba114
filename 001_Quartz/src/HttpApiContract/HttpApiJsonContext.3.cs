/*
 * Supplies System.Text.Json serialization metadata for three contract types: the property and
 * constructor-parameter descriptions of ExecutionStatisticsDto, and the cached type-info accessors
 * and factories for ExistsResponse and FireInstanceDto. Each public type-info property caches its
 * first result from Options.GetTypeInfo in a field. Each Create_ method builds an object
 * description that constructs instances through a parameterized constructor. It hands the
 * serializer callbacks (the PropInit and CtorParamInit methods) so that property and parameter
 * metadata is built only when first needed. The argument indexes used by each creator lambda must
 * stay in step with the Position values in the matching CtorParamInit array.
 */
#pragma warning disable

namespace Quartz.HttpApiContract
{
    using System.Text.Json.Serialization;
    using System;
    using System.Reflection;
    using System.Text.Json.Serialization.Metadata;
    partial class HttpApiJsonContext
    {
        /// <summary>
        /// Builds one property descriptor each for BucketSize, Buckets and Truncated, using the
        /// options passed in. The array is sized to exactly three, so adding a property means
        /// growing the array and filling the new slot, or a null entry is returned.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ExecutionStatisticsDtoPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[3];

            // Converter is null here and on the other properties, so the TimeSpan converter is
            // taken from the options rather than fixed in this metadata.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.TimeSpan>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.ExecutionStatisticsDto),
                Converter = null,
                Getter = static (obj) => ((global::Quartz.HttpApiContract.ExecutionStatisticsDto)obj).BucketSize,
                Setter = static (obj, value) => __set_ExecutionStatisticsDto_BucketSize((global::Quartz.HttpApiContract.ExecutionStatisticsDto)obj, value),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "BucketSize",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.ExecutionStatisticsDto).GetProperty("BucketSize", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(global::System.TimeSpan), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.TimeSpan>(options, info0);

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Quartz.HttpApiContract.ExecutionStatisticsBucketDto[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.ExecutionStatisticsDto),
                Converter = null,
                Getter = static (obj) => ((global::Quartz.HttpApiContract.ExecutionStatisticsDto)obj).Buckets,
                Setter = static (obj, value) => __set_ExecutionStatisticsDto_Buckets((global::Quartz.HttpApiContract.ExecutionStatisticsDto)obj, value),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Buckets",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.ExecutionStatisticsDto).GetProperty("Buckets", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(global::Quartz.HttpApiContract.ExecutionStatisticsBucketDto[]), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Quartz.HttpApiContract.ExecutionStatisticsBucketDto[]>(options, info1);
            // Marking Buckets as non-nullable for both reading and writing lets the serializer
            // reject a JSON null for this array when the options enforce nullable annotations;
            // without that option these flags have no effect.
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Boolean>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.ExecutionStatisticsDto),
                Converter = null,
                Getter = static (obj) => ((global::Quartz.HttpApiContract.ExecutionStatisticsDto)obj).Truncated,
                Setter = static (obj, value) => __set_ExecutionStatisticsDto_Truncated((global::Quartz.HttpApiContract.ExecutionStatisticsDto)obj, value),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Truncated",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.ExecutionStatisticsDto).GetProperty("Truncated", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(global::System.Boolean), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Boolean>(options, info2);

            return properties;
        }
/// <summary>
/// Describes the three constructor parameters. None has a default value, so none is optional, and
/// none is nullable. Position 0, 1 and 2 give the argument order the serializer uses when it calls
/// the ExecutionStatisticsDto constructor.
/// </summary>
private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] ExecutionStatisticsDtoCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
{
    new()
    {
        Name = "BucketSize",
        ParameterType = typeof(global::System.TimeSpan),
        Position = 0,
        HasDefaultValue = false,
        DefaultValue = null,
        IsNullable = false,
    },
    new()
    {
        Name = "Buckets",
        ParameterType = typeof(global::Quartz.HttpApiContract.ExecutionStatisticsBucketDto[]),
        Position = 1,
        HasDefaultValue = false,
        DefaultValue = null,
        IsNullable = false,
    },
    new()
    {
        Name = "Truncated",
        ParameterType = typeof(global::System.Boolean),
        Position = 2,
        HasDefaultValue = false,
        DefaultValue = null,
        IsNullable = false,
    },
};
        /// <summary>
        /// The ??= caches the first lookup, so later reads skip Options.GetTypeInfo. If two threads
        /// read it at once, both may resolve the type info; the field then keeps whichever
        /// assignment runs last.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Quartz.HttpApiContract.ExistsResponse> ExistsResponse
        {
            get => _ExistsResponse ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Quartz.HttpApiContract.ExistsResponse>)Options.GetTypeInfo(typeof(global::Quartz.HttpApiContract.ExistsResponse));
        }

        /// <summary>
        /// Produces the ExistsResponse metadata unless a runtime custom converter supplies it, and
        /// tags the result with this context as its origin.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Quartz.HttpApiContract.ExistsResponse> Create_ExistsResponse(global::System.Text.Json.JsonSerializerOptions options)
        {
            // When this call returns true, the type info it returns is used as-is and the object
            // description below is skipped.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Quartz.HttpApiContract.ExistsResponse>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Quartz.HttpApiContract.ExistsResponse> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Quartz.HttpApiContract.ExistsResponse>
                {
                    // ObjectCreator is null because instances are built only through the
                    // one-argument constructor. For JSON {"Exists":true}, args[0] holds true and
                    // the creator calls new ExistsResponse(true); a non-bool in args[0] would fail
                    // the unboxing cast.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Quartz.HttpApiContract.ExistsResponse((bool)args[0]),
                    PropertyMetadataInitializer = _ => ExistsResponsePropInit(options),
                    ConstructorParameterMetadataInitializer = ExistsResponseCtorParamInit,
                    ConstructorAttributeProviderFactory = new System.Func<System.Reflection.ICustomAttributeProvider>(static () => typeof(global::Quartz.HttpApiContract.ExistsResponse).GetConstructor(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, new[]{typeof(bool)}, null)),
                    SerializeHandler = null,
                    PolymorphismOptions = new global::System.Text.Json.Serialization.Metadata.JsonPolymorphismOptions
                    {
                    },
                    TypeClassifierFactory = null,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Quartz.HttpApiContract.ExistsResponse>(options, objectInfo);
                // A null NumberHandling means the type adds no number-handling override of its own
                // and the options' setting governs.
                jsonTypeInfo.NumberHandling = null;
            }
            // Set on both branches, including when the custom-converter path supplied the type
            // info.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ExistsResponsePropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // Exists is the only property, so the array holds one descriptor.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[1];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Boolean>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.ExistsResponse),
                Converter = null,
                Getter = static (obj) => ((global::Quartz.HttpApiContract.ExistsResponse)obj).Exists,
                Setter = static (obj, value) => __set_ExistsResponse_Exists((global::Quartz.HttpApiContract.ExistsResponse)obj, value),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Exists",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.ExistsResponse).GetProperty("Exists", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(global::System.Boolean), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Boolean>(options, info0);

            return properties;
        }

        /// <summary>
        /// The single required, non-nullable bool parameter at position 0 matches args[0] in the
        /// ExistsResponse creator.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] ExistsResponseCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Exists",
                ParameterType = typeof(global::System.Boolean),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
        };

        /// <summary>
        /// Same lazy caching as ExistsResponse: the first read resolves through Options and stores
        /// the result in _FireInstanceDto.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Quartz.HttpApiContract.FireInstanceDto> FireInstanceDto
        {
            get => _FireInstanceDto ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Quartz.HttpApiContract.FireInstanceDto>)Options.GetTypeInfo(typeof(global::Quartz.HttpApiContract.FireInstanceDto));
        }

        /// <summary>
        /// Same flow as Create_ExistsResponse, but for a ten-argument constructor.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Quartz.HttpApiContract.FireInstanceDto> Create_FireInstanceDto(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Quartz.HttpApiContract.FireInstanceDto>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Quartz.HttpApiContract.FireInstanceDto> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Quartz.HttpApiContract.FireInstanceDto>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Quartz.HttpApiContract.FireInstanceDto((string)args[0], (string)args[1], (string)args[2], (string)args[3], (string)args[4], (string)args[5], (global::Quartz.HttpApiContract.FireInstanceState)args[6], (global::System.DateTimeOffset)args[7], (global::System.DateTimeOffset?)args[8], (string)args[9]),
                    PropertyMetadataInitializer = _ => FireInstanceDtoPropInit(options),
                    ConstructorParameterMetadataInitializer = FireInstanceDtoCtorParamInit,
                    ConstructorAttributeProviderFactory = new System.Func<System.Reflection.ICustomAttributeProvider>(static () => typeof(global::Quartz.HttpApiContract.FireInstanceDto).GetConstructor(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, new[]{typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(global::Quartz.HttpApiContract.FireInstanceState), typeof(global::System.DateTimeOffset), typeof(global::System.DateTimeOffset?), typeof(string)}, null)),
                    SerializeHandler = null,
                    PolymorphismOptions = new global::System.Text.Json.Serialization.Metadata.JsonPolymorphismOptions
                    {
                    },
                    TypeClassifierFactory = null,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Quartz.HttpApiContract.FireInstanceDto>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            // Marks this context as the resolver that produced the type info.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

    }
}
