// Stand-in for the CloudWatch NLog target package (not served by the registry): writes events to a local file per log group.
using System.Text;
using NLog.Targets;

namespace NLog.AWS.Logger;

/// <summary>
/// Appends each rendered event to cloudwatch/&lt;LogGroup&gt;.log under the current directory.
/// </summary>
public class AWSTarget : TargetWithLayout
{
   public string LogGroup { get; set; } = string.Empty;

   public string Region { get; set; } = string.Empty;

   public string FilePath => Path.Combine(Directory.GetCurrentDirectory(), "cloudwatch", LogGroup.TrimStart('/') + ".log");

   protected override void Write(LogEventInfo logEvent)
   {
      string path = FilePath;
      Directory.CreateDirectory(Path.GetDirectoryName(path)!);
      File.AppendAllText(path, RenderLogEvent(Layout, logEvent) + Environment.NewLine, Encoding.UTF8);
   }
}
