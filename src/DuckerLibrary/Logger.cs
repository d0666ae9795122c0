using System;
using System.IO;

/// <summary>
/// Appends timestamped lines to the log file, ducker.log in the folder Ducker of the user's
/// application data. It stands outside any namespace, so that DuckerLibrary, UserControls and
/// SelviTec all reach it.
/// </summary>
public class Logger
{
    public static readonly Logger Log = new Logger(Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Ducker", "ducker.log"));

    private readonly string _path;
    private readonly object _sync = new object();

    public Logger(string path)
    {
        _path = path;
    }

    public void AddEntry(string entry)
    {
        lock (_sync)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.AppendAllText(_path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + entry + Environment.NewLine);
        }
    }
}
