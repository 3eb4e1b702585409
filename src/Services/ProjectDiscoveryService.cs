/*
 * Scans a folder tree for project folders on a background task. Discover walks directories
 * breadth-first from the full root path and asks DetectProject whether each one is a project. It
 * does not descend into a detected project, into a directory at maxDepth, or into a subdirectory
 * whose name is in SkippedDirectories. DetectProject checks marker files in a fixed priority order
 * and builds a model holding a type and a file to open. ResolvePreferredOpenPath searches a known
 * project folder for an open target using its own order. Listing errors are swallowed and treated
 * as empty folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ProjectHub.Models;

namespace ProjectHub.Services;

public sealed class ProjectDiscoveryService
{
    /// <summary>
    /// Matched by the directory's own name, case-insensitively, at any depth below the root; the
    /// root itself is never checked against this list.
    /// </summary>
    private static readonly HashSet<string> SkippedDirectories = new(StringComparer.OrdinalIgnoreCase)
    {
        "bin", "obj", ".git", "node_modules", ".idea", ".vs", "dist", "build", ".vscode", "config", "configs", "settings", ".settings"
    };

    public Task<IReadOnlyList<DiscoveredProjectModel>> DiscoverProjectsAsync(
        string rootPath,
        int maxDepth = 6,
        IProgress<ProjectDiscoveryProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // The token is passed to Task.Run as well, so a scan cancelled before it starts ends as a
        // cancelled task.
        return Task.Run(() => Discover(rootPath, maxDepth, progress, cancellationToken), cancellationToken);
    }

    private static IReadOnlyList<DiscoveredProjectModel> Discover(
        string rootPath,
        int maxDepth,
        IProgress<ProjectDiscoveryProgress>? progress,
        CancellationToken cancellationToken)
    {
        var discovered = new List<DiscoveredProjectModel>();
        // Keyed by project path, case-insensitively, so the same project folder is added at most
        // once.
        var visited = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var queue = new Queue<(string Path, int Depth)>();
        queue.Enqueue((Path.GetFullPath(rootPath), 0));
        var scannedDirectories = 0;

        while (queue.Count > 0)
        {
            // Checked once per dequeued directory, so cancellation takes effect between
            // directories, not inside a DetectProject call.
            cancellationToken.ThrowIfCancellationRequested();

            var (path, depth) = queue.Dequeue();
            // Every dequeued entry is counted, including one that no longer exists, and each
            // branch below reports progress once for it.
            scannedDirectories++;
            if (!Directory.Exists(path))
            {
                progress?.Report(new ProjectDiscoveryProgress(scannedDirectories, discovered.Count));
                continue;
            }

            var project = DetectProject(path);
            if (project is not null && visited.Add(project.Path))
            {
                discovered.Add(project);
            }

            // A detected project ends its branch: its subfolders are not queued, so projects
            // nested inside it are not found.
            if (project is not null)
            {
                progress?.Report(new ProjectDiscoveryProgress(scannedDirectories, discovered.Count));
                continue;
            }

            // The root is depth 0. With the default maxDepth of 6, directories at depth 6 are
            // still checked for markers but not expanded; with maxDepth 0 only the root is
            // checked.
            if (depth >= maxDepth)
            {
                progress?.Report(new ProjectDiscoveryProgress(scannedDirectories, discovered.Count));
            }
            else
            {
                foreach (var dirPath in EnumerateDirectoriesSafe(path))
                {
                    var dirName = Path.GetFileName(dirPath);
                    if (SkippedDirectories.Contains(dirName))
                    {
                        continue;
                    }

                    queue.Enqueue((dirPath, depth + 1));
                }

                progress?.Report(new ProjectDiscoveryProgress(scannedDirectories, discovered.Count));
            }
        }

        return discovered;
    }

    /// <summary>
    /// Markers are tried in this order: .sln, .csproj, platformio.ini, package.json, pyproject.toml
    /// or requirements.txt, .xcodeproj or Package.swift, CMakeLists.txt or Makefile, any .ini, a
    /// Unity ProjectSettings asset, .uproject, then a .git directory. The first match decides the
    /// result. For example, a folder holding both package.json and CMakeLists.txt is a Node
    /// project. With no match the result is null.
    /// </summary>
    private static DiscoveredProjectModel? DetectProject(string directoryPath)
    {
        var files = EnumerateFilesSafe(directoryPath).ToArray();
        var directories = EnumerateDirectoriesSafe(directoryPath).ToArray();

        // Among several .sln files, the full path that sorts first, ignoring case, wins, and the
        // project is named after that file without its extension.
        var sln = files.Where(file => file.EndsWith(".sln", StringComparison.OrdinalIgnoreCase))
            .OrderBy(file => file, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault();
        if (!string.IsNullOrWhiteSpace(sln))
        {
            return new DiscoveredProjectModel
            {
                Name = Path.GetFileNameWithoutExtension(sln),
                Path = directoryPath,
                ProjectType = ".NET",
                PreferredOpenPath = sln
            };
        }

        var csproj = files.Where(file => file.EndsWith(".csproj", StringComparison.OrdinalIgnoreCase))
            .OrderBy(file => file, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault();
        if (!string.IsNullOrWhiteSpace(csproj))
        {
            return new DiscoveredProjectModel
            {
                Name = Path.GetFileNameWithoutExtension(csproj),
                Path = directoryPath,
                ProjectType = ".NET",
                PreferredOpenPath = csproj
            };
        }

        // Because this comes before the general .ini rule, a folder with platformio.ini is
        // PlatformIO, not INI/Embedded.
        var platformIo = files.Where(file => Path.GetFileName(file).Equals("platformio.ini", StringComparison.OrdinalIgnoreCase))
            .OrderBy(file => file, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault();
        if (!string.IsNullOrWhiteSpace(platformIo))
        {
            return new DiscoveredProjectModel
            {
                Name = new DirectoryInfo(directoryPath).Name,
                Path = directoryPath,
                ProjectType = "PlatformIO",
                PreferredOpenPath = platformIo
            };
        }

        var packageJson = files.FirstOrDefault(file => Path.GetFileName(file).Equals("package.json", StringComparison.OrdinalIgnoreCase));
        if (!string.IsNullOrWhiteSpace(packageJson))
        {
            return BuildFolderProject(directoryPath, "Node", packageJson);
        }

        if (files.Any(file => Path.GetFileName(file).Equals("pyproject.toml", StringComparison.OrdinalIgnoreCase) ||
                              Path.GetFileName(file).Equals("requirements.txt", StringComparison.OrdinalIgnoreCase)))
        {
            // pyproject.toml is preferred. First cannot throw here because the Any check
            // guarantees that one of the two files exists.
            var pythonTarget = files.FirstOrDefault(file => Path.GetFileName(file).Equals("pyproject.toml", StringComparison.OrdinalIgnoreCase))
                               ?? files.First(file => Path.GetFileName(file).Equals("requirements.txt", StringComparison.OrdinalIgnoreCase));

            return BuildFolderProject(directoryPath, "Python", pythonTarget);
        }

        var xcodeProject = directories.Where(dir => dir.EndsWith(".xcodeproj", StringComparison.OrdinalIgnoreCase))
            .OrderBy(dir => dir, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault();
        var swiftPackage = files.FirstOrDefault(file => Path.GetFileName(file).Equals("Package.swift", StringComparison.OrdinalIgnoreCase));
        // An .xcodeproj directory wins over Package.swift for both the name and the open path.
        if (!string.IsNullOrWhiteSpace(swiftPackage) || !string.IsNullOrWhiteSpace(xcodeProject))
        {
            return new DiscoveredProjectModel
            {
                Name = !string.IsNullOrWhiteSpace(xcodeProject)
                    ? Path.GetFileNameWithoutExtension(xcodeProject)
                    : new DirectoryInfo(directoryPath).Name,
                Path = directoryPath,
                ProjectType = "Swift",
                PreferredOpenPath = xcodeProject ?? swiftPackage
            };
        }

        if (files.Any(file => Path.GetFileName(file).Equals("CMakeLists.txt", StringComparison.OrdinalIgnoreCase) ||
                              Path.GetFileName(file).Equals("Makefile", StringComparison.OrdinalIgnoreCase)))
        {
            // CMakeLists.txt is preferred, and First is safe because the Any check above
            // guarantees a match.
            var cmake = files.FirstOrDefault(file => Path.GetFileName(file).Equals("CMakeLists.txt", StringComparison.OrdinalIgnoreCase))
                        ?? files.First(file => Path.GetFileName(file).Equals("Makefile", StringComparison.OrdinalIgnoreCase));
            return BuildFolderProject(directoryPath, "C/C++", cmake);
        }

        // Any file ending in .ini qualifies, and the path that sorts first becomes the open path.
        var iniProject = files.Where(file => file.EndsWith(".ini", StringComparison.OrdinalIgnoreCase))
            .OrderBy(file => file, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault();
        if (!string.IsNullOrWhiteSpace(iniProject))
        {
            return new DiscoveredProjectModel
            {
                Name = new DirectoryInfo(directoryPath).Name,
                Path = directoryPath,
                ProjectType = "INI/Embedded",
                PreferredOpenPath = iniProject
            };
        }

        // Unity is recognised by a file one level down, so it is checked on disk rather than in
        // the top-level listing.
        if (File.Exists(Path.Combine(directoryPath, "ProjectSettings", "ProjectSettings.asset")))
        {
            return BuildFolderProject(directoryPath, "Unity", Path.Combine(directoryPath, "ProjectSettings", "ProjectSettings.asset"));
        }

        var uproject = files.Where(file => file.EndsWith(".uproject", StringComparison.OrdinalIgnoreCase))
            .OrderBy(file => file, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault();
        if (!string.IsNullOrWhiteSpace(uproject))
        {
            return new DiscoveredProjectModel
            {
                Name = Path.GetFileNameWithoutExtension(uproject),
                Path = directoryPath,
                ProjectType = "Unreal",
                PreferredOpenPath = uproject
            };
        }

        // A .git directory alone yields a Git project with no preferred open path.
        if (Directory.Exists(Path.Combine(directoryPath, ".git")))
        {
            return BuildFolderProject(directoryPath, "Git");
        }

        return null;
    }

    /// <summary>
    /// Returns null for a missing folder; otherwise it returns the first non-blank candidate, or
    /// null if none is found.
    /// </summary>
    public string? ResolvePreferredOpenPath(string projectPath)
    {
        if (!Directory.Exists(projectPath))
        {
            return null;
        }

        return ResolvePreferredOpenPathCore(projectPath);
    }

    private static string? ResolvePreferredOpenPathCore(string projectPath)
    {
        var files = EnumerateFilesSafe(projectPath).ToArray();
        var directories = EnumerateDirectoriesSafe(projectPath).ToArray();

        // This order differs from DetectProject's. CMakeLists.txt and Makefile come before
        // package.json and the Python files, Package.swift comes before .xcodeproj, and neither
        // the Unity asset nor .git is a candidate. For example, a Node project that also holds a
        // CMakeLists.txt resolves to the CMakeLists.txt here.
        string?[] candidates =
        [
            FindFirstByExtension(files, ".sln"),
            FindFirstByExtension(files, ".csproj"),
            FindFirstByFileName(files, "platformio.ini"),
            FindFirstByFileName(files, "CMakeLists.txt"),
            FindFirstByFileName(files, "Makefile"),
            FindFirstByFileName(files, "package.json"),
            FindFirstByFileName(files, "pyproject.toml"),
            FindFirstByFileName(files, "requirements.txt"),
            FindFirstByFileName(files, "Package.swift"),
            directories.Where(dir => dir.EndsWith(".xcodeproj", StringComparison.OrdinalIgnoreCase))
                .OrderBy(dir => dir, StringComparer.OrdinalIgnoreCase)
                .FirstOrDefault(),
            FindFirstByExtension(files, ".uproject"),
            FindFirstByExtension(files, ".ini")
        ];

        return candidates.FirstOrDefault(candidate => !string.IsNullOrWhiteSpace(candidate));
    }

    private static DiscoveredProjectModel BuildFolderProject(string path, string projectType, string? preferredOpenPath = null)
    {
        return new DiscoveredProjectModel
        {
            Name = new DirectoryInfo(path).Name,
            Path = path,
            ProjectType = projectType,
            PreferredOpenPath = preferredOpenPath
        };
    }

    /// <summary>
    /// An exception from the listing call yields an empty sequence, so an unreadable folder looks
    /// like a folder with no subdirectories.
    /// </summary>
    private static IEnumerable<string> EnumerateDirectoriesSafe(string path)
    {
        try
        {
            return Directory.EnumerateDirectories(path);
        }
        catch
        {
            return [];
        }
    }

    /// <summary>
    /// An exception from the listing call yields an empty sequence, so an unreadable folder looks
    /// like a folder with no files.
    /// </summary>
    private static IEnumerable<string> EnumerateFilesSafe(string path)
    {
        try
        {
            return Directory.EnumerateFiles(path);
        }
        catch
        {
            return [];
        }
    }

    /// <summary>
    /// Returns the first match in the order the listing produced, without sorting, unlike
    /// FindFirstByExtension.
    /// </summary>
    private static string? FindFirstByFileName(string[] files, string fileName)
    {
        return files.FirstOrDefault(file => Path.GetFileName(file).Equals(fileName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Matches the end of the full path, so ".ini" also matches platformio.ini. Among several
    /// matches, the path that sorts first wins.
    /// </summary>
    private static string? FindFirstByExtension(string[] files, string extension)
    {
        return files.Where(file => file.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
            .OrderBy(file => file, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault();
    }
}
