/*
 * Starts each console program under `dotnet` from the test output folder and judges it by staying
 * alive and, for one of them, by the lines it writes.
 */
using System.Diagnostics;

namespace Quartz.Tests;

/// <summary>
/// The two console programs, started as a user starts them.
/// </summary>
public class ProgramTests
{
    private static Process Start(string program, string workingDirectory)
    {
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, program + ".dll"))
        {
            WorkingDirectory = workingDirectory,
            RedirectStandardOutput = true
        };
        return Process.Start(start)!;
    }

    [Fact]
    public void ConsoleProgramKeepsRunningAfterMainReturns()
    {
        using var process = Start("QuartzNetConsole", AppContext.BaseDirectory);
        try
        {
            // Passing means the program has not exited within 2 s. It is killed either way.
            Assert.False(process.WaitForExit(2000));
        }
        finally
        {
            process.Kill();
        }
    }

    [Fact]
    public void SchedulerDemoAppendsHelloJobMessagesEveryTwoSeconds()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        using var process = Start("SchedulerDemo", folder);
        try
        {
            // At a two-second interval, 5.5 s leaves room for two or three messages, which is the
            // range checked below.
            Assert.False(process.WaitForExit(5500));
        }
        finally
        {
            process.Kill();
        }

        // On Windows this rooted path replaces `folder` entirely. Elsewhere it is not rooted, so
        // it names a file called `C:\Log.txt` inside the temp folder, which is the program's
        // working directory.
        var lines = File.ReadAllLines(Path.Combine(folder, @"C:\Log.txt"));
        Assert.InRange(lines.Length, 2, 3);
        Assert.All(lines, line => Assert.StartsWith("Message from HelloJob ", line));
    }
}
