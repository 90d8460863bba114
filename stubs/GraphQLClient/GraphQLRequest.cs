// Stand-in for the GraphQL client package's request type (the package is not served by the registry).
namespace GraphQL;

/// <summary>
/// A query, mutation or subscription with its variables, sent as {"query", "variables"}.
/// </summary>
public class GraphQLRequest
{
   public string Query { get; set; } = string.Empty;

   public object? Variables { get; set; }
}
