// Stand-in for the GraphQL client package's HTTP/WebSocket client (the package is not served by the registry).
using System.Net.WebSockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GraphQL.Client.Http;

/// <summary>
/// Sends queries and mutations as JSON over HTTP POST, and runs subscriptions over a WebSocket
/// speaking the graphql-transport-ws protocol.
/// </summary>
public class GraphQLHttpClient : IDisposable
{
   private const string SUB_PROTOCOL = "graphql-transport-ws";

   public GraphQLHttpClient(string endPoint)
   {
      Options = new GraphQLHttpClientOptions { EndPoint = new Uri(endPoint) };
      HttpClient = new HttpClient();
   }

   public GraphQLHttpClientOptions Options { get; }

   public HttpClient HttpClient { get; }

   public Task<GraphQLResponse<T>> SendQueryAsync<T>(GraphQLRequest request, CancellationToken cancellationToken = default) => SendAsync<T>(request, cancellationToken);

   public Task<GraphQLResponse<T>> SendMutationAsync<T>(GraphQLRequest request, CancellationToken cancellationToken = default) => SendAsync<T>(request, cancellationToken);

   /// <summary>
   /// Each observer gets its own socket: connection_init, subscribe, then one OnNext per "next" message
   /// until "complete" (OnCompleted), an "error" or a dropped socket (OnError). Disposing the
   /// subscription closes the socket.
   /// </summary>
   public IObservable<GraphQLResponse<T>> CreateSubscriptionStream<T>(GraphQLRequest request) => new SubscriptionStream<T>(this, request);

   public void Dispose()
   {
      HttpClient.Dispose();
      GC.SuppressFinalize(this);
   }

   private async Task<GraphQLResponse<T>> SendAsync<T>(GraphQLRequest request, CancellationToken cancellationToken)
   {
      using var content = new StringContent(Body(request).ToString(Formatting.None), Encoding.UTF8, "application/json");
      using HttpResponseMessage response = await HttpClient.PostAsync(Options.EndPoint, content, cancellationToken);
      // A failed status throws HttpRequestException in this stub, where the library throws its own
      // GraphQLHttpRequestException.
      response.EnsureSuccessStatusCode();
      return ToResponse<T>(JObject.Parse(await response.Content.ReadAsStringAsync(cancellationToken)));
   }

   private static JObject Body(GraphQLRequest request) => new()
   {
      ["query"] = request.Query,
      ["variables"] = request.Variables is null ? null : JToken.FromObject(request.Variables),
   };

   private static GraphQLResponse<T> ToResponse<T>(JObject message)
   {
      JToken? data = message["data"];
      return new GraphQLResponse<T>
      {
         Data = data is null || data.Type == JTokenType.Null ? default! : data.ToObject<T>()!,
         Errors = message["errors"]?.ToObject<GraphQLError[]>(),
      };
   }

   private sealed class SubscriptionStream<T>(GraphQLHttpClient client, GraphQLRequest request) : IObservable<GraphQLResponse<T>>
   {
      public IDisposable Subscribe(IObserver<GraphQLResponse<T>> observer)
      {
         var cancellation = new CancellationTokenSource();
         _ = Task.Run(() => Run(observer, cancellation.Token));
         return new Unsubscriber(cancellation);
      }

      private async Task Run(IObserver<GraphQLResponse<T>> observer, CancellationToken token)
      {
         try
         {
            using var socket = new ClientWebSocket();
            socket.Options.AddSubProtocol(SUB_PROTOCOL);
            await socket.ConnectAsync(client.Options.WebSocketEndPoint, token);
            object? payload = await client.Options.ConfigureWebSocketConnectionInitPayload(client.Options);
            await Send(socket, new JObject { ["type"] = "connection_init", ["payload"] = payload is null ? null : JToken.FromObject(payload) }, token);
            while (true)
            {
               JObject message = await Receive(socket, token);
               switch ((string?)message["type"])
               {
                  case "connection_ack":
                     // In this stub every subscription opens its own socket and always uses id 1.
                     // The library shares one socket per client and gives each subscription a
                     // distinct id.
                     await Send(socket, new JObject { ["id"] = "1", ["type"] = "subscribe", ["payload"] = Body(request) }, token);
                     break;
                  case "ping":
                     await Send(socket, new JObject { ["type"] = "pong" }, token);
                     break;
                  case "next":
                     observer.OnNext(ToResponse<T>((JObject)message["payload"]!));
                     break;
                  case "error":
                     observer.OnError(new InvalidOperationException("Subscription error: " + message["payload"]));
                     return;
                  case "complete":
                     observer.OnCompleted();
                     return;
               }
            }
         }
         catch (Exception ex) when (!token.IsCancellationRequested)
         {
            observer.OnError(ex);
         }
         catch (Exception)
         {
            // Unsubscribed: the socket is closed on purpose.
         }
      }

      private static Task Send(ClientWebSocket socket, JObject message, CancellationToken token) =>
         socket.SendAsync(Encoding.UTF8.GetBytes(message.ToString(Formatting.None)), WebSocketMessageType.Text, true, token);

      private static async Task<JObject> Receive(ClientWebSocket socket, CancellationToken token)
      {
         var buffer = new byte[8192];
         using var text = new MemoryStream();
         WebSocketReceiveResult result;
         do
         {
            result = await socket.ReceiveAsync(buffer, token);
            if (result.MessageType == WebSocketMessageType.Close)
               throw new WebSocketException($"Socket closed by the server: {result.CloseStatus} {result.CloseStatusDescription}");
            text.Write(buffer, 0, result.Count);
         } while (!result.EndOfMessage);
         return JObject.Parse(Encoding.UTF8.GetString(text.ToArray()));
      }
   }

   private sealed class Unsubscriber(CancellationTokenSource cancellation) : IDisposable
   {
      public void Dispose() => cancellation.Cancel();
   }
}
