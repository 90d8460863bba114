namespace Quartz.HttpApiContract;

/// <summary>Default relative paths of the Http API: the Scalar reference page, the OpenAPI and
/// capabilities document anchors, the contract directory and the meta-documents base.</summary>
public sealed class HttpApiPaths(
    string ScalarEndpoint = "api/quartz/explorer",
    string OpenApiEndpointsToken = "api/quartz",
    string OpenApiPerDocumentEndpointsToken = "api/quartz/openapi",
    string CapabilitiesEndpointsToken = "api/quartz/capabilities",
    string ContractDirectoryPath = "api/quartz",
    string MetaDocumentsBasePath = "api/quartz/meta")
{
    /// <summary>Scalar's Http API reference page.</summary>
    public string ScalarEndpoint { get; } = ScalarEndpoint;

    /// <summary>Anchor below which the OpenAPI document is answered.</summary>
    public string OpenApiEndpointsToken { get; } = OpenApiEndpointsToken;

    /// <summary>Anchor below which the per-document OpenAPI documents are answered.</summary>
    public string OpenApiPerDocumentEndpointsToken { get; } = OpenApiPerDocumentEndpointsToken;

    /// <summary>Anchor below which the capabilities document is answered.</summary>
    public string CapabilitiesEndpointsToken { get; } = CapabilitiesEndpointsToken;

    /// <summary>Directory path of the Http API contract.</summary>
    public string ContractDirectoryPath { get; } = ContractDirectoryPath;

    /// <summary>
    /// Each property copies the same-named primary-constructor parameter, so its value is fixed
    /// once the instance is built. Like the other defaults, it sits under "api/quartz".
    /// </summary>
    public string MetaDocumentsBasePath { get; } = MetaDocumentsBasePath;
}
