/*
 * Shared test fixtures. TempFolder owns a unique directory per test and builds files, git
 * repositories and ProjectRepository instances whose database lives inside it. The fakes either
 * record each call or return a fixed answer, so view model tests can assert on what would have
 * been launched, opened or picked without any UI or external program. Git runs the real git
 * executable and fails the test on a non-zero exit code.
 */
using System.Diagnostics;
using ProjectHub.Data;
using ProjectHub.Models;
using ProjectHub.Services;

namespace ProjectHub.Tests;

/// <summary>
/// A folder under the system's temporary folder, removed when the test ends.
/// </summary>
public sealed class TempFolder : IDisposable
{
    /// <summary>
    /// The "N" format gives 32 hex digits with no hyphens; a new GUID per instance keeps parallel
    /// tests in separate folders.
    /// </summary>
    public string Path { get; } = Directory.CreateDirectory(
        System.IO.Path.Combine(System.IO.Path.GetTempPath(), "projecthub-tests", Guid.NewGuid().ToString("N"))).FullName;

    /// <summary>
    /// Every call creates a new instance on the same file path, which tests use to reread saved
    /// data.
    /// </summary>
    public ProjectRepository NewRepository() => new(System.IO.Path.Combine(Path, "data", "projecthub.db"));

    /// <summary>
    /// Writes each file (relative path) with some text, creating its folders.
    /// </summary>
    public string Files(string folder, params string[] relativeFiles)
    {
        var root = System.IO.Path.Combine(Path, folder);
        Directory.CreateDirectory(root);
        foreach (var file in relativeFiles)
        {
            var full = System.IO.Path.Combine(root, file);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(full)!);
            // Each file's text is its own relative path, so every file is non-empty and distinct
            // from the others.
            File.WriteAllText(full, file);
        }

        return root;
    }

    /// <summary>
    /// A repository on branch main with its own identity and one commit of a.txt.
    /// </summary>
    public string Repository(string folder)
    {
        var repo = Files(folder, "a.txt");
        // "-b main" fixes the branch name whatever git's default is. Setting name and email
        // locally lets the commit succeed without any global git configuration.
        Git(repo, "init", "-q", "-b", "main");
        Git(repo, "config", "user.name", "Test");
        Git(repo, "config", "user.email", "test@example.com");
        Git(repo, "add", "-A");
        Git(repo, "commit", "-q", "-m", "first");
        return repo;
    }

    public static string Git(string workingDirectory, params string[] args)
    {
        // ArgumentList passes each argument as a separate value, so a message containing spaces
        // needs no quoting.
        var startInfo = new ProcessStartInfo("git") { WorkingDirectory = workingDirectory, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var arg in args)
        {
            startInfo.ArgumentList.Add(arg);
        }

        using var process = Process.Start(startInfo)!;
        var output = process.StandardOutput.ReadToEnd();
        var error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        // The failure message includes the command and git's stderr.
        Assert.True(process.ExitCode == 0, $"git {string.Join(' ', args)}: {error}");
        // Trimmed so callers can compare output such as "main" directly, without its trailing
        // newline.
        return output.Trim();
    }

    public void Dispose()
    {
        try
        {
            // An IOException, for example from a file still held open, is swallowed so cleanup
            // never fails a test; the folder may then be left behind.
            Directory.Delete(Path, recursive: true);
        }
        catch (IOException)
        {
        }
    }
}

/// <summary>
/// Records each call as "&lt;kind&gt; &lt;path&gt;". When preferredPath is null it interpolates as
/// empty, so the string ends in a space.
/// </summary>
public sealed class RecordingLauncher : IPlatformLauncher
{
    public List<string> Calls { get; } = [];

    public Task OpenFolderAsync(string path)
    {
        Calls.Add($"folder {path}");
        return Task.CompletedTask;
    }

    public Task OpenInVSCodeAsync(string folderPath, string? preferredPath = null)
    {
        Calls.Add($"code {folderPath} {preferredPath}");
        return Task.CompletedTask;
    }

    public Task OpenTerminalAsync(string folderPath)
    {
        Calls.Add($"terminal {folderPath}");
        return Task.CompletedTask;
    }
}

/// <summary>
/// Keeps every model it is handed, in order, so tests can check which project a details window was
/// opened for.
/// </summary>
public sealed class RecordingWindowService : IWindowService
{
    public List<ProjectModel> Opened { get; } = [];

    public Task OpenProjectDetailsAsync(ProjectModel project)
    {
        Opened.Add(project);
        return Task.CompletedTask;
    }
}

/// <summary>
/// Always returns the given path; a null path stands for the user closing the picker without a
/// choice.
/// </summary>
public sealed class FixedFolderPicker(string? path) : IFolderPicker
{
    public Task<string?> PickFolderAsync() => Task.FromResult(path);
}

/// <summary>
/// Answers the import dialog as a user would: confirms with the projects whose names it is given,
/// or cancels when it is given none.
/// </summary>
public sealed class ScriptedImportDialog(params string[] namesToTick) : IImportRootFolderDialogService
{
    public List<string> Shown { get; } = [];

    /// <summary>
    /// Shown accumulates names across every call. The result is confirmed only when at least one
    /// name was given, and the selection is the discovered projects whose names match, so names
    /// that were never discovered are ignored.
    /// </summary>
    public Task<ImportProjectsDialogResult?> ShowImportDialogAsync(string rootFolderPath, IReadOnlyList<DiscoveredProjectModel> discoveredProjects)
    {
        Shown.AddRange(discoveredProjects.Select(project => project.Name));
        return Task.FromResult<ImportProjectsDialogResult?>(new ImportProjectsDialogResult
        {
            IsConfirmed = namesToTick.Length > 0,
            SelectedProjects = discoveredProjects.Where(project => namesToTick.Contains(project.Name)).ToArray()
        });
    }
}
