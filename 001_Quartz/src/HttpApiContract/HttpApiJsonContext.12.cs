/*
 * Supplies System.Text.Json serialization metadata for types used by the HTTP API contract: the
 * key properties of trigger keys, the trigger state enum, string-keyed dictionaries, a list of
 * triggers, an immutable array of time spans, date-time offsets and raw JSON elements. Each public
 * property caches its JsonTypeInfo in a backing field and fills it on first read by asking Options
 * for the type. Each Create_ method first lets a converter registered in the options take over for
 * its type. Otherwise it builds default metadata from JsonMetadataServices, then stamps the result
 * with this context as its originating resolver.
 */
namespace Quartz.HttpApiContract
{
    internal sealed partial class HttpApiJsonContext : System.Text.Json.Serialization.JsonSerializerContext, System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Builds the serialize-side property descriptors for Key&lt;TriggerKey&gt;: Name at index
        /// 0 and Group at index 1, in that order. No setter is supplied, so the serializer can read
        /// both values through these descriptors but cannot assign them when deserializing.
        /// </summary>
        private static System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] TriggerKeyPropInit(System.Text.Json.JsonSerializerOptions options)
        {
            // The length must equal the number of descriptors filled below; adding a third
            // property without growing the array would throw IndexOutOfRangeException.
            System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];

            // Name is described as a public, non-virtual string property with no custom converter,
            // ignore condition or renamed JSON name, so the options' naming policy alone decides
            // how it is written.
            System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info0 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.Key<global::Quartz.TriggerKey>),
                Converter = null,
                Getter = static (obj) => ((global::Quartz.Key<global::Quartz.TriggerKey>)obj).Name,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.Key<global::Quartz.TriggerKey>).GetProperty("Name", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Array.Empty<System.Type>(), null),
            };
            properties[0] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            // Declares that the getter never returns null, which only takes effect when the
            // options enforce nullable annotations; then a null Name is rejected instead of
            // written.
            properties[0].IsGetNullable = false;

            // Group is described exactly like Name: read-only, no custom converter, and written
            // under its own property name.
            System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info1 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.Key<global::Quartz.TriggerKey>),
                Converter = null,
                Getter = static (obj) => ((global::Quartz.Key<global::Quartz.TriggerKey>)obj).Group,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Group",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.Key<global::Quartz.TriggerKey>).GetProperty("Group", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(string), System.Array.Empty<System.Type>(), null),
            };
            properties[1] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            // Same non-nullable getter marking as Name, so both key parts are treated alike under
            // nullable-annotation checks.
            properties[1].IsGetNullable = false;

            return properties;
        }

        /// <summary>
        /// The ??= caches the first result in _TriggerState, so later reads skip the options
        /// lookup. The cast assumes Options returns metadata typed for exactly TriggerState.
        /// </summary>
        public System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Quartz.TriggerState> TriggerState
        {
            get => _TriggerState ??= (System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Quartz.TriggerState>)Options.GetTypeInfo(typeof(global::Quartz.TriggerState));
        }

        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Quartz.TriggerState> Create_TriggerState(System.Text.Json.JsonSerializerOptions options)
        {
            // A converter for TriggerState found in the options wins over the default. For
            // example, a string enum converter registered at runtime makes the enum travel as its
            // member name instead of a number.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Quartz.TriggerState>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Quartz.TriggerState> jsonTypeInfo))
            {
                // Without a runtime converter the enum uses the library's enum converter, which by
                // default reads and writes the underlying numeric value.
                jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Quartz.TriggerState>(options, System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetEnumConverter<global::Quartz.TriggerState>(options));
            }

            // Set in both branches, so metadata produced from a runtime converter is also
            // attributed to this context.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, ExecutionLimitDto>> DictionaryStringExecutionLimitDto
        {
            // Lazily cached like the other accessors; the first read fetches from Options and
            // stores the result in _DictionaryStringExecutionLimitDto.
            get => _DictionaryStringExecutionLimitDto ??= (System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, ExecutionLimitDto>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.Dictionary<string, ExecutionLimitDto>));
        }

        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, ExecutionLimitDto>> Create_DictionaryStringExecutionLimitDto(System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.Dictionary<string, ExecutionLimitDto>>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, ExecutionLimitDto>> jsonTypeInfo))
            {
                // ObjectCreator gives deserialization an empty dictionary to fill, one entry per
                // JSON property, with the property name as the string key.
                System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.Dictionary<string, ExecutionLimitDto>> collectionInfo = new()
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.Dictionary<string, ExecutionLimitDto>(),
                    SerializeHandler = null,
                    PolymorphismOptions = new System.Text.Json.Serialization.Metadata.JsonPolymorphismOptions(),
                    TypeClassifierFactory = null,
                };

                jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateDictionaryInfo<global::System.Collections.Generic.Dictionary<string, ExecutionLimitDto>, string, ExecutionLimitDto>(options, collectionInfo);
                // Leaving NumberHandling at its default (null) means the options' own number
                // handling applies to this dictionary's values.
                jsonTypeInfo.NumberHandling = default;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, global::System.Text.Json.JsonElement>> DictionaryStringJsonElement
        {
            // Cached on first read in _DictionaryStringJsonElement.
            get => _DictionaryStringJsonElement ??= (System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, global::System.Text.Json.JsonElement>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.Dictionary<string, global::System.Text.Json.JsonElement>));
        }

        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, global::System.Text.Json.JsonElement>> Create_DictionaryStringJsonElement(System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.Dictionary<string, global::System.Text.Json.JsonElement>>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, global::System.Text.Json.JsonElement>> jsonTypeInfo))
            {
                // Values stay as JsonElement, so each key keeps an arbitrary JSON value without
                // binding it to a concrete type. For example, {"a":1,"b":[true]} yields two
                // entries holding a number element and an array element.
                System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.Dictionary<string, global::System.Text.Json.JsonElement>> collectionInfo = new()
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.Dictionary<string, global::System.Text.Json.JsonElement>(),
                    SerializeHandler = null,
                    PolymorphismOptions = new System.Text.Json.Serialization.Metadata.JsonPolymorphismOptions(),
                    TypeClassifierFactory = null,
                };

                jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateDictionaryInfo<global::System.Collections.Generic.Dictionary<string, global::System.Text.Json.JsonElement>, string, global::System.Text.Json.JsonElement>(options, collectionInfo);
                // Null NumberHandling defers to the options, as for the other collections.
                jsonTypeInfo.NumberHandling = default;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, string>> DictionaryStringString
        {
            // Cached on first read in _DictionaryStringString.
            get => _DictionaryStringString ??= (System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, string>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.Dictionary<string, string>));
        }

        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, string>> Create_DictionaryStringString(System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.Dictionary<string, string>>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, string>> jsonTypeInfo))
            {
                // A fresh, empty dictionary is created per deserialized object, and every JSON
                // property value must be a string or null to bind to the string values.
                System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.Dictionary<string, string>> collectionInfo = new()
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.Dictionary<string, string>(),
                    SerializeHandler = null,
                    PolymorphismOptions = new System.Text.Json.Serialization.Metadata.JsonPolymorphismOptions(),
                    TypeClassifierFactory = null,
                };

                jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateDictionaryInfo<global::System.Collections.Generic.Dictionary<string, string>, string, string>(options, collectionInfo);
                // No per-type number handling; the options' setting applies.
                jsonTypeInfo.NumberHandling = default;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Quartz.ITrigger>> ListITrigger
        {
            // Cached on first read in _ListITrigger.
            get => _ListITrigger ??= (System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Quartz.ITrigger>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.List<global::Quartz.ITrigger>));
        }

        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Quartz.ITrigger>> Create_ListITrigger(System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.List<global::Quartz.ITrigger>>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Quartz.ITrigger>> jsonTypeInfo))
            {
                // Elements are typed as the ITrigger interface and are handled through ITrigger's
                // own metadata. Empty polymorphism options mean no discriminator is configured at
                // the list level.
                System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Quartz.ITrigger>> collectionInfo = new()
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.List<global::Quartz.ITrigger>(),
                    SerializeHandler = null,
                    PolymorphismOptions = new System.Text.Json.Serialization.Metadata.JsonPolymorphismOptions(),
                    TypeClassifierFactory = null,
                };

                // CreateListInfo appends each deserialized element to the list from ObjectCreator,
                // keeping the JSON order.
                jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::Quartz.ITrigger>, global::Quartz.ITrigger>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = default;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Immutable.ImmutableArray<global::System.TimeSpan>> ImmutableArrayTimeSpan
        {
            // Cached on first read in _ImmutableArrayTimeSpan.
            get => _ImmutableArrayTimeSpan ??= (System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Immutable.ImmutableArray<global::System.TimeSpan>>)Options.GetTypeInfo(typeof(global::System.Collections.Immutable.ImmutableArray<global::System.TimeSpan>));
        }

        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Immutable.ImmutableArray<global::System.TimeSpan>> Create_ImmutableArrayTimeSpan(System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Immutable.ImmutableArray<global::System.TimeSpan>>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Immutable.ImmutableArray<global::System.TimeSpan>> jsonTypeInfo))
            {
                System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Immutable.ImmutableArray<global::System.TimeSpan>> collectionInfo = new()
                {
                    ObjectCreator = static () => default(global::System.Collections.Immutable.ImmutableArray<global::System.TimeSpan>),
                    SerializeHandler = null,
                    PolymorphismOptions = new System.Text.Json.Serialization.Metadata.JsonPolymorphismOptions(),
                    TypeClassifierFactory = null,
                };

                // During deserialization the elements are buffered and then handed to
                // ImmutableArray.CreateRange. For example, ["00:00:05","00:01:00"] becomes an
                // array of two TimeSpans, 5 seconds and 1 minute.
                jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateImmutableEnumerableInfo<global::System.Collections.Immutable.ImmutableArray<global::System.TimeSpan>, global::System.TimeSpan>(options, collectionInfo, static (global::System.Collections.Generic.IEnumerable<global::System.TimeSpan> source) => global::System.Collections.Immutable.ImmutableArray.CreateRange(source));
                // Null NumberHandling defers to the options.
                jsonTypeInfo.NumberHandling = default;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset> DateTimeOffset
        {
            // Cached on first read in _DateTimeOffset.
            get => _DateTimeOffset ??= (System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset>)Options.GetTypeInfo(typeof(global::System.DateTimeOffset));
        }

        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset> Create_DateTimeOffset(System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.DateTimeOffset>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset> jsonTypeInfo))
            {
                // The library's DateTimeOffset converter reads and writes ISO 8601 text including
                // the offset, for example "2000-01-01T10:00:00+02:00".
                jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.DateTimeOffset>(options, System.Text.Json.Serialization.Metadata.JsonMetadataServices.DateTimeOffsetConverter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset?> NullableDateTimeOffset
        {
            // Cached on first read in _NullableDateTimeOffset.
            get => _NullableDateTimeOffset ??= (System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset?>)Options.GetTypeInfo(typeof(global::System.DateTimeOffset?));
        }

        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset?> Create_NullableDateTimeOffset(System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.DateTimeOffset?>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset?> jsonTypeInfo))
            {
                // The nullable converter wraps the DateTimeOffset converter: a JSON null maps to a
                // null value, and anything else is passed on to the inner converter.
                System.Text.Json.Serialization.JsonConverter<global::System.DateTimeOffset?> converter = System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetNullableConverter<global::System.DateTimeOffset>(options);
                jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.DateTimeOffset?>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset[]> DateTimeOffsetArray
        {
            // Cached on first read in _DateTimeOffsetArray.
            get => _DateTimeOffsetArray ??= (System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset[]>)Options.GetTypeInfo(typeof(global::System.DateTimeOffset[]));
        }

        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset[]> Create_DateTimeOffsetArray(System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.DateTimeOffset[]>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset[]> jsonTypeInfo))
            {
                System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.DateTimeOffset[]> collectionInfo = new()
                {
                    ObjectCreator = null,
                    SerializeHandler = null,
                    PolymorphismOptions = new System.Text.Json.Serialization.Metadata.JsonPolymorphismOptions(),
                    TypeClassifierFactory = null,
                };

                jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateArrayInfo<global::System.DateTimeOffset>(options, collectionInfo);
                // Null NumberHandling defers to the options.
                jsonTypeInfo.NumberHandling = default;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Text.Json.JsonElement> JsonElement
        {
            // Cached on first read in _JsonElement.
            get => _JsonElement ??= (System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Text.Json.JsonElement>)Options.GetTypeInfo(typeof(global::System.Text.Json.JsonElement));
        }

        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Text.Json.JsonElement> Create_JsonElement(System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Text.Json.JsonElement>(options, out System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Text.Json.JsonElement> jsonTypeInfo))
            {
                // The library's JsonElement converter captures whatever JSON value appears,
                // whether object, array, string, number, boolean or null, without mapping it to a
                // type.
                jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.Text.Json.JsonElement>(options, System.Text.Json.Serialization.Metadata.JsonMetadataServices.JsonElementConverter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Text.Json.JsonElement?> NullableJsonElement
        {
            // Cached on first read in _NullableJsonElement. The cast relies on Options returning
            // metadata for exactly JsonElement?.
            get => _NullableJsonElement ??= (System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Text.Json.JsonElement?>)Options.GetTypeInfo(typeof(global::System.Text.Json.JsonElement?));
        }
    }
}
