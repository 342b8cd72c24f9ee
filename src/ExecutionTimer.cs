/*
 * Times a block of code from construction until Dispose, usually through a using statement. It
 * then passes one line of text, holding the name and the whole elapsed milliseconds, to an output
 * callback. The factory methods supply callbacks that append that line to a file or write it to
 * the console.
 */
using System;
using System.Diagnostics;

public class ExecutionTimer : IDisposable
{
    private Stopwatch _stopwatch;
    private string _name;
    private Action<string> _outputAction;

    public ExecutionTimer(string name = null, Action<string> outputAction = null)
    {
        _name = name ?? "Execution";
        _stopwatch = Stopwatch.StartNew();

        if (outputAction != null)
            _outputAction = outputAction;
        else
        {
            // A no-op callback lets Dispose call _outputAction without a null check.
            _outputAction = _ => { };
        }
    }

    public static ExecutionTimer CreateFileLogger(string logFilePath, string name = null)
    {
        return new ExecutionTimer(name, s =>
        {
            // Any exception from the file write is swallowed, so a logging failure never escapes
            // Dispose.
            try
            {
                System.IO.File.AppendAllText(logFilePath, s + Environment.NewLine);
            }
            catch { }
        });
    }

    public static ExecutionTimer CreateConsoleLogger(string name = null)
    {
        return new ExecutionTimer(name, s =>
        {
            Console.WriteLine(s);
        });
    }

    public void Dispose()
    {
        _stopwatch.Stop();
        string resultText = $"{_name} заняло {_stopwatch.ElapsedMilliseconds} мс";
        _outputAction(resultText);
    }
}
