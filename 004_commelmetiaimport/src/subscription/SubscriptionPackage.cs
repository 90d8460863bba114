/*
 * Loads subscription packages from a JSON package file and opens one GraphQL subscription per
 * distinct object type among a package's subscriptions. When an object event arrives, each
 * dependency id is queried for the union of fields the matching subscriptions need, and each
 * subscription then writes those values with its own SQL. A separate static path subscribes per
 * domain to import events and asks the scheduler to trigger the named package's job. Both paths
 * hand reconnection to SubscribeWithReconnect, passing a callback that re-runs the subscribe
 * method.
 */
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using System.Web;
using com.melmetia.import.data;
using com.melmetia.import.schedule;
using GraphQL;
using GraphQL.Client.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using com.melmetia.import.@extension;

namespace com.melmetia.import.subscription
{
    class SubscriptionPackage : data.AbstractPackage
    {
        private static readonly Logger Log = NLog.LogManager.GetCurrentClassLogger();
        private const string PACKAGE_FILE = "subscription.json";
        private const string IMPORT_EVENT_QUERY = "subscription { importEvent { DomainName PackageName } }";

        private SubscriptionPackage()
        {
            ConnectionString = string.Empty;
            Subscriptions = new List<Subscription>();
        }

        [DataMember(Name = "subscriptions")] public List<Subscription> Subscriptions { get; set; }

        public static async Task<List<SubscriptionPackage>> GetPackages(string domain, string packageFile = PACKAGE_FILE)
        {
            var s = await GetSerialization(packageFile, domain);
            // When the serialization fails ValidString, the method returns an empty list instead
            // of attempting deserialization.
            return s.ValidString() ? JsonConvert.DeserializeObject<List<SubscriptionPackage>>(s) : new List<SubscriptionPackage>();
        }

        public static async Task<SubscriptionPackage?> GetSubscriptionPackage(string domain, string packageName)
        {
            var packages = await GetPackages(domain, PACKAGE_FILE);
            // SingleOrDefault returns null when no package has this name and throws when two or
            // more share it.
            return packages.SingleOrDefault(t => t.Name.Equals(packageName));
        }

        public async Task Start(string domain)
        {
            Domain = GetDomain(domain);
            // Distinct opens one subscription per object type even when several subscriptions
            // share it; ProcessObjectEvent later fans each event out to all of them.
            var subTypes = Subscriptions.Select(t => t.SubscriptionType).Distinct();
            foreach (var subType in subTypes)
            {
                Log.Info("Now listening for " + subType + " events | Domain: " + domain);
                await SubscribeToObjectEvents(subType);
            }
        }
        
        private record EventType(string Event, string Subscription);

        /// <summary>
        /// The getter builds a new dictionary on every access. Object types not listed here are
        /// skipped without logging by SubscribeToObjectEvents.
        /// </summary>
        private static Dictionary<string, EventType> EventTypes => new Dictionary<string, EventType>
        {
            { "Job", new EventType("jobEvent", "JobEventSubscription") },
            { "Allocation", new EventType("allocationEvent", "AllocationEventSubscription") },
            { "TaskDay", new EventType("taskDayEvent", "TaskDayEventSubscription") },
            { "Resource", new EventType("resourceEvent", "ResourceEventSubscription") },
            { "TimeEntry", new EventType("timeEntryEvent", "TimeEntryEventSubscription") }
        };
        
        /// <summary>
        /// Selection set placed after the event field, requesting the event id, object type and
        /// each dependency's id.
        /// </summary>
        private const string EDIT_EVENT = "{\n\t\t\t\tEventId\n\t\t\t\tObjectType\n\t\t\t\tDependencies {\n\t\t\t\t\tId\n\t\t\t\t\tSourceMutationObjectType\n\t\t\t\t}\n\t\t\t}";
        
