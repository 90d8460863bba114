/*
 * Supplies System.Text.Json type metadata for the shapes a Quartz store serializes: trigger keys,
 * string dictionaries, TimeSpan arrays, name/value collections, date and time values, GUIDs and
 * time zones. Each Create_ method first asks TryGetTypeInfoForRuntimeCustomConverter for metadata
 * built around a converter registered at runtime, and only when that reports none does it build
 * default metadata from JsonMetadataServices. Either way the result is stamped with this context
 * as its originating resolver. The public properties cache what Options.GetTypeInfo returns, so
 * each type's metadata is built once and then shared.
 */
using System.Collections.Immutable;
using System.Text.Json.Serialization.Metadata;
using System.Text.Json.Serialization;
using System.Collections.Specialized;
using System.Text.Json;
using System;
using System.Collections.Generic;
using System.Reflection;
using Quartz;

namespace Quartz.Serialization.SystemTextJson;

internal sealed partial class QuartzStoreJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
{
    /// <summary>
    /// Describes TriggerKey as an object with two properties, Name and Group. There is no object
    /// creator and no setter, so this metadata can read a key's values but gives no way to
    /// construct or fill one.
    /// </summary>
    private JsonTypeInfo<TriggerKey> Create_TriggerKey(JsonSerializerOptions options)
    {
        // A true result means a converter already covers TriggerKey, and that converter's info is
        // used as-is, skipping the property-based shape below.
        if (!TryGetTypeInfoForRuntimeCustomConverter<TriggerKey>(options, out JsonTypeInfo<TriggerKey> jsonTypeInfo))
        {
          JsonObjectInfoValues<TriggerKey> objectInfo = new JsonObjectInfoValues<TriggerKey>
          {
            ObjectCreator = null,
            ObjectWithParameterizedConstructorCreator = null,
            PropertyMetadataInitializer = (_) => TriggerKeyPropInit(options),
            ConstructorParameterMetadataInitializer = null,
            ConstructorAttributeProviderFactory = null,
            SerializeHandler = null,
            PolymorphismOptions = new JsonPolymorphismOptions(),
            TypeClassifierFactory = null
          };

          // Property metadata is not built here; the initializer delegate runs later, when the
          // serializer first needs the properties, and receives the same options.
          jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<TriggerKey>(options, objectInfo);
          // Null leaves number handling to whatever the options specify instead of overriding it
          // for this type.
          jsonTypeInfo.NumberHandling = null;
        }

        // Set on both branches, so converter-based and default metadata alike report this context
        // as their source.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Builds the two read-only property descriptors in a fixed order, Name at index 0 and Group at
    /// index 1, and that order is the order the properties are written.
    /// </summary>
    private static JsonPropertyInfo[] TriggerKeyPropInit(JsonSerializerOptions options)
    {
        var properties = new JsonPropertyInfo[2];

        // The declaring type is Key<TriggerKey> rather than TriggerKey, because the getter casts
        // the boxed instance to that base and reads the property declared there.
        var info0Values = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(Key<TriggerKey>),
            Converter = null,
            Getter = static (obj) => ((Key<TriggerKey>)obj).Name,
            Setter = null,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Name",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(Key<TriggerKey>).GetProperty("Name", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(string), Array.Empty<Type>(), modifiers: null)
        };

        // CreatePropertyInfo binds the descriptor to these options, so naming policy and ignore
        // rules from the options apply to "Name".
        properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0Values);
        // Marks the getter result as non-nullable, so nullable-annotation checks treat a null Name
        // as invalid rather than writing JSON null.
        properties[0].IsGetNullable = false;

