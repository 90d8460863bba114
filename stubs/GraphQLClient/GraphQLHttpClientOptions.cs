// Stand-in for the GraphQL client package's options (the package is not served by the registry).
namespace GraphQL.Client.Http;

public class GraphQLHttpClientOptions
{
   public Uri EndPoint { get; set; } = null!;

   /// <summary>
   /// The endpoint's ws:// (or wss://) twin, used for subscriptions.
   /// </summary>
   public Uri WebSocketEndPoint => new UriBuilder(EndPoint) { Scheme = EndPoint.Scheme == Uri.UriSchemeHttps ? "wss" : "ws" }.Uri;

   /// <summary>
   /// Supplies the payload of the connection_init message sent when a subscription socket opens.
   /// </summary>
   public Func<GraphQLHttpClientOptions, Task<object?>> ConfigureWebSocketConnectionInitPayload { get; set; } = _ => Task.FromResult<object?>(null);
}
