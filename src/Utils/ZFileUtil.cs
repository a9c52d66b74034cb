// Game code missing from the first commit: whole-file text reads and writes.
using System.IO;

public static class ZFileUtil
{
    /// <summary>
    /// The file's text, or null when there is no such file.
    /// </summary>
    public static string ReadString(string path)
    {
        return File.Exists(path) ? File.ReadAllText(path) : null;
    }

    public static void WriteString(string path, string content)
    {
        var dir = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(dir))
        {
            Directory.CreateDirectory(dir);
        }
        File.WriteAllText(path, content);
    }
}