        private async Task SubscribeToObjectEvents(string objectType)
        {
            if (EventTypes.TryGetValue(objectType, out var eventType))
            {
                // query for dependency resolution: subscription { jobEvent {...} }
                string query = $@"subscription {eventType.Subscription} {{ {eventType.Event} {EDIT_EVENT} }} ";
                var client = await MakeGQLClient();
                SubscribeWithReconnect(client, query,
                    (JObject? data) => ProcessObjectEvent(data, eventType.Event),
                    () => SubscribeToObjectEvents(objectType),
                    objectType + " subscription");
            }
        }

        /// <summary>
        /// Being async void, callers cannot observe its failures, so every exception is caught and
        /// logged here.
        /// </summary>
        private async void ProcessObjectEvent(JObject? jobj, string eventName)
        {
            try
            {
                // The payload is the first child of the event field; a null jobj or a missing
                // field throws and lands in the catch.
                var e = JsonConvert.DeserializeObject<com.melmetia.import.subscription.ObjectEventPayload>(jobj[eventName].First.ToString());
                var objectType = e.ObjectType;
                foreach (var dependency in e.Dependencies)
                {
                    var id = dependency.Id;
                    // Matching uses the ObjectType reported in the payload. The lazy Where query
                    // is enumerated twice, once for the property keys and once for the updates.
                    var subs = Subscriptions.Where(t => t.SubscriptionType.Equals(objectType));
                    Log.Info("Dependency processed for " + objectType + " with Id " + id);
                    // Taking the union of keys lets one query fetch every field that any matching
                    // subscription's Update will look up.
                    var properties = subs.SelectMany(t => t.Properties.Keys).Distinct().ToList();
                    var fieldHash = await MakeFieldHash(id, objectType, properties);
                    Log.Info("The following property values will be used to write to the local data store: " + fieldHash.WritePropertyDictionary());
                    // An exception from one Update skips the remaining subscriptions and
                    // dependencies of this event.
                    foreach (var sub in subs) sub.Update(ConnectionString, fieldHash);
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        private async Task<Dictionary<string, object?>> MakeFieldHash(int id, string objectType, List<string> properties)
        {
            var result = await QueryById(id, objectType, properties);
            var asJArray = result;
            var fieldHash = new Dictionary<string, object?>();
            foreach(var prop in properties)
                fieldHash.Add(prop, asJArray.Single().GetProperty(prop));
            return fieldHash;
        }

        /// <summary>
        /// Process import event messages and trigger the job of the requested package.
        /// </summary>
        private static void ProcessImportEvent(JObject? jobj, string domain)
        {
            try
            {
                if (jobj == null)
                {
                    Log.Warn("Received null import event payload | Domain: " + domain);
                    return;
                }
                // Null-conditional access turns any missing field into null, so such messages are
                // logged at debug level and ignored.
                var packageName = jobj["importEvent"]?["PackageName"]?.ToString();
                if (!packageName.ValidString())
                {
                    Log.Debug("Ignoring non-event message: " + jobj + " | Domain: " + domain);
                    return;
                }
                Log.Info("On-demand import requested for " + packageName + " | Domain: " + domain);
                Scheduler.Instance.TriggerPackageJob(packageName, domain);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to process import event | Domain: " + domain);
            }
        }

        public static async Task SubscribeToImportEvents(Domain domain)
        {
            // Temporary instance whose only job is to build a GraphQL client with this domain set.
            var sp = new SubscriptionPackage { Domain = domain };
            var client = await sp.MakeGQLClient();
            // The connection-init payload carries an Authorization value built from the domain
            // name.
            client.Options.ConfigureWebSocketConnectionInitPayload = _ =>
                Task.FromResult<object?>(new { Authorization = domain.Name + ".tenant-host.example" });
            // On reconnect the whole method runs again, creating a new package and client.
            SubscribeWithReconnect(client, IMPORT_EVENT_QUERY, (JObject? data) => ProcessImportEvent(data, domain.Name),
                () => SubscribeToImportEvents(domain), "Import subscription | Domain: " + domain.Name);
            // SubscribeWithReconnect is not awaited, so this line logs once that call returns,
            // which may be before the subscription is confirmed.
            Log.Info("Now listening for on-demand import events | Domain: " + domain.Name);
        }
    }
}
