/*
 * Supplies System.Text.Json metadata for PagedResultDto<TriggerRunStatusDto>,
 * PagedResultDto<string> and PauseDto, describing each property through explicit getter and setter
 * delegates and each constructor through positional parameter descriptors. A public property such
 * as PagedResultDtoString fetches the type info from Options once and keeps it in its backing
 * field. The Create_ methods build that info. They defer to a runtime custom converter when the
 * options supply one. Otherwise they assemble object metadata from the matching PropInit and
 * CtorParamInit methods. Parameter positions in each CtorParamInit array must line up with the
 * args indices read by the constructor creator.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Quartz.HttpApiContract;

// ReSharper disable RedundantNameQualifier

internal sealed partial class HttpApiJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
{
    /// <summary>
    /// Builds the three property descriptors for PagedResultDto&lt;TriggerRunStatusDto&gt; in the
    /// order Items, HasMore, TotalCount. Getters read the property directly, while setters are
    /// routed through the __GenericAccessors_PagedResultDtoTriggerRunStatusDto_0 helper instead of
    /// assigning on the object.
    /// </summary>
    private static JsonPropertyInfo[] PagedResultDtoTriggerRunStatusDtoPropInit(JsonSerializerOptions options)
    {
        // Sized to exactly three slots. Adding or removing a property means changing this length
        // and every index below together.
        JsonPropertyInfo[] properties = new JsonPropertyInfo[3];

        // Describes Items as a TriggerRunStatusDto array. The locals are named info0, info2 and
        // info4, but they fill slots 0, 1 and 2.
        var info0 = new JsonPropertyInfoValues<global::Quartz.HttpApiContract.TriggerRunStatusDto[]>
        {
            // Marks the member as a public, non-virtual instance property with no custom
            // converter, ignore condition or number handling, so the options' defaults apply to
            // it.
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Quartz.HttpApiContract.PagedResultDto<global::Quartz.HttpApiContract.TriggerRunStatusDto>),
            Converter = null,
            Getter = static obj => ((global::Quartz.HttpApiContract.PagedResultDto<global::Quartz.HttpApiContract.TriggerRunStatusDto>)obj).Items,
            Setter = static (obj, value) => HttpApiJsonContext.__GenericAccessors_PagedResultDtoTriggerRunStatusDto_0<global::Quartz.HttpApiContract.TriggerRunStatusDto>.__set_PagedResultDtoTriggerRunStatusDto_Items((global::Quartz.HttpApiContract.PagedResultDto<global::Quartz.HttpApiContract.TriggerRunStatusDto>)obj, value),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Items",
            JsonPropertyName = null,
            AttributeProviderFactory = () => typeof(global::Quartz.HttpApiContract.PagedResultDto<global::Quartz.HttpApiContract.TriggerRunStatusDto>).GetProperty("Items", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::Quartz.HttpApiContract.TriggerRunStatusDto[]), global::System.Array.Empty<global::System.Type>(), null),
        };

        // Binds the static description to the given options, producing the runtime
        // JsonPropertyInfo for Items.
        properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
        // Items is flagged non-nullable for both reading and writing, so options that enforce
        // nullable annotations reject a null array in either direction.
        properties[0].IsGetNullable = false;
        properties[0].IsSetNullable = false;

        // HasMore is a bool, so no nullability flags are set on it after creation.
        var info2 = new JsonPropertyInfoValues<bool>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Quartz.HttpApiContract.PagedResultDto<global::Quartz.HttpApiContract.TriggerRunStatusDto>),
            Converter = null,
            Getter = static obj => ((global::Quartz.HttpApiContract.PagedResultDto<global::Quartz.HttpApiContract.TriggerRunStatusDto>)obj).HasMore,
            Setter = static (obj, value) => HttpApiJsonContext.__GenericAccessors_PagedResultDtoTriggerRunStatusDto_0<global::Quartz.HttpApiContract.TriggerRunStatusDto>.__set_PagedResultDtoTriggerRunStatusDto_HasMore((global::Quartz.HttpApiContract.PagedResultDto<global::Quartz.HttpApiContract.TriggerRunStatusDto>)obj, value),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "HasMore",
            JsonPropertyName = null,
            AttributeProviderFactory = () => typeof(global::Quartz.HttpApiContract.PagedResultDto<global::Quartz.HttpApiContract.TriggerRunStatusDto>).GetProperty("HasMore", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
        };

        // HasMore fills the second slot, matching constructor parameter position 1.
        properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info2);

        // TotalCount is int?, and leaving the nullability flags untouched lets a JSON null
        // round-trip as a missing count.
        var info4 = new JsonPropertyInfoValues<int?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Quartz.HttpApiContract.PagedResultDto<global::Quartz.HttpApiContract.TriggerRunStatusDto>),
            Converter = null,
            Getter = static obj => ((global::Quartz.HttpApiContract.PagedResultDto<global::Quartz.HttpApiContract.TriggerRunStatusDto>)obj).TotalCount,
            Setter = static (obj, value) => HttpApiJsonContext.__GenericAccessors_PagedResultDtoTriggerRunStatusDto_0<global::Quartz.HttpApiContract.TriggerRunStatusDto>.__set_PagedResultDtoTriggerRunStatusDto_TotalCount((global::Quartz.HttpApiContract.PagedResultDto<global::Quartz.HttpApiContract.TriggerRunStatusDto>)obj, value),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "TotalCount",
            JsonPropertyName = null,
            AttributeProviderFactory = () => typeof(global::Quartz.HttpApiContract.PagedResultDto<global::Quartz.HttpApiContract.TriggerRunStatusDto>).GetProperty("TotalCount", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(int?), global::System.Array.Empty<global::System.Type>(), null),
        };

        // TotalCount fills the last slot, index 2.
        properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info4);

        // Returns the array in the same order the constructor parameters declare.
        return properties;
    }

    /// <summary>
    /// Describes the constructor parameters for PagedResultDto&lt;TriggerRunStatusDto&gt;. Each
    /// Position must equal the args index the creator reads. For example, Position 2 is the value
    /// cast to int? from args[2].
    /// </summary>
    private static JsonParameterInfoValues[] PagedResultDtoTriggerRunStatusDtoCtorParamInit() => new JsonParameterInfoValues[]
    {
        new JsonParameterInfoValues
        {
            // Only TotalCount is marked IsNullable. Items and HasMore are required non-null
            // values, and none of the three has a default value to fall back on.
            Name = "Items",
            ParameterType = typeof(global::Quartz.HttpApiContract.TriggerRunStatusDto[]),
            Position = 0,
            HasDefaultValue = false,
            IsNullable = false,
        },
        new JsonParameterInfoValues
        {
            Name = "HasMore",
            ParameterType = typeof(bool),
            Position = 1,
            HasDefaultValue = false,
            IsNullable = false,
        },
        new JsonParameterInfoValues
        {
            Name = "TotalCount",
            ParameterType = typeof(int?),
            Position = 2,
            HasDefaultValue = false,
            IsNullable = true,
        },
    };

    /// <summary>
    /// Lazily fetches the typed metadata for PagedResultDto&lt;string&gt;. The ??= stores the first
    /// result, so later reads skip the lookup. Two threads reading it for the first time may both
    /// call GetTypeInfo, and the last assignment wins.
    /// </summary>
    public JsonTypeInfo<PagedResultDto<string>> PagedResultDtoString
    {
        // The cast assumes the options return a JsonTypeInfo for exactly PagedResultDto<string>;
        // any other result throws InvalidCastException.
        get => _PagedResultDtoString ??= (JsonTypeInfo<PagedResultDto<string>>)Options.GetTypeInfo(typeof(PagedResultDto<string>));
    }

    /// <summary>
    /// Produces the metadata for PagedResultDto&lt;string&gt;, either from a custom converter
    /// registered at runtime or from the object description built below.
    /// </summary>
    JsonTypeInfo<PagedResultDto<string>> Create_PagedResultDtoString(JsonSerializerOptions options)
    {
        // If the options carry a custom converter for this type, that converter's info is used as
        // is, and the property and constructor descriptions are never built.
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::Quartz.HttpApiContract.PagedResultDto<string>>(options, out JsonTypeInfo<PagedResultDto<string>> jsonTypeInfo))
        {
            JsonObjectInfoValues<global::Quartz.HttpApiContract.PagedResultDto<string>> objectInfo = new JsonObjectInfoValues<global::Quartz.HttpApiContract.PagedResultDto<string>>
            {
                // Rebuilds the object from constructor arguments: args[0] becomes the string
                // array, args[1] is unboxed to bool and args[2] to int?. Property descriptors are
                // created lazily through PagedResultDtoStringPropInit, capturing the same options.
                ObjectWithParameterizedConstructorCreator = static args => new global::Quartz.HttpApiContract.PagedResultDto<string>((string[])args[0], (bool)args[1], (int?)args[2]),
                PropertyMetadataInitializer = _ => PagedResultDtoStringPropInit(options),
                ConstructorParameterMetadataInitializer = PagedResultDtoStringCtorParamInit,
                ConstructorAttributeProviderFactory = () => typeof(global::Quartz.HttpApiContract.PagedResultDto<string>).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, new global::System.Type[]{typeof(string[]), typeof(bool), typeof(int?)}),
                PolymorphismOptions = new JsonPolymorphismOptions(),
            };

            // Turns the description into the runtime type info, using the options passed to this
            // method.
            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::Quartz.HttpApiContract.PagedResultDto<string>>(options, objectInfo);
            // A null NumberHandling leaves number handling to whatever the options specify.
            jsonTypeInfo.NumberHandling = null;
        }
        // Set on both branches, so the converter-based info and the object-based info both report
        // this context as their resolver.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
    /// <summary>
    /// Mirrors the TriggerRunStatusDto version with string elements: three descriptors, Items,
    /// HasMore, TotalCount, with setters routed through __GenericAccessors_PagedResultDtoString_0.
    /// </summary>
    private static JsonPropertyInfo[] PagedResultDtoStringPropInit(JsonSerializerOptions options)
    {
        // Fixed at three entries to match the three constructor parameters.
        JsonPropertyInfo[] properties = new JsonPropertyInfo[3];

        // Items here is a string[]. The element type differs from the first PropInit, but the
        // flags are the same.
        var info0 = new JsonPropertyInfoValues<string[]>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Quartz.HttpApiContract.PagedResultDto<string>),
            Converter = null,
            Getter = static obj => ((global::Quartz.HttpApiContract.PagedResultDto<string>)obj).Items,
            Setter = static (obj, value) => HttpApiJsonContext.__GenericAccessors_PagedResultDtoString_0<string>.__set_PagedResultDtoString_Items((global::Quartz.HttpApiContract.PagedResultDto<string>)obj, value),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Items",
            JsonPropertyName = null,
            AttributeProviderFactory = () => typeof(global::Quartz.HttpApiContract.PagedResultDto<string>).GetProperty("Items", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string[]), global::System.Array.Empty<global::System.Type>(), null),
        };

        // Creates the runtime descriptor for Items against the supplied options.
        properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
        // Items is non-nullable on get and set, the same rule as in the TriggerRunStatusDto
        // variant.
        properties[0].IsGetNullable = false;
        properties[0].IsSetNullable = false;

        // HasMore is a value type and needs no nullability adjustment.
        var info2 = new JsonPropertyInfoValues<bool>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Quartz.HttpApiContract.PagedResultDto<string>),
            Converter = null,
            Getter = static obj => ((global::Quartz.HttpApiContract.PagedResultDto<string>)obj).HasMore,
            Setter = static (obj, value) => HttpApiJsonContext.__GenericAccessors_PagedResultDtoString_0<string>.__set_PagedResultDtoString_HasMore((global::Quartz.HttpApiContract.PagedResultDto<string>)obj, value),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "HasMore",
            JsonPropertyName = null,
            AttributeProviderFactory = () => typeof(global::Quartz.HttpApiContract.PagedResultDto<string>).GetProperty("HasMore", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
        };

        // Stored at index 1, the same position the constructor gives HasMore.
        properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info2);

        // TotalCount stays int?, so an absent total is written as null.
        var info4 = new JsonPropertyInfoValues<int?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Quartz.HttpApiContract.PagedResultDto<string>),
            Converter = null,
            Getter = static obj => ((global::Quartz.HttpApiContract.PagedResultDto<string>)obj).TotalCount,
            Setter = static (obj, value) => HttpApiJsonContext.__GenericAccessors_PagedResultDtoString_0<string>.__set_PagedResultDtoString_TotalCount((global::Quartz.HttpApiContract.PagedResultDto<string>)obj, value),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "TotalCount",
            JsonPropertyName = null,
            AttributeProviderFactory = () => typeof(global::Quartz.HttpApiContract.PagedResultDto<string>).GetProperty("TotalCount", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(int?), global::System.Array.Empty<global::System.Type>(), null),
        };

        // Completes the array; all three slots are filled before it is returned.
        properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info4);
        
        // The order returned here matches PagedResultDtoStringCtorParamInit.
        return properties;
    }

    /// <summary>
    /// Constructor parameter descriptors for PagedResultDto&lt;string&gt;, in positions 0 to 2,
    /// matching the indices cast in Create_PagedResultDtoString.
    /// </summary>
    private static JsonParameterInfoValues[] PagedResultDtoStringCtorParamInit() => new JsonParameterInfoValues[]
    {
        new JsonParameterInfoValues
        {
            // As in the other variant, only TotalCount accepts null, and no parameter has a
            // default.
            Name = "Items",
            ParameterType = typeof(string[]),
            Position = 0,
            HasDefaultValue = false,
            IsNullable = false,
        },
        new JsonParameterInfoValues
        {
            Name = "HasMore",
            ParameterType = typeof(bool),
            Position = 1,
            HasDefaultValue = false,
            IsNullable = false,
        },
        new JsonParameterInfoValues
        {
            Name = "TotalCount",
            ParameterType = typeof(int?),
            Position = 2,
            HasDefaultValue = false,
            IsNullable = true,
        },
    };

    /// <summary>
    /// Lazily fetches and caches the PauseDto metadata, in the same way as PagedResultDtoString.
    /// </summary>
    public JsonTypeInfo<PauseDto> PauseDto
    {
        // The cast requires Options to yield JsonTypeInfo<PauseDto> for this type.
        get => _PauseDto ??= (JsonTypeInfo<PauseDto>)Options.GetTypeInfo(typeof(PauseDto));
    }

    /// <summary>
    /// Builds PauseDto metadata, preferring a runtime custom converter when the options provide
    /// one.
    /// </summary>
    JsonTypeInfo<PauseDto> Create_PauseDto(JsonSerializerOptions options)
    {
        // When a converter is found, jsonTypeInfo comes from it, and the object description below
        // is skipped.
        if (!TryGetTypeInfoForRuntimeCustomConverter<PauseDto>(options, out JsonTypeInfo<PauseDto> jsonTypeInfo))
        {
            // The creator calls the three-argument constructor. args[0] and args[1] are cast to
            // string?, so null is accepted, while args[2] is unboxed to DateTimeOffset and must
            // hold one.
            JsonObjectInfoValues<PauseDto> objectInfo = new JsonObjectInfoValues<PauseDto>
            {
                ObjectWithParameterizedConstructorCreator = static args => new PauseDto((string?)args[0], (string?)args[1], (global::System.DateTimeOffset)args[2]),
                PropertyMetadataInitializer = _ => PauseDtoPropInit(options),
                ConstructorParameterMetadataInitializer = PauseDtoCtorParamInit,
                ConstructorAttributeProviderFactory = () => typeof(PauseDto).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, new global::System.Type[]{typeof(string), typeof(string), typeof(System.DateTimeOffset)}),
                PolymorphismOptions = new JsonPolymorphismOptions(),
            };

            // Creates the object type info from the description and the given options.
            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<PauseDto>(options, objectInfo);
            // Leaves number handling to the options, as for the paged result types.
            jsonTypeInfo.NumberHandling = null;
        }
        // Records this context as the resolver that produced the info before returning it.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

}
