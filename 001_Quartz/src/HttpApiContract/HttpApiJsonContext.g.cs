#nullable enable
#pragma warning disable CS0162, CS0219, CS0618, CS1591, CS8597, SYSLIB1220, SYSLIB1221, SYSLIB1222, SYSLIB1223

namespace Quartz.HttpApiContract
{
    using global::System;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;
    using m0 = global::System.Text.Json.Serialization.JsonNumberHandling;
    using m1 = global::System.Text.Json.Serialization.JsonIgnoreCondition;
    using m2 = global::System.Text.Json.Serialization.JsonUnknownTypeHandling;
    
    internal sealed partial class HttpApiJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        private static JsonPropertyInfo[] UpcomingFireEntryPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[7];
    
            var info0 = new JsonPropertyInfoValues<global::System.DateTimeOffset>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.UpcomingFireEntry),
                Converter = null,
                Getter = static obj => ((global::Quartz.HttpApiContract.UpcomingFireEntry)obj).FireTimeUtc,
                Setter = static (obj, value) => __set_UpcomingFireEntry_FireTimeUtc((global::Quartz.HttpApiContract.UpcomingFireEntry)obj, value),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "FireTimeUtc",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.UpcomingFireEntry).GetProperty("FireTimeUtc", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.DateTimeOffset), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.DateTimeOffset>(options, info0);
            var info1 = new JsonPropertyInfoValues<global::Quartz.HttpApiContract.KeyDto>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.UpcomingFireEntry),
                Converter = null,
                Getter = static obj => ((global::Quartz.HttpApiContract.UpcomingFireEntry)obj).Trigger,
                Setter = static (obj, value) => __set_UpcomingFireEntry_Trigger((global::Quartz.HttpApiContract.UpcomingFireEntry)obj, value),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Trigger",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.UpcomingFireEntry).GetProperty("Trigger", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::Quartz.HttpApiContract.KeyDto), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Quartz.HttpApiContract.KeyDto>(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;
            var info2 = new JsonPropertyInfoValues<global::Quartz.HttpApiContract.KeyDto>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.UpcomingFireEntry),
                Converter = null,
                Getter = static obj => ((global::Quartz.HttpApiContract.UpcomingFireEntry)obj).Job,
                Setter = static (obj, value) => __set_UpcomingFireEntry_Job((global::Quartz.HttpApiContract.UpcomingFireEntry)obj, value),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Job",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.UpcomingFireEntry).GetProperty("Job", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::Quartz.HttpApiContract.KeyDto), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Quartz.HttpApiContract.KeyDto>(options, info2);
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;
            var info3 = new JsonPropertyInfoValues<global::Quartz.HttpApiContract.TriggerState>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.UpcomingFireEntry),
                Converter = null,
                Getter = static obj => ((global::Quartz.HttpApiContract.UpcomingFireEntry)obj).State,
                Setter = static (obj, value) => __set_UpcomingFireEntry_State((global::Quartz.HttpApiContract.UpcomingFireEntry)obj, value),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "State",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.UpcomingFireEntry).GetProperty("State", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::Quartz.HttpApiContract.TriggerState), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Quartz.HttpApiContract.TriggerState>(options, info3);
            var info4 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.UpcomingFireEntry),
                Converter = null,
                Getter = static obj => ((global::Quartz.HttpApiContract.UpcomingFireEntry)obj).ExecutionGroup,
                Setter = static (obj, value) => __set_UpcomingFireEntry_ExecutionGroup((global::Quartz.HttpApiContract.UpcomingFireEntry)obj, value),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ExecutionGroup",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.UpcomingFireEntry).GetProperty("ExecutionGroup", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info4);
            var info5 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.UpcomingFireEntry),
                Converter = null,
                Getter = static obj => ((global::Quartz.HttpApiContract.UpcomingFireEntry)obj).ScheduleDescription,
                Setter = static (obj, value) => __set_UpcomingFireEntry_ScheduleDescription((global::Quartz.HttpApiContract.UpcomingFireEntry)obj, value),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ScheduleDescription",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.UpcomingFireEntry).GetProperty("ScheduleDescription", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info5);
            var info6 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Quartz.HttpApiContract.UpcomingFireEntry),
                Converter = null,
                Getter = static obj => ((global::Quartz.HttpApiContract.UpcomingFireEntry)obj).OnlyTheNext,
                Setter = static (obj, value) => __set_UpcomingFireEntry_OnlyTheNext((global::Quartz.HttpApiContract.UpcomingFireEntry)obj, value),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "OnlyTheNext",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.UpcomingFireEntry).GetProperty("OnlyTheNext", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info6);
            return properties;
        }
    
        private static JsonParameterInfoValues[] UpcomingFireEntryCtorParamInit() => new JsonParameterInfoValues[]
        {
            new JsonParameterInfoValues
            {
                Name = "FireTimeUtc",
                ParameterType = typeof(global::System.DateTimeOffset),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new JsonParameterInfoValues
            {
                Name = "Trigger",
                ParameterType = typeof(global::Quartz.HttpApiContract.KeyDto),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new JsonParameterInfoValues
            {
                Name = "Job",
                ParameterType = typeof(global::Quartz.HttpApiContract.KeyDto),
                Position = 2,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new JsonParameterInfoValues
            {
                Name = "State",
                ParameterType = typeof(global::Quartz.HttpApiContract.TriggerState),
                Position = 3,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new JsonParameterInfoValues
            {
                Name = "ExecutionGroup",
                ParameterType = typeof(string),
                Position = 4,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = true,
            },
            new JsonParameterInfoValues
            {
                Name = "ScheduleDescription",
                ParameterType = typeof(string),
                Position = 5,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = true,
            },
            new JsonParameterInfoValues
            {
                Name = "OnlyTheNext",
                ParameterType = typeof(bool),
                Position = 6,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
        };
    
        public JsonTypeInfo<global::Quartz.HttpApiContract.UpcomingFireEntry[]> UpcomingFireEntryArray => _UpcomingFireEntryArray ??= (JsonTypeInfo<global::Quartz.HttpApiContract.UpcomingFireEntry[]>)Options.GetTypeInfo(typeof(global::Quartz.HttpApiContract.UpcomingFireEntry[]));
        
        private JsonTypeInfo<global::Quartz.HttpApiContract.UpcomingFireEntry[]> Create_UpcomingFireEntryArray(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Quartz.HttpApiContract.UpcomingFireEntry[]>(options, out JsonTypeInfo<global::Quartz.HttpApiContract.UpcomingFireEntry[]> jsonTypeInfo))
            {
                var objectInfo = new JsonCollectionInfoValues<global::Quartz.HttpApiContract.UpcomingFireEntry[]>
                {
                    ObjectCreator = null,
                    SerializeHandler = null,
                    PolymorphismOptions = new JsonPolymorphismOptions(),
                    TypeClassifierFactory = null,
                };
            
                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo<global::Quartz.HttpApiContract.UpcomingFireEntry>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
    
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    
        public JsonTypeInfo<global::Quartz.HttpApiContract.UpcomingFiresResponse> UpcomingFiresResponse => _UpcomingFiresResponse ??= (JsonTypeInfo<global::Quartz.HttpApiContract.UpcomingFiresResponse>)Options.GetTypeInfo(typeof(global::Quartz.HttpApiContract.UpcomingFiresResponse));
        
        private JsonTypeInfo<global::Quartz.HttpApiContract.UpcomingFiresResponse> Create_UpcomingFiresResponse(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Quartz.HttpApiContract.UpcomingFiresResponse>(options, out JsonTypeInfo<global::Quartz.HttpApiContract.UpcomingFiresResponse> jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<global::Quartz.HttpApiContract.UpcomingFiresResponse>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Quartz.HttpApiContract.UpcomingFiresResponse((global::System.DateTimeOffset)args[0], (global::System.DateTimeOffset)args[1], (global::Quartz.HttpApiContract.UpcomingFireEntry[])args[2], (bool)args[3], (global::System.DateTimeOffset?)args[4], (int)args[5]),
                    PropertyMetadataInitializer = _ => UpcomingFiresResponsePropInit(options),
                    ConstructorParameterMetadataInitializer = UpcomingFiresResponseCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Quartz.HttpApiContract.UpcomingFiresResponse).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, new global::System.Type[]{typeof(global::System.DateTimeOffset), typeof(global::System.DateTimeOffset), typeof(global::Quartz.HttpApiContract.UpcomingFireEntry[]), typeof(bool), typeof(global::System.DateTimeOffset?), typeof(int)}, null),
                    SerializeHandler = null,
                    PolymorphismOptions = new JsonPolymorphismOptions(),
                    TypeClassifierFactory = null,
                };
            
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::Quartz.HttpApiContract.UpcomingFiresResponse>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
    
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
#pragma warning restore CS0162, CS0219, CS0618, CS1591, CS8597, SYSLIB1220, SYSLIB1221, SYSLIB1222, SYSLIB1223
#nullable restore
