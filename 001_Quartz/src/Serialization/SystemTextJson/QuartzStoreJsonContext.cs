/*
 * Supplies System.Text.Json metadata for a handful of Quartz types (the job data map, job and
 * trigger keys, overlap and retry policies, preferred node) so they can be serialized without
 * reflection-based discovery. Each public property lazily asks the context's Options for the
 * JsonTypeInfo of its type and caches it in a backing field. Each Create_ method builds that
 * metadata. A converter registered on the options at runtime takes priority over the built-in
 * description. Property lists come from static initializer methods, and the order of the array
 * entries is the order members are written.
 */
using System;
using System.Collections.Immutable;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Quartz.Serialization.SystemTextJson;

internal sealed partial class QuartzStoreJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
{
    /// <summary>
    /// The first read calls Options.GetTypeInfo, which also makes the options read-only, and stores
    /// the cast result. Later reads return the cached field. The cast holds because metadata
    /// resolved for a type T is a JsonTypeInfo&lt;T&gt;. Without a lock, two threads racing on the
    /// first read may both resolve; the last assignment wins, and both results describe the same
    /// type.
    /// </summary>
    public JsonTypeInfo<JobDataMap> JobDataMap => _JobDataMap ?? (_JobDataMap = (JsonTypeInfo<JobDataMap>)Options.GetTypeInfo(typeof(JobDataMap)));
    /// <summary>
    /// Builds JobDataMap metadata as a dictionary contract rather than an object with properties.
    /// The map is written as a JSON object of string keys to values.
    /// </summary>
    private JsonTypeInfo<JobDataMap> Create_JobDataMap(JsonSerializerOptions options)
    {
        // If the options carry a converter that handles JobDataMap, that converter's metadata is
        // used as is and the dictionary description below is skipped.
        if (!TryGetTypeInfoForRuntimeCustomConverter<JobDataMap>(options, out JsonTypeInfo<JobDataMap> jsonTypeInfo))
        {
            // On read, the creator makes an empty map that is then filled entry by entry.
            // SerializeHandler is null, so writing goes through the metadata-driven path rather
            // than a generated fast path.
            JsonCollectionInfoValues<global::Quartz.JobDataMap> objectInfo = new()
            {
                ObjectCreator = static () => new global::Quartz.JobDataMap(),
                SerializeHandler = null,
                PolymorphismOptions = new JsonPolymorphismOptions(),
                TypeClassifierFactory = null,
            };

            // Values are declared as object, so on read each value comes back in whatever form the
            // options give untyped values, which is JsonElement by default, not the original CLR
            // type.
            jsonTypeInfo = JsonMetadataServices.CreateIDictionaryInfo<global::Quartz.JobDataMap, string, object?>(options, objectInfo);
            // Null here means the number handling configured on the options applies.
            jsonTypeInfo.NumberHandling = null;
        }

        // Set on both branches, so even a converter-backed type info records this context as the
        // resolver that produced it.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }


    /// <summary>
    /// Same lazy cache as the JobDataMap property, for JobKey.
    /// </summary>
    public JsonTypeInfo<JobKey> JobKey => _JobKey ?? (_JobKey = (JsonTypeInfo<JobKey>)Options.GetTypeInfo(typeof(JobKey)));
    private JsonTypeInfo<JobKey> Create_JobKey(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<JobKey>(options, out JsonTypeInfo<JobKey> jsonTypeInfo))
        {
            // With no creator of either kind and no setters in JobKeyPropInit, this contract gives
            // the serializer members to read from a JobKey but nothing to construct one from JSON.
            JsonObjectInfoValues<JobKey> objectInfo = new JsonObjectInfoValues<JobKey>
            {
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => JobKeyPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = null,
                SerializeHandler = null,
                PolymorphismOptions = new JsonPolymorphismOptions(),
                TypeClassifierFactory = null
            };

            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<JobKey>(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Name and Group are declared on the generic base Key&lt;JobKey&gt;. The getters and attribute
    /// lookups therefore cast to and reflect on that base type rather than JobKey itself.
    /// </summary>
    private static JsonPropertyInfo[] JobKeyPropInit(JsonSerializerOptions options)
    {
        // Two entries: index 0 is Name and index 1 is Group. This order is the order they appear
        // in the written JSON, for example {"Name":"job1","Group":"DEFAULT"} when no naming policy
        // is set.
        var properties = new JsonPropertyInfo[2];
        // JsonPropertyName is null, so the written name is "Name" after the options' naming
        // policy, such as "name" under camel case.
        properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(Key<JobKey>),
            Converter = null,
            Getter = static obj => ((Key<JobKey>)obj).Name,
            Setter = null,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Name",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(Key<JobKey>).GetProperty("Name", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(string), System.Array.Empty<Type>(), null),
        });
        // Declares the getter non-nullable. The serializer only enforces this, by rejecting a null
        // Name on write, when the options respect nullable annotations.
        properties[0].IsGetNullable = false;
        properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(Key<JobKey>),
            Converter = null,
            Getter = static obj => ((Key<JobKey>)obj).Group,
            Setter = null,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Group",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(Key<JobKey>).GetProperty("Group", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(string), System.Array.Empty<Type>(), null),
        });
        properties[1].IsGetNullable = false;
        return properties;
    }

    /// <summary>
    /// Same lazy cache, for the OverlapPolicy enum.
    /// </summary>
    public JsonTypeInfo<OverlapPolicy> OverlapPolicy => _OverlapPolicy ?? (_OverlapPolicy = (JsonTypeInfo<OverlapPolicy>)Options.GetTypeInfo(typeof(OverlapPolicy)));
    private JsonTypeInfo<OverlapPolicy> Create_OverlapPolicy(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<OverlapPolicy>(options, out JsonTypeInfo<OverlapPolicy> jsonTypeInfo))
        {
            // Enums get a value contract backed by the default enum converter, which writes the
            // numeric value. A string form only appears if the options register a string enum
            // converter, which the branch above would pick up.
            jsonTypeInfo = JsonMetadataServices.CreateValueInfo<OverlapPolicy>(options, JsonMetadataServices.GetEnumConverter<OverlapPolicy>(options));
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Same lazy cache, for PreferredNode.
    /// </summary>
    public JsonTypeInfo<PreferredNode> PreferredNode => _PreferredNode ?? (_PreferredNode = (JsonTypeInfo<PreferredNode>)Options.GetTypeInfo(typeof(PreferredNode)));
    private JsonTypeInfo<PreferredNode> Create_PreferredNode(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<PreferredNode>(options, out JsonTypeInfo<PreferredNode> jsonTypeInfo))
        {
            // Unlike JobKey, PreferredNode has a parameterless-constructor creator, so reading can
            // produce an instance. Because every setter below is null, the JSON members are
            // written but not assigned back onto that instance.
            JsonObjectInfoValues<PreferredNode> objectInfo = new JsonObjectInfoValues<PreferredNode>
            {
                ObjectCreator = static () => new global::Quartz.PreferredNode(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => PreferredNodePropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = () => typeof(PreferredNode).GetConstructor(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, System.Array.Empty<Type>(), null),
                SerializeHandler = null,
                PolymorphismOptions = new JsonPolymorphismOptions(),
                TypeClassifierFactory = null
            };

            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<PreferredNode>(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Three members in write order: Node, IsAutomatic, IsNone. Node has no IsGetNullable line, so
    /// it keeps the default nullable treatment and a null Node is written as null.
    /// </summary>
    private static JsonPropertyInfo[] PreferredNodePropInit(JsonSerializerOptions options)
    {
        var properties = new JsonPropertyInfo[3];
        properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(PreferredNode),
            Converter = null,
            Getter = static obj => ((PreferredNode)obj).Node,
            Setter = null,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Node",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(PreferredNode).GetProperty("Node", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(string), System.Array.Empty<Type>(), null),
        });
        // The bool members are written as true or false. They are not adjusted by number handling.
        properties[1] = JsonMetadataServices.CreatePropertyInfo<bool>(options, new JsonPropertyInfoValues<bool>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(PreferredNode),
            Converter = null,
            Getter = static obj => ((PreferredNode)obj).IsAutomatic,
            Setter = null,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "IsAutomatic",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(PreferredNode).GetProperty("IsAutomatic", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(bool), System.Array.Empty<Type>(), null),
        });
        properties[2] = JsonMetadataServices.CreatePropertyInfo<bool>(options, new JsonPropertyInfoValues<bool>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(PreferredNode),
            Converter = null,
            Getter = static obj => ((PreferredNode)obj).IsNone,
            Setter = null,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "IsNone",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(PreferredNode).GetProperty("IsNone", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(bool), System.Array.Empty<Type>(), null),
        });
        return properties;
    }

    /// <summary>
    /// Same lazy cache, for RetryPolicy.
    /// </summary>
    public JsonTypeInfo<RetryPolicy> RetryPolicy => _RetryPolicy ?? (_RetryPolicy = (JsonTypeInfo<RetryPolicy>)Options.GetTypeInfo(typeof(RetryPolicy)));
    private JsonTypeInfo<RetryPolicy> Create_RetryPolicy(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<RetryPolicy>(options, out JsonTypeInfo<RetryPolicy> jsonTypeInfo))
        {
            // Like JobKey, no creator is given, so this contract describes a RetryPolicy for
            // writing only.
            JsonObjectInfoValues<RetryPolicy> objectInfo = new JsonObjectInfoValues<RetryPolicy>
            {
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => RetryPolicyPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = null,
                SerializeHandler = null,
                PolymorphismOptions = new JsonPolymorphismOptions(),
                TypeClassifierFactory = null
            };

            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<RetryPolicy>(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Six members in write order. A policy with MaxAttempts 3, InitialDelay 2 seconds,
    /// BackoffFactor 2, no MaxDelay, Jitter 0 and empty Delays is written as
    /// {"MaxAttempts":3,"InitialDelay":"00:00:02","BackoffFactor":2,"MaxDelay":null,"Jitter":0,"Delays":[]}
    /// with no naming policy.
    /// </summary>
    private static JsonPropertyInfo[] RetryPolicyPropInit(JsonSerializerOptions options)
    {
        // The array length must match the six assignments below; an unfilled slot would stay null.
        var properties = new JsonPropertyInfo[6];
        properties[0] = JsonMetadataServices.CreatePropertyInfo<int>(options, new JsonPropertyInfoValues<int>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(RetryPolicy),
            Converter = null,
            Getter = static obj => ((RetryPolicy)obj).MaxAttempts,
            Setter = null,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "MaxAttempts",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(RetryPolicy).GetProperty("MaxAttempts", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(int), System.Array.Empty<Type>(), null),
        });
        // TimeSpan is written by the built-in converter as a constant-format string, so 90 seconds
        // becomes "00:01:30".
        properties[1] = JsonMetadataServices.CreatePropertyInfo<System.TimeSpan>(options, new JsonPropertyInfoValues<System.TimeSpan>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(RetryPolicy),
            Converter = null,
            Getter = static obj => ((RetryPolicy)obj).InitialDelay,
            Setter = null,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "InitialDelay",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(RetryPolicy).GetProperty("InitialDelay", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(System.TimeSpan), System.Array.Empty<Type>(), null),
        });
        // A NaN or infinite BackoffFactor throws on write unless the options' number handling
        // allows named floating-point literals. NumberHandling null defers to those options.
        properties[2] = JsonMetadataServices.CreatePropertyInfo<double>(options, new JsonPropertyInfoValues<double>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(RetryPolicy),
            Converter = null,
            Getter = static obj => ((RetryPolicy)obj).BackoffFactor,
            Setter = null,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "BackoffFactor",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(RetryPolicy).GetProperty("BackoffFactor", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(double), System.Array.Empty<Type>(), null),
        });
        // Nullable TimeSpan: a missing MaxDelay is written as JSON null unless the options' ignore
        // condition drops null values.
        properties[3] = JsonMetadataServices.CreatePropertyInfo<System.TimeSpan?>(options, new JsonPropertyInfoValues<System.TimeSpan?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(RetryPolicy),
            Converter = null,
            Getter = static obj => ((RetryPolicy)obj).MaxDelay,
            Setter = null,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "MaxDelay",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(RetryPolicy).GetProperty("MaxDelay", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(System.TimeSpan?), System.Array.Empty<Type>(), null),
        });
        // Jitter follows the same floating-point rules as BackoffFactor.
        properties[4] = JsonMetadataServices.CreatePropertyInfo<double>(options, new JsonPropertyInfoValues<double>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(RetryPolicy),
            Converter = null,
            Getter = static obj => ((RetryPolicy)obj).Jitter,
            Setter = null,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Jitter",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(RetryPolicy).GetProperty("Jitter", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(double), System.Array.Empty<Type>(), null),
        });
        // The ImmutableArray is written as a JSON array of TimeSpan strings, for example
        // ["00:00:01","00:00:05"].
        properties[5] = JsonMetadataServices.CreatePropertyInfo<ImmutableArray<System.TimeSpan>>(options, new JsonPropertyInfoValues<ImmutableArray<System.TimeSpan>>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(RetryPolicy),
            Converter = null,
            Getter = static obj => ((RetryPolicy)obj).Delays,
            Setter = null,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Delays",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(RetryPolicy).GetProperty("Delays", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, typeof(ImmutableArray<System.TimeSpan>), System.Array.Empty<Type>(), null),
        });
        return properties;
    }

    /// <summary>
    /// Same lazy cache, for TriggerKey, resolved through the options like the other types.
    /// </summary>
    public JsonTypeInfo<TriggerKey> TriggerKey => _TriggerKey ?? (_TriggerKey = (JsonTypeInfo<TriggerKey>)Options.GetTypeInfo(typeof(TriggerKey)));
}
