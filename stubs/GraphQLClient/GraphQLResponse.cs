// Stand-in for the GraphQL client package's response types (the package is not served by the registry).
namespace GraphQL;

/// <summary>
/// The "data" and "errors" members of a GraphQL answer.
/// </summary>
public class GraphQLResponse<T>
{
   public T Data { get; set; } = default!;

   public GraphQLError[]? Errors { get; set; }
}

public class GraphQLError
{
   public string Message { get; set; } = string.Empty;
}
