/*
 * Describes one import batch taken from a remote CSV name such as job-add.csv, and runs it. It
 * builds a local CSV either from a database query plus post-processing queries or from a JSON
 * response, then uploads that file to the domain's bucket. The import type and the Add/Edit flag
 * drive every derived name: the local and remote paths, the batch name and the JSON keys searched.
 * Instances sort Add batches before Edit ones, then by a fixed import-type rank.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using NLog;
using Newtonsoft.Json.Linq;
using com.melmetia.import.extension;
using com.melmetia.import.web;

namespace com.melmetia.import.data {
    class BatchType : IComparable<BatchType> {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        private const string ADD = "Add";
        private const string EDIT = "Edit";
        private const string FORWARD_SLASH = "/";

        internal BatchType() {
            ImportType = string.Empty;
            Sql = string.Empty;
            PostSql = new List<string>();
            Overwrite = false;
            LocalDirectory = string.Empty;
        }

        /// <summary>
        /// Returns null unless the file name without its extension has exactly one hyphen. For
        /// example, cost-edit.csv gives the name cost-edit and a batch, while job-cost-add.csv
        /// gives null.
        /// </summary>
        internal static BatchType MakeBatchType(string remotePath) {
            BatchType batchType = null;
            string name = Path.GetFileNameWithoutExtension(remotePath);
            if (name.Occurrences("-") == 1) {
                batchType = new BatchType();
                batchType.ParseProperties(name);
            }
            return batchType;
        }

        /// <summary>
        /// Splits on the hyphen. The first part becomes the proper-cased ImportType, and Overwrite
        /// is set only when the second part matches Edit, so any other suffix counts as Add.
        /// </summary>
        private void ParseProperties(string name) {
            List<string> nameProperties = name.Tokenize("-");
            ImportType = nameProperties[0].ToProperCase();
            Overwrite = nameProperties[1].StringEquals(EDIT);
        }

        public string ImportType { get; set; }

        public bool Overwrite { get; set; }

        internal string PackageName { get; set; }

        internal string BatchName => MakeBatchName(PackageName, ImportType, Overwrite);

        public bool UploadOnly { get; set; }

        public string Sql { get; set; }

        public List<string> PostSql { get; set; }

        public string LocalDirectory { get; set; }

        public string CronSchedule { get; set; } // e.g. 0 15 10 * * ? --> at 10:15 am every day

        /// <summary>
        /// Database packages write the CSV from SQL and then rewrite it with each post query;
        /// external packages write it from the JSON response, and one whose response has no data for
        /// this type deletes the file an earlier run left. The upload runs only if a file exists at
        /// LocalPath.
        /// </summary>
        internal async Task Execute(string connectionString, string domain, PackageType packageType, JObject externalData = null) {
            if (packageType.Equals(PackageType.Database)) {
                Log.Info($"Attempting to connect to database | Domain: {domain}");
                using DataProvider dataProvider = DataProvider.GetInstance(connectionString);
                Log.Info($"Executing base SQL for import type {ImportType}...");
                DataTable dataTable = dataProvider.Execute(Sql);
                DataTableToCsv(dataTable);
                ExecutePostSql(domain);
            } else if (packageType.Equals(PackageType.External) && externalData.ValidObject()) {
                string csvData = ExtractCsvFromResponse(externalData);
                // Null means no key matched. A matched key whose text is not a valid string still
                // writes an empty file, so the upload below runs.
                if (csvData != null) {
                    (csvData.ValidString() ? csvData : string.Empty).WriteToFile(LocalPath);
                } else {
                    Log.Warn($"No data for {ImportType} in external response | Domain: {domain}");
                    // Removing the earlier file keeps the upload step below from sending a
                    // previous run's data.
                    if (File.Exists(LocalPath)) {
                        File.Delete(LocalPath);
                    }
                }
            }
            // Reached for every package type, so a file already at LocalPath is uploaded even when
            // neither branch above wrote it.
            if (File.Exists(LocalPath)) {
                string bucket = domain.BucketFromDomain();
                Log.Info($"Uploading file {LocalPath} to bucket {bucket}...");
                await S3.UploadObjectAsync(LocalPath, bucket, RemotePath);
            }
        }

        private string ExtractCsvFromResponse(JObject response) {
            // The first lookup uses the lowercased file stem, for example Job with Overwrite false
            // gives job-add.
            string camelCaseKey = ImportType + "-" + (Overwrite ? EDIT : ADD);
            // The ?? falls through to the pluralized key, compared without regard to case, only
            // when the exact key is absent.
            JToken result = response[camelCaseKey.ToLower()] ?? FindKey(response, MapLambdaKey());
            if (result == null) {
                // As a last resort, takes the first property in document order whose name ends
                // with Attribs, or with Attribs_edit for Edit batches.
                result = FindAttribKey(response);
            }
            return result?.ToString();
        }

        // Lambda output keys are pluralized and lowercased — e.g. job-add.csv → jobs, cost-add.csv → costs
        private string MapLambdaKey() {
            string lower = ImportType.ToLower();
            // A trailing y becomes ies, so Company gives companies and Equipment gives equipments.
            // An Edit batch then appends _edit, giving companies_edit.
            string plural = lower.EndsWith("y") ? lower[..^1] + "ies" : lower + "s";
            return Overwrite ? plural + "_edit" : plural;
        }

        private static JToken FindKey(JObject response, string key) {
            var property = response.Properties().FirstOrDefault(p => p.Name.Equals(key, StringComparison.OrdinalIgnoreCase));
            return property?.Value;
        }

        private JToken FindAttribKey(JObject response) {
            string suffix = Overwrite ? "Attribs_edit" : "Attribs";
            foreach (var property in response.Properties()) {
                if (property.Name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase)) {
                    return property.Value;
                }
            }
            return null;
        }

        private void DataTableToCsv(DataTable dt) {
            StringBuilder content = new StringBuilder();
            var columnNames = dt.Columns.Cast<DataColumn>().Select(column => column.ColumnName);
            // The header row is the column names joined by commas. Each data value is converted
            // with ToNullableString and escaped before joining, and the whole text is written to
            // LocalPath.
            content.AppendLine(columnNames.Concatenate(","));
            foreach (DataRow dataRow in dt.Rows) {
                var rowValues = dataRow.ItemArray.Select(t => t.ToNullableString().EscapeForCsv());
                content.AppendLine(rowValues.Concatenate(","));
            }
            content.ToString().WriteToFile(LocalPath);
        }

        private void ExecutePostSql(string domain) {
            if (PostSql.HasItems()) {
                foreach (string sql in PostSql) {
                    Log.Info($"Executing post-processing SQL for {ImportType}... | Domain: {domain}");
                    ExecuteFromCsv(sql);
                }
            }
        }

        private void ExecuteFromCsv(string sql) {
            // Wraps the SQL in double quotes and backslash-escapes inner quotes, so select "a"
            // becomes "select \"a\"" as one argument.
            string quotedSql = "\"" + sql?.Replace("\"", "\\\"") + "\"";
            string arguments = "-e iso-8859-1 -O -H -d , " + quotedSql;
            // Runs with LocalDirectory as the working directory, so relative file names in the SQL
            // resolve there.
            string data = "q".Execute(arguments, LocalDirectory);
            data.WriteToFile(LocalPath);
        }

        private static string MakeBatchName(string packageName, string importType, bool overwrite) {
            // Spaces in the package name become underscores, so My Pkg, JobCost and true give
            // My_Pkg-JobCost-Edit.
            return $"{packageName.Replace(" ", "_")}-{importType}-{(overwrite ? EDIT : ADD)}";
        }

        public string LocalPath => Path.Combine(LocalDirectory, FileName);

        internal string RemotePath => "import/" + PackageName + FORWARD_SLASH + FileName;

        /// <summary>
        /// The name is lowercased, so JobCost with Overwrite true gives jobcost-edit.csv. For
        /// package Sales, RemotePath is then import/Sales/jobcost-edit.csv.
        /// </summary>
        private string FileName => $"{ImportType}-{(Overwrite ? EDIT : ADD)}.csv".ToLower();

        public int CompareTo(BatchType batchType) {
            // false sorts before true, so every Add batch precedes every Edit batch. Ties fall
            // back to the import-type rank.
            int ret = Overwrite.CompareTo(batchType.Overwrite);
            if (ret == 0) {
                ret = GetSortOrder(ImportType).CompareTo(GetSortOrder(batchType.ImportType));
            }
            return ret;
        }

        private static int GetSortOrder(string importType) {
            // Types missing from the table get its size, 8, so they rank after Contact and tie
            // with each other. The lookup is case-sensitive, so job does not match Job.
            if (!CompareHash.TryGetValue(importType, out int sortOrder)) {
                sortOrder = CompareHash.Count;
            }
            return sortOrder;
        }

        /// <summary>
        /// A new dictionary is built on each access.
        /// </summary>
        private static Dictionary<string, int> CompareHash => new Dictionary<string, int> {
            {"Subcontractor", 0 },
            {"Company", 1 },
            {"Employee", 2 },
            {"Equipment", 3 },
            {"Job", 4 },
            {"JobActivity", 5 },
            {"JobCost", 6 },
            {"Contact", 7 }
        };

    }

}
