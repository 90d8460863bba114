/*
 * Represents one import package from a domain's import.json and runs its batch types. GetPackages
 * and GetPackage deserialize the list returned by GetSerialization; GetPackage also attaches the
 * Domain and stamps each batch type with a folder name. Post runs all batch types in order, and
 * PostBatch runs one by index. Each run may first call an external API for input, then executes
 * the batch and reports the outcome through a GraphQL mutation found by batch name. It skips
 * reporting in testonly mode or for upload-only batches, then uploads the domain log file. Batch
 * failures become error text instead of being rethrown.
 */
using com.melmetia.import.@extension;
using com.melmetia.import.config;
using GraphQL.Client.Http;
using GraphQL;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;

namespace com.melmetia.import.data;

    internal partial class ImportPackage : AbstractPackage{
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        private const string PACKAGE_FILE = "import.json";
        /// <summary>
        /// The defaults keep the string properties non-null and BatchTypes empty, with Database as
        /// the package type.
        /// </summary>
        public ImportPackage() : base(){
            Name = string.Empty;
            ConnectionString = string.Empty;
            PackageType = PackageType.Database;
            BatchTypes = new List<BatchType>();
        }

        /// <summary>
        /// Unlike GetPackage, the packages returned here get no Domain and no batch PackageName.
        /// </summary>
        public static async Task<List<ImportPackage>> GetPackages(string domain){
            string json = await GetSerialization(PACKAGE_FILE, domain);
            if(!json.ValidString()){
                Log.Error("No import.json found in S3 for domain {0}", domain);
                return new List<ImportPackage>();
            }
            return JsonConvert.DeserializeObject<List<ImportPackage>>(json);
        }

        public static async Task<ImportPackage?> GetPackage(string packageName, string domain){
            //Gets the json from s3 and finds the requested package by the package name
            string json = await GetSerialization(PACKAGE_FILE, domain);
            if(!json.ValidString()){
                Log.Error("No import.json found in S3 for domain {0}", domain);
                return null;
            }
            var packages = JsonConvert.DeserializeObject<List<ImportPackage?>>(json);
            // SingleOrDefault throws if two packages share the name. string.Equals is an ordinal,
            // case-sensitive comparison.
            ImportPackage? package = packages.SingleOrDefault(t => t!.Name.Equals(packageName));
            
            //Load in the domain and the batch type package names
            if(package.ValidObject()){
                package!.Domain = GetDomain(domain);
                //use the folder name
                string folder = package.Folder.ValidString() ? package.Folder : packageName;
                //Go through the batch types and set their package name
                package?.BatchTypes.ForEach(batchType => {
                    // For example, a Folder of "hr_files" stamps every batch with "hr_files"; an
                    // empty Folder uses packageName instead.
                    batchType.PackageName = folder;
                });
            }
            return package;
        }

        /// <summary>
        /// CRON schedule
        /// </summary>
        public string? CronSchedule { get; set; }
        //Use file directory instead of package name
        public string? Folder { get; set; }
        /// <summary>
        /// The mutation accepts a list of CxBatchInput. MutateBatch always sends one element and
        /// reads SummaryMessage from the first result.
        /// </summary>
        private const string MUTATION_QUERY =
        "mutation($data: [CxBatchInput]) {\n" 
            + "            cxBatchs_onSave(data: $data) {\n"
                + "                Id\n"
                + "                Name\n"
                + "                Overwrite\n"
                + "                SummaryMessage\n"
            + "            }\n"
        + "        }" ;

        /// <summary>
        /// Custom task handlers (and files included for logical import ordering)
        /// </summary>
        public List<BatchType> BatchTypes { get; set; }

        /// <summary>
        /// Processes each task and attachment for uploading to symplicity
        /// </summary>
        public async Task Post(){
            // Batch types run sequentially, and each one's mutation and log upload finish before
            // the next starts. An exception escaping ExecuteBatchType stops the loop.
            foreach(BatchType batchType in this.BatchTypes) {
                await ExecuteBatchType(batchType);
            }
        }
        /// <summary>
        /// Processes a requested task and attachment for uploading to symplicity.
        /// </summary>
        /// <param name="batchIndex"></param>
        /// <returns></returns>
        public async Task PostBatch(int batchIndex){
            // The index is not range-checked; a value outside BatchTypes throws
            // ArgumentOutOfRangeException.
            BatchType batchType = this.BatchTypes[batchIndex];
            await ExecuteBatchType(batchType);
        }
        /// <summary>
        /// Executes the specified batch type file and url/connection string.
        /// </summary>
        /// <param name="batchType"></param>
        /// <returns></returns>
        private async Task ExecuteBatchType(BatchType batchType){
            // Domain must already be set, as GetPackage does; the null-forgiving access throws
            // otherwise.
            string localDirectory = Domain!.LocalDirectory;
            JObject? jsonObject = null;
            string errorMessage = "";

            // External packages fetch input JSON from ConnectionString + "/" + the domain name.
            // For example, a base of "base" with domain "east" gives "base/east".
            if(this.PackageType is PackageType.External && this.ConnectionString.ValidString()){
                string apiUrl = this.ConnectionString + "/" + Domain.Name;
                Log.Info($"Calling external API: {apiUrl} | Domain: {Domain}");
                jsonObject = await web.ExternalApiClient.CallAsync(apiUrl);
                // A null or empty response sets errorMessage. This skips execution, but the error
                // is still reported through the mutation.
                if(jsonObject.NullOrEmpty()){
                    errorMessage = $"External API call failed for {apiUrl}";
                    Log.Error($"{errorMessage} | Domain: {Domain}");
                }
            }
            // Each batch works under LocalDirectory/<package name>, which is set before execution.
            batchType.LocalDirectory = Path.Combine(localDirectory,this.Name);
            //if error message end...
            if(errorMessage.EmptyString()){
                try{
                    await batchType.Execute(
                        this.ConnectionString,
                        Domain.Name,
                        this.PackageType,
                        jsonObject);
                }catch(Exception ex){
                    // The exception's message becomes the error reported for the batch record.
                    errorMessage = ex.Message;
                    Log.Error(ex, $"Batch execute failed for {batchType.ImportType} | Domain: {Domain}");
                }
            }
            // Runs whether execution succeeded, failed or was skipped, so the batch record always
            // receives the outcome.
            await MutateBatchType(batchType, errorMessage);
            //Upload log file
            string? logFile = Domain.LogFile;
            if(logFile.ValidString()){
                Log.Info($"Uploading log file {logFile} to bucket {Domain.Bucket}...");
                // The upload happens after every batch type and uses the same key each time, so
                // each upload replaces the previous one.
                await web.S3.UploadObjectAsync(logFile!, Domain.Bucket!, "import/import.log");
            }
            
        }
        /// <summary>
        /// Mutates the Symplicity with the specified type.
        /// </summary>
        /// <param name="batchType"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        private async Task MutateBatchType(BatchType batchType, string errorMessage = ""){
            // The mutation runs only when testonly is false and the batch is not upload-only.
            if(Mutating && !batchType.UploadOnly){
                JObject? mutate =  await MutateBatch(batchType, errorMessage);
                // Reads SummaryMessage from the first element under cxBatchs_onSave. The
                // null-forgiving operators require the response to have that shape.
                Log.Info($"Import of package {this.Name} and type {batchType.ImportType} succeeded with message {mutate!["cxBatchs_onSave"]!.First!["SummaryMessage"]!.ToString()} | Domain: {Domain}");
            }
            else
                Log.Info($"Test mode is {!Mutating} and batch upload-only mode is {batchType.UploadOnly}; {batchType.ImportType} type will not be processed. | Domain: {Domain}");
            
        }
        private static bool Mutating{
            get{
                // Read from ConfigFile on every access rather than cached here.
                return !ConfigFile.Instance.Get<bool>("testonly");

            }
        }
        internal async Task<JObject?> Mutate(string query){
            // The query text is wrapped as "mutation { ... }" and the Data is returned. Any
            // exception becomes an error object keyed "error" instead of propagating.
            try{
                    var request = new GraphQLRequest
                    {
                        Query =
                        "mutation { " + 
                        query +
                        " }"
                    };
                
                using GraphQLHttpClient client = await MakeGQLClient();
                GraphQLResponse<JObject> response = await client.SendMutationAsync<JObject>(request);

                return response.Data;
            }catch(Exception ex){
                return MakeErrorObject("error", "SummaryMessage", ex);
            }
        }
        /// <summary>
        /// Mutates the batch.
        /// </summary>
        /// <param name="batchType">Batch</param>
        /// <param name="errorMessage">Message from process</param>
        /// 
        /// <returns></returns>
        private async Task<JObject?> MutateBatch(BatchType batchType, string errorMessage){

            // We need to find the batch
            int id = await GetBatchId(batchType.BatchName);
            //Create the mutate object
            var m= new BatchTypeMutation(batchType, id){ErrorMessage = errorMessage};
            // GetBatchId returns 0 when no batch matches, and that id is sent unchanged.
            // ErrorMessage is empty on success.
            var request = new GraphQLRequest{
            
                Query = MUTATION_QUERY,
                Variables = new {
                    data=new BatchTypeMutation[]{
                        m
                    }
                }
            };

            try{
                using GraphQLHttpClient client = await MakeGQLClient();
            GraphQLResponse<JObject> response = await client.SendMutationAsync<JObject>(request);
            if(response.Data is null){
                // For example, errors "a" and "b" give "a; b". A response with no data and no
                // errors gives "no data".
                string s = response.Errors is null ? "no data" : string.Join("; ", response.Errors.Select(e => e.Message));
                return MakeErrorObject("cxBatchs_onSave", "SummaryMessage", new Exception(s));
            }

            return response.Data;
            }catch(Exception ex){
                return MakeErrorObject("cxBatchs_onSave", "SummaryMessage", ex);
            }
        }


        private partial record BatchTypeMutation(
            [property: JsonProperty("Id")] int Id,
            [property: JsonProperty("Name")] string Name,
            [property: JsonProperty("ImportType")] string ImportType,
            [property: JsonProperty("Overwrite")] bool Overwrite,
            [property: JsonProperty("Attachments")] List<Attachment> Attachments,
            [property: JsonProperty("ErrorMessage")] string ErrorMessage = "");
        private record Attachment(
            [property: JsonProperty("Id")] int Id,
            [property: JsonProperty("Key")] string Key);

        /// <summary>
        /// Queries cxBatchs filtered by exact Name and returns the first match's Id, or 0 when none
        /// match.
        /// </summary>
        private async Task<int> GetBatchId(string batchName)
        {
            int id = 0;
            string properties =
            "( filters:[ { name: \"Name\" values:[ " +
                
                    batchName.QuotedString()
                    
                +" ] } ] ) \n" +
            "            {\n"+

                "                Name\n"+
                "                Id\n"+
                "                ImportType\n"+
			"\t\t\t}" ;
            var jsonObject = await Query("cxBatchs", properties);
            var results = jsonObject["cxBatchs"];
            if(results!.Any()){
                id =  Convert.ToInt32(results!.First()!["Id"]);
            }
            return id;
        }
    }
