/*
 * Loads one export package for a domain from export.json, picking it by exact, case-sensitive name
 * and attaching the domain. It then runs the package's batches in list order and uploads the
 * domain's log file to import/import.log in the domain's bucket.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using Newtonsoft.Json;
using com.melmetia.import.extension;
using com.melmetia.import.web;

namespace com.melmetia.import.data {
    class ExportPackage : AbstractPackage {

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private const string PACKAGE_FILE = "export.json";

        internal ExportPackage() {
            Name = string.Empty;
            ConnectionString = string.Empty;
            BatchTypes = new List<BatchType>();
        }

        internal static async Task<ExportPackage> GetPackage(string packageName, string domainName) {
            string package = await GetSerialization(PACKAGE_FILE, domainName);
            var packages = JsonConvert.DeserializeObject<List<ExportPackage>>(package);
            // SingleOrDefault returns null when no entry matches and throws
            // InvalidOperationException when two entries share the name.
            var exportPackage = packages.SingleOrDefault(t => t.Name.Equals(packageName));
            if (exportPackage.ValidObject()) {
                exportPackage.Domain = GetDomain(domainName);
            }
            return exportPackage;
        }

        internal List<BatchType> BatchTypes { get; set; }

        internal async Task Post() {
            var bucket = Domain.Bucket;
            foreach (BatchType batchType in BatchTypes) {
                // No external data is passed, so each batch gets only the connection string, the
                // domain name and the package type.
                await batchType.Execute(ConnectionString, Domain.Name, PackageType);
            }
            var logFilePath = Domain.LogFile;
            if (logFilePath.ValidString()) {
                Log.Info($"Uploading log file {logFilePath} to bucket {bucket}...");
                await S3.UploadObjectAsync(logFilePath, bucket, "import/import.log");
            }
        }

        internal static string MakeBatchName(string packageName, string importType, bool overwrite, bool isFileName = false) {
            // Spaces become hyphens here, so My Pkg, Job, false and true give My-Pkg-Job-Add.csv.
            string batchName = $"{packageName.Replace(" ", "-")}-{importType}-{(overwrite ? "Edit" : "Add")}";
            if (isFileName) {
                batchName += ".csv";
            }
            return batchName;
        }

    }

}
