/*
 * Guesses which programming languages a folder holds by walking its directories breadth-first and
 * mapping file extensions to language names. Descent stops at depth four and counting stops after
 * 2000 files, so a large tree yields a partial answer. Directories that cannot be listed are
 * skipped. The result is sorted case-insensitively, and it is ["Unknown"] when the root is missing
 * or no extension matched.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ProjectHub.Services;

public sealed class LanguageDetectionService
{
    private const int MaxDepth = 4;
    private const int MaxFiles = 2000;

    /// <summary>
    /// Keys include the leading dot, as Path.GetExtension returns it, so a file with no extension
    /// yields "" and matches nothing. Several keys share one name, for example .c, .h and .hpp, but
    /// the SortedSet keeps each name once.
    /// </summary>
    private static readonly Dictionary<string, string> ExtensionMap = new(StringComparer.OrdinalIgnoreCase)
    {
        [".cs"] = "C#",
        [".cpp"] = "C/C++",
        [".c"] = "C/C++",
        [".h"] = "C/C++",
        [".hpp"] = "C/C++",
        [".py"] = "Python",
        [".swift"] = "Swift",
        [".js"] = "JavaScript/TypeScript",
        [".ts"] = "JavaScript/TypeScript",
        [".java"] = "Java",
        [".kt"] = "Kotlin",
        [".rs"] = "Rust",
        [".go"] = "Go",
        [".html"] = "Web",
        [".css"] = "Web"
    };

    public IReadOnlyList<string> DetectLanguages(string rootPath)
    {
        if (!Directory.Exists(rootPath))
        {
            return ["Unknown"];
        }

        var found = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
        var queue = new Queue<(string Path, int Depth)>();
        var processedFiles = 0;

        queue.Enqueue((rootPath, 0));
        while (queue.Count > 0 && processedFiles < MaxFiles)
        {
            var (path, depth) = queue.Dequeue();
            IEnumerable<string> files = [];
            try
            {
                files = Directory.EnumerateFiles(path);
            }
            catch
            {
                // Ignore unreadable directories.
            }

            foreach (var file in files)
            {
                // The counter is shared across directories. On the 2001st file the break ends this
                // directory's loop, and the while test (2001 < 2000) then ends the whole walk.
                processedFiles++;
                if (processedFiles > MaxFiles)
                {
                    break;
                }

                var ext = Path.GetExtension(file);
                if (ExtensionMap.TryGetValue(ext, out var language))
                {
                    found.Add(language);
                }
            }

            // The root is depth 0, so files are read down to depth 4, but the subdirectories of a
            // depth-4 directory are never queued.
            if (depth >= MaxDepth)
            {
                continue;
            }

            IEnumerable<string> dirs = [];
            try
            {
                dirs = Directory.EnumerateDirectories(path);
            }
            catch
            {
                // Ignore unreadable directories.
            }

            foreach (var dir in dirs)
            {
                queue.Enqueue((dir, depth + 1));
            }
        }

        return found.Count == 0 ? ["Unknown"] : [.. found];
    }
}