        // Same shape as Name; only the getter, property name and reflection lookup differ.
        var info1Values = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(Key<TriggerKey>),
            Converter = null,
            Getter = static (obj) => ((Key<TriggerKey>)obj).Group,
            Setter = null,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Group",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(Key<TriggerKey>).GetProperty("Group", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, typeof(string), Array.Empty<Type>(), modifiers: null)
        };

        // Like Name, Group is never written with JSON null when nullable-annotation checks are on.
        properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1Values);
        properties[1].IsGetNullable = false;

        return properties;
    }

    /// <summary>
    /// First read resolves the metadata through Options and stores it in the backing field; later
    /// reads return the stored instance without another lookup.
    /// </summary>
    public JsonTypeInfo<Dictionary<string, string>> DictionaryStringString => _DictionaryStringString ??= (JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, string>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.Dictionary<string, string>));
    /// <summary>
    /// Describes a string-to-string dictionary; on read, a new empty Dictionary is created and each
    /// JSON property is added as one entry.
    /// </summary>
    private JsonTypeInfo<Dictionary<string, string>> Create_DictionaryStringString(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<Dictionary<string, string>>(options, out JsonTypeInfo<Dictionary<string, string>> jsonTypeInfo))
        {
          JsonCollectionInfoValues<Dictionary<string, string>> collectionInfo = new JsonCollectionInfoValues<Dictionary<string, string>>
          {
            ObjectCreator = static () => new Dictionary<string, string>(),
            SerializeHandler = null,
            PolymorphismOptions = new JsonPolymorphismOptions(),
            TypeClassifierFactory = null
          };

          // The two trailing type arguments fix key and value as string, so each entry becomes a
          // JSON property name with a string value.
          jsonTypeInfo = JsonMetadataServices.CreateDictionaryInfo<Dictionary<string, string>, string, string>(options, collectionInfo);
          jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// The cast is safe because GetTypeInfo was asked for exactly this type; the same holds for
    /// every cached property below.
    /// </summary>
    public JsonTypeInfo<ImmutableArray<TimeSpan>> ImmutableArrayTimeSpan => _ImmutableArrayTimeSpan ??= (JsonTypeInfo<global::System.Collections.Immutable.ImmutableArray<global::System.TimeSpan>>)Options.GetTypeInfo(typeof(global::System.Collections.Immutable.ImmutableArray<global::System.TimeSpan>));
    /// <summary>
    /// ImmutableArray cannot be filled in place, so the elements are first collected and then
    /// turned into the array in one step.
    /// </summary>
    private JsonTypeInfo<ImmutableArray<TimeSpan>> Create_ImmutableArrayTimeSpan(JsonSerializerOptions options)
    {
        // Default metadata is built only when no runtime converter covers
        // ImmutableArray<TimeSpan>.
        if (!TryGetTypeInfoForRuntimeCustomConverter<ImmutableArray<TimeSpan>>(options, out JsonTypeInfo<ImmutableArray<TimeSpan>> jsonTypeInfo))
        {
          // The object creator returns a default (uninitialized) array, which is never the final
          // result, because the factory passed below produces it.
          JsonCollectionInfoValues<ImmutableArray<TimeSpan>> collectionInfo = new JsonCollectionInfoValues<ImmutableArray<TimeSpan>>
          {
            ObjectCreator = static () => default(global::System.Collections.Immutable.ImmutableArray<global::System.TimeSpan>),
            SerializeHandler = null,
            PolymorphismOptions = new JsonPolymorphismOptions(),
            TypeClassifierFactory = null
          };

          // The lambda receives the buffered elements; a JSON array ["00:00:01","00:00:02"] is
          // read into two TimeSpan values and CreateRange turns them into a two-element
          // ImmutableArray.
          jsonTypeInfo = JsonMetadataServices.CreateImmutableEnumerableInfo<global::System.Collections.Immutable.ImmutableArray<global::System.TimeSpan>, global::System.TimeSpan>(options, collectionInfo, static (i) => global::System.Collections.Immutable.ImmutableArray.CreateRange(i));
          jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Cached like the others; the first read builds the NameValueCollection metadata through
    /// Options.
    /// </summary>
    public JsonTypeInfo<NameValueCollection> NameValueCollection => _NameValueCollection ??= (JsonTypeInfo<global::System.Collections.Specialized.NameValueCollection>)Options.GetTypeInfo(typeof(global::System.Collections.Specialized.NameValueCollection));
    /// <summary>
    /// Treats NameValueCollection as a plain non-generic sequence rather than as a dictionary.
    /// </summary>
    private JsonTypeInfo<NameValueCollection> Create_NameValueCollection(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<NameValueCollection>(options, out JsonTypeInfo<NameValueCollection> jsonTypeInfo))
        {
          JsonCollectionInfoValues<NameValueCollection> collectionInfo = new JsonCollectionInfoValues<NameValueCollection>
          {
            ObjectCreator = static () => new global::System.Collections.Specialized.NameValueCollection(),
            SerializeHandler = null,
            PolymorphismOptions = new JsonPolymorphismOptions(),
            TypeClassifierFactory = null
          };

          // Enumerating a NameValueCollection yields its keys, so written output is an array of
          // key strings and the values are not part of it.
          jsonTypeInfo = JsonMetadataServices.CreateIEnumerableInfo<global::System.Collections.Specialized.NameValueCollection>(options, collectionInfo);
          jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Scalar types from here on use a converter for the whole value and have no properties.
    /// </summary>
    public JsonTypeInfo<DateOnly> DateOnly => _DateOnly ??= (JsonTypeInfo<global::System.DateOnly>)Options.GetTypeInfo(typeof(global::System.DateOnly));
    private JsonTypeInfo<DateOnly> Create_DateOnly(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<DateOnly>(options, out JsonTypeInfo<DateOnly> jsonTypeInfo))
        {
              // Wraps the library's built-in DateOnly converter in value metadata bound to these
              // options.
              jsonTypeInfo = JsonMetadataServices.CreateValueInfo<DateOnly>(options, JsonMetadataServices.DateOnlyConverter);
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    public JsonTypeInfo<DateTime> DateTime => _DateTime ??= (JsonTypeInfo<global::System.DateTime>)Options.GetTypeInfo(typeof(global::System.DateTime));
    private JsonTypeInfo<DateTime> Create_DateTime(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<DateTime>(options, out JsonTypeInfo<DateTime> jsonTypeInfo))
        {
              // The built-in converter reads and writes DateTime as a JSON string.
              jsonTypeInfo = JsonMetadataServices.CreateValueInfo<DateTime>(options, JsonMetadataServices.DateTimeConverter);
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Cached metadata for DateTimeOffset, built from the built-in converter by
    /// Create_DateTimeOffset.
    /// </summary>
    public JsonTypeInfo<DateTimeOffset> DateTimeOffset => _DateTimeOffset ??= (JsonTypeInfo<global::System.DateTimeOffset>)Options.GetTypeInfo(typeof(global::System.DateTimeOffset));
    private JsonTypeInfo<DateTimeOffset> Create_DateTimeOffset(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<DateTimeOffset>(options, out JsonTypeInfo<DateTimeOffset> jsonTypeInfo))
        {
              jsonTypeInfo = JsonMetadataServices.CreateValueInfo<DateTimeOffset>(options, JsonMetadataServices.DateTimeOffsetConverter);
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// The nullable form has its own metadata, separate from the non-nullable DateTimeOffset above.
    /// </summary>
    public JsonTypeInfo<DateTimeOffset?> NullableDateTimeOffset => _NullableDateTimeOffset ??= (JsonTypeInfo<global::System.DateTimeOffset?>)Options.GetTypeInfo(typeof(global::System.DateTimeOffset?));
    private JsonTypeInfo<DateTimeOffset?> Create_NullableDateTimeOffset(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<DateTimeOffset?>(options, out JsonTypeInfo<DateTimeOffset?> jsonTypeInfo))
        {

#pragma warning disable CS0618
            JsonConverter<global::System.DateTimeOffset?> converter = JsonMetadataServices.GetNullableConverter<global::System.DateTimeOffset>(options);

#pragma warning restore CS0618
            // The nullable converter becomes a value-type info in the same way as the scalar
            // types.
            jsonTypeInfo = JsonMetadataServices.CreateValueInfo<global::System.DateTimeOffset?>(options, converter);
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Guid metadata from the built-in converter, which writes the value as a JSON string.
    /// </summary>
    public JsonTypeInfo<Guid> Guid => _Guid ??= (JsonTypeInfo<global::System.Guid>)Options.GetTypeInfo(typeof(global::System.Guid));
    private JsonTypeInfo<Guid> Create_Guid(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<Guid>(options, out JsonTypeInfo<Guid> jsonTypeInfo))
        {
              jsonTypeInfo = JsonMetadataServices.CreateValueInfo<Guid>(options, JsonMetadataServices.GuidConverter);
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// TimeOnly follows the same converter-based pattern as DateOnly.
    /// </summary>
    public JsonTypeInfo<TimeOnly> TimeOnly => _TimeOnly ??= (JsonTypeInfo<global::System.TimeOnly>)Options.GetTypeInfo(typeof(global::System.TimeOnly));
    private JsonTypeInfo<TimeOnly> Create_TimeOnly(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<TimeOnly>(options, out JsonTypeInfo<TimeOnly> jsonTypeInfo))
        {
              jsonTypeInfo = JsonMetadataServices.CreateValueInfo<TimeOnly>(options, JsonMetadataServices.TimeOnlyConverter);
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// TimeSpan uses the built-in converter, which writes values such as "00:00:01"; the same
    /// element metadata serves the ImmutableArray above.
    /// </summary>
    public JsonTypeInfo<TimeSpan> TimeSpan => _TimeSpan ??= (JsonTypeInfo<global::System.TimeSpan>)Options.GetTypeInfo(typeof(global::System.TimeSpan));
    private JsonTypeInfo<TimeSpan> Create_TimeSpan(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<TimeSpan>(options, out JsonTypeInfo<TimeSpan> jsonTypeInfo))
        {
              jsonTypeInfo = JsonMetadataServices.CreateValueInfo<TimeSpan>(options, JsonMetadataServices.TimeSpanConverter);
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Same nullable wrapping as for DateTimeOffset: JSON null reads as a null TimeSpan and
    /// everything else goes through the TimeSpan converter.
    /// </summary>
    public JsonTypeInfo<TimeSpan?> NullableTimeSpan => _NullableTimeSpan ??= (JsonTypeInfo<global::System.TimeSpan?>)Options.GetTypeInfo(typeof(global::System.TimeSpan?));
    private JsonTypeInfo<TimeSpan?> Create_NullableTimeSpan(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<TimeSpan?>(options, out JsonTypeInfo<TimeSpan?> jsonTypeInfo))
        {

#pragma warning disable CS0618
            // The warning is suppressed only around this call; the restore directive follows it.
            JsonConverter<global::System.TimeSpan?> converter = JsonMetadataServices.GetNullableConverter<global::System.TimeSpan>(options);

#pragma warning restore CS0618
            jsonTypeInfo = JsonMetadataServices.CreateValueInfo<global::System.TimeSpan?>(options, converter);
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// TimeZoneInfo is described as an object, not as a scalar value.
    /// </summary>
    public JsonTypeInfo<TimeZoneInfo> TimeZoneInfo => _TimeZoneInfo ??= (JsonTypeInfo<global::System.TimeZoneInfo>)Options.GetTypeInfo(typeof(global::System.TimeZoneInfo));
    private JsonTypeInfo<TimeZoneInfo> Create_TimeZoneInfo(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<TimeZoneInfo>(options, out JsonTypeInfo<TimeZoneInfo> jsonTypeInfo))
        {
          // Like TriggerKey, no object creator is set, so this metadata defines which TimeZoneInfo
          // properties are written but cannot produce a new instance on read.
          JsonObjectInfoValues<TimeZoneInfo> objectInfo = new JsonObjectInfoValues<TimeZoneInfo>
          {
            ObjectCreator = null,
            ObjectWithParameterizedConstructorCreator = null,
            PropertyMetadataInitializer = (_) => TimeZoneInfoPropInit(options),
            ConstructorParameterMetadataInitializer = null,
            ConstructorAttributeProviderFactory = null,
            SerializeHandler = null,
            PolymorphismOptions = new JsonPolymorphismOptions(),
            TypeClassifierFactory = null
          };

          // The properties come from TimeZoneInfoPropInit, which runs lazily on first use, as
          // TriggerKeyPropInit does for TriggerKey.
          jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<TimeZoneInfo>(options, objectInfo);
          jsonTypeInfo.NumberHandling = null;
        }

        // Same stamping as in the other Create_ methods, so the result is tied to this context
        // whatever path built it.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
}
