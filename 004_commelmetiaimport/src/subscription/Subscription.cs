/*
 * Runs a subscription's SQL against the local database, binding each configured property's value
 * from an event's field hash to the parameter name that property maps to.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using com.melmetia.import.schedule;
using Quartz;

namespace com.melmetia.import.subscription
{
    [Serializable]
    [DataContract]
    class Subscription
    {
        [DataMember(Name = "properties")] public Dictionary<string, string> Properties { get; set; }
        [DataMember(Name = "subscriptionType")] public string SubscriptionType { get; set; }
        [DataMember(Name = "sql")] public string Sql { get; set; }

        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        internal void Update(string connectionString, Dictionary<string, object?> fieldHash)
        {
            var parameters = new List<KeyValuePair<string, object>>();
            // Each Properties entry maps a field-hash key to an SQL parameter name; a key absent
            // from fieldHash throws KeyNotFoundException before any SQL runs.
            foreach (var pair in Properties)
                parameters.Add(new KeyValuePair<string, object>(pair.Value, fieldHash[pair.Key]));
            using var provider = data.DataProvider.GetInstance(connectionString);
            provider.ExecuteWithParameters(Sql, parameters);
            Log.Info("Database updated successfully with event dependency of type " + SubscriptionType);
        }
    }
}
