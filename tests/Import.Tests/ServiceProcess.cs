/*
 * Writes an appsettings.json holding one domain into a fresh temp folder, then starts the
 * service's assembly under `dotnet` with that folder as its working directory. Lines from stdout
 * and stderr arrive on handler threads and are appended under a lock to one buffer, which Output,
 * WaitForOutput and the tests read. Dispose kills the process tree if it is still running, waits
 * for it, and deletes the folder along with everything the service wrote there.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Import.Tests;

/// <summary>
/// The import service started as a user starts it: its program in a folder holding appsettings.json.
/// </summary>
internal sealed class ServiceProcess : IDisposable
{
   private readonly Process _process;
   private readonly StringBuilder _output = new();

   internal ServiceProcess(string domain, bool testOnly = false)
   {
      Domain = domain;
      Folder = Directory.CreateTempSubdirectory("import-").FullName;
      // LocalDirectory lies inside Folder, so Dispose's recursive delete also removes the
      // service's local files.
      LocalDirectory = Path.Combine(Folder, domain);
      var settings = new JObject {
         ["testonly"] = testOnly,
         ["graphqlendpoint"] = Servers.GraphQL + "/graphql",
         ["domains"] = new JArray(new JObject {
            ["Name"] = domain, ["ApiClient"] = "client", ["ApiSecret"] = "secret", ["LocalDirectory"] = LocalDirectory,
         }),
      };
      File.WriteAllText(Path.Combine(Folder, "appsettings.json"), settings.ToString());
      // The program path comes from the referenced service assembly, so the test runs the build it
      // compiled against.
      string program = typeof(com.melmetia.import.schedule.Scheduler).Assembly.Location;
      _process = new Process { StartInfo = new ProcessStartInfo("dotnet", [program]) {
         WorkingDirectory = Folder, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
      } };
      _process.OutputDataReceived += (_, e) => Append(e.Data);
      _process.ErrorDataReceived += (_, e) => Append(e.Data);
      // The asynchronous line reading can only begin after Start, and the handlers must be
      // attached before it begins.
      _process.Start();
      _process.BeginOutputReadLine();
      _process.BeginErrorReadLine();
   }

   internal string Domain { get; }

   internal string Bucket => "cbd-import-" + Domain;

   internal string Folder { get; }

   internal string LocalDirectory { get; }

   internal string Output { get { lock (_output) return _output.ToString(); } }

   internal Process Process => _process;

   /// <summary>
   /// The GraphQL stand-in's record of this service's importEvent subscription, by its connection_init payload.
   /// </summary>
   internal async Task<JToken?> ImportEventSubscription() =>
      (await Servers.State())["subscribers"]!["importEvent"]!.FirstOrDefault(t => (string?)t["Authorization"] == Domain + ".tenant-host.example");

   /// <summary>
   /// Polls every 200 ms through Servers.Eventually and gives back the text once Output contains
   /// it.
   /// </summary>
   internal Task WaitForOutput(string text, int seconds = 30) =>
      Servers.Eventually(() => Task.FromResult(Output.Contains(text) ? text : null), () => $"No \"{text}\" in the output:\n{Output}", seconds);

   /// <summary>
   /// Ctrl+C: SIGINT to the service.
   /// </summary>
   internal void Interrupt() => Assert.Equal(0, kill(_process.Id, 2));

   public void Dispose()
   {
      // Kill(true) also ends any child processes.
      if (!_process.HasExited)
         _process.Kill(true);
      // Waiting for exit before the delete lets the service release its files.
      _process.WaitForExit();
      _process.Dispose();
      Directory.Delete(Folder, true);
   }

   private void Append(string? line)
   {
      // A null line marks the end of a stream and is not appended.
      if (line != null)
         lock (_output) _output.AppendLine(line);
   }

   /// <summary>
   /// Resolves only on Unix-like systems. It returns 0 on success, and signal 2 is SIGINT.
   /// </summary>
   [DllImport("libc", SetLastError = true)]
   private static extern int kill(int pid, int signal);
}
