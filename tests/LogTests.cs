using System.Text.RegularExpressions;
using Master_LORVAREL.Tools;

public class LogTests
{
    [Fact]
    public void ExecutionTimerFileLoggerWritesElapsedTimeOnDispose()
    {
        var file = Path.GetTempFileName();
        using (ExecutionTimer.CreateFileLogger(file, "name"))
        {
            Thread.Sleep(20);
        }

        var match = Regex.Match(File.ReadAllText(file), @"^name заняло (\d+) мс\r?\n$");
        Assert.True(match.Success);
        Assert.True(int.Parse(match.Groups[1].Value) >= 20);
        File.Delete(file);
    }

    [Fact]
    public void ToolsLogAppendsEntriesWithTimeAndChapter()
    {
        var folder = Directory.CreateTempSubdirectory().FullName + Path.DirectorySeparatorChar;
        ToolsLog.pathToLogFile = folder;
        var data = Guid.NewGuid().ToString();

        ToolsLog.Log(data);
        ToolsLog.LogWarning(data);
        ToolsLog.LogError(data);
        ToolsLog.LogFatal(data);

        var chapters = File.ReadAllLines(folder + "log.txt")
            .Select(line => line.Split('\t'))
            .Where(fields => fields[^1] == data)
            .Select(fields =>
            {
                Assert.Equal(3, fields.Length);
                Assert.True(DateTime.TryParseExact(fields[0], "o", null, System.Globalization.DateTimeStyles.RoundtripKind, out _));
                return fields[1];
            });
        Assert.Equal(new[] { "[INFO]", "[WARNING]", "[ERROR]", "[FATAL]" }, chapters);
    }
}
