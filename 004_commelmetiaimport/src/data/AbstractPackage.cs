using System.Net.Http.Headers;
using System.Text;
using com.melmetia.import.@extension;
using com.melmetia.import.config;
using com.melmetia.import.web;
using GraphQL;
using GraphQL.Client.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;

namespace com.melmetia.import.data;

    /// <summary>
    /// What import, export and subscription packages share: the package file from the domain's bucket,
    /// the owning domain, and the GraphQL calls made for it.
    /// </summary>
    internal abstract class AbstractPackage{
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Setting holding the GraphQL API's URL, e.g. http://127.0.0.1:4350/graphql
        /// </summary>
        internal const string GRAPHQL_ENDPOINT = "graphqlendpoint";
        /// <summary>
        /// Package files live beside the uploads, under import/ in the domain's bucket.
        /// </summary>
        private const string PACKAGE_FOLDER = "import/";
        private static readonly TimeSpan RECONNECT_DELAY = TimeSpan.FromSeconds(5);

        public static List<Domain> Domains { get; set; } = new List<Domain>();

        public string Name { get; set; } = string.Empty;

        public string ConnectionString { get; set; } = string.Empty;

        public PackageType PackageType { get; set; }

        [JsonIgnore]
        public Domain? Domain { get; set; }

        /// <summary>
        /// The text of import.json, export.json or subscription.json from import/ in the domain's
        /// bucket; empty when it is missing or can't be read.
        /// </summary>
        protected static async Task<string> GetSerialization(string packageFile, string domainName){
            string bucket = domainName.BucketFromDomain();
            try{
                return await S3.GetObjectAsStringAsync(bucket, PACKAGE_FOLDER + packageFile);
            }catch(Exception ex){
                Log.Error(ex, $"Could not read {packageFile} from bucket {bucket} | Domain: {domainName}");
                return string.Empty;
            }
        }

        protected static Domain GetDomain(string domainName){
            return Domains.First(t => t.Name.Equals(domainName));
        }

        /// <summary>
        /// A client for the GraphQL endpoint setting, signed in with the domain's API client and secret.
        /// </summary>
        protected Task<GraphQLHttpClient> MakeGQLClient(){
            var client = new GraphQLHttpClient(ConfigFile.Instance.GetString(GRAPHQL_ENDPOINT));
            if(Domain!.ApiClient.ValidString()){
                string credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{Domain.ApiClient}:{Domain.ApiSecret}"));
                client.HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);
            }
            return Task.FromResult(client);
        }

        /// <summary>
        /// Runs query { objectName properties } and returns its data.
        /// </summary>
        protected async Task<JObject> Query(string objectName, string properties){
            using GraphQLHttpClient client = await MakeGQLClient();
            var request = new GraphQLRequest{ Query = "query { " + objectName + properties + " }" };
            GraphQLResponse<JObject> response = await client.SendQueryAsync<JObject>(request);
            return response.Data ?? throw new InvalidOperationException(ErrorText(response.Errors));
        }

        /// <summary>
        /// The records of the object type with that Id, asked for like cxBatchs: by a filter on its
        /// plural field (Job gives jobs, TimeEntry gives timeEntrys).
        /// </summary>
        protected async Task<JArray> QueryById(int id, string objectType, List<string> properties){
            string objectName = char.ToLowerInvariant(objectType[0]) + objectType[1..] + "s";
            string filter = "( filters:[ { name: \"Id\" values:[ " + id.ToString().QuotedString() + " ] } ] ) { " + properties.Concatenate(" ") + " }";
            JObject data = await Query(objectName, filter);
            return (JArray)data[objectName]!;
        }

        /// <summary>
        /// { rootName: [ { fieldName: message } ] }, shaped like a mutation's list answer.
        /// </summary>
        protected static JObject MakeErrorObject(string rootName, string fieldName, Exception ex){
            return new JObject{ [rootName] = new JArray(new JObject{ [fieldName] = ex.Message }) };
        }

        /// <summary>
        /// Passes each message's data to onData. When the subscription fails or ends, the client is
        /// disposed and, after a pause, resubscribe makes a new one.
        /// </summary>
        protected static void SubscribeWithReconnect(GraphQLHttpClient client, string query, Action<JObject?> onData, Func<Task> resubscribe, string description){
            IDisposable? subscription = null;
            int ended = 0;
            void Reconnect(string reason){
                if(Interlocked.Exchange(ref ended, 1) == 1) return;
                Log.Warn($"{description} ended ({reason}); reconnecting in {RECONNECT_DELAY.TotalSeconds} s");
                subscription?.Dispose();
                client.Dispose();
                Task.Delay(RECONNECT_DELAY).ContinueWith(async _ => {
                    try{
                        await resubscribe();
                    }catch(Exception ex){
                        Log.Error(ex, $"{description} could not reconnect");
                    }
                });
            }
            var observer = new ResponseObserver(response => onData(response.Data), ex => Reconnect(ex.Message), () => Reconnect("completed"));
            subscription = client.CreateSubscriptionStream<JObject>(new GraphQLRequest{ Query = query }).Subscribe(observer);
        }

        private static string ErrorText(GraphQLError[]? errors) => errors is null ? "no data" : string.Join("; ", errors.Select(e => e.Message));

        private sealed class ResponseObserver(Action<GraphQLResponse<JObject>> onNext, Action<Exception> onError, Action onCompleted) : IObserver<GraphQLResponse<JObject>>{
            public void OnNext(GraphQLResponse<JObject> value) => onNext(value);
            public void OnError(Exception error) => onError(error);
            public void OnCompleted() => onCompleted();
        }
    }
