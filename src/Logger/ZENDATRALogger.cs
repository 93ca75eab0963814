using System.Globalization;
using System.Text;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.ITRechtKanzleiLegalTexts.Logger;

/// <summary>
/// The plugin's own log file below App_Data, one line a message
/// </summary>
public class ZENDATRALogger
{
    private static readonly SemaphoreSlim FileLock = new(1, 1);
    private readonly bool _timestamped;

    /// <param name="timestamped">True: every line starts with the UTC time of its message</param>
    public ZENDATRALogger(bool timestamped)
    {
        _timestamped = timestamped;
    }

    /// <summary>Path of the log file</summary>
    public string GetLogFilePath()
    {
        return EngineContext.Current.Resolve<INopFileProvider>().MapPath($"~/App_Data/{PluginLog.SystemName}.log");
    }

    /// <summary>Appends a message to the log file</summary>
    public async Task LogMessageAsync(string message)
    {
        var line = _timestamped
            ? $"{DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)} UTC {message}"
            : message;
        var path = GetLogFilePath();

        await FileLock.WaitAsync();
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            await File.AppendAllTextAsync(path, line + Environment.NewLine, Encoding.UTF8);
        }
        finally
        {
            FileLock.Release();
        }
    }

    /// <summary>Content of the log file, null without a file</summary>
    public async Task<byte[]> ReadAllBytesAsync()
    {
        var path = GetLogFilePath();
        return File.Exists(path) ? await File.ReadAllBytesAsync(path) : null;
    }

    /// <summary>Deletes the log file</summary>
    public void ClearLogFile()
    {
        var path = GetLogFilePath();
        if (File.Exists(path))
            File.Delete(path);
    }
}
