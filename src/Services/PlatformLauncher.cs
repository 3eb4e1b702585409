/*
 * Opens a project folder in the system file manager, in Visual Studio Code or in a terminal,
 * choosing commands by operating system. Each public method first checks that the folder exists
 * and reports failures through the message service instead of throwing. For VS Code, the target is
 * first narrowed by ResolveTargetPath, then launchers are tried in order. Launchers that always
 * start are waited on and judged by their exit code, while direct executables count as success
 * once they start. Process creation for every launch goes through StartProcess.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ProjectHub.Services;

public sealed class PlatformLauncher(IUserMessageService messageService) : IPlatformLauncher
{
    private readonly IUserMessageService _messageService = messageService;

    public async Task OpenFolderAsync(string path)
    {
        try
        {
            if (!Directory.Exists(path))
            {
                await _messageService.ShowErrorAsync("ProjectHub", "Project folder no longer exists on disk.");
                return;
            }

            if (OperatingSystem.IsWindows())
            {
                StartProcess("explorer.exe", Quote(path));
                return;
            }

            if (OperatingSystem.IsMacOS())
            {
                StartProcess("open", Quote(path));
                return;
            }

            // Any platform other than Windows and macOS falls through to xdg-open.
            StartProcess("xdg-open", Quote(path));
        }
        catch (Exception ex)
        {
            // A failure to start the command, or any other exception, ends in an error message
            // rather than propagating to the caller.
            await _messageService.ShowErrorAsync("Unable to open folder", ex.Message);
        }
    }

    /// <summary>
    /// Tries the code command first, then the macOS app, then known Windows install paths. An error
    /// is shown only if none of them succeeds.
    /// </summary>
    public async Task OpenInVSCodeAsync(string folderPath, string? preferredPath = null)
    {
        try
        {
            if (!Directory.Exists(folderPath))
            {
                await _messageService.ShowErrorAsync("ProjectHub", "Project folder no longer exists on disk.");
                return;
            }

            // The target is either folderPath itself or a directory derived from preferredPath.
            var targetPath = ResolveTargetPath(folderPath, preferredPath);
            if (await TryOpenWithCodeCliAsync(targetPath))
            {
                return;
            }

            // open -a starts even when the app is missing, so the attempt is waited on and a
            // non-zero exit counts as failure.
            if (OperatingSystem.IsMacOS() && await TryRunToSuccessAsync("open", "-a \"Visual Studio Code\" " + Quote(targetPath)))
            {
                return;
            }

            if (OperatingSystem.IsWindows() && TryOpenFromWindowsInstall(targetPath))
            {
                return;
            }

            // Reached only when every earlier attempt returned false.
            await _messageService.ShowErrorAsync("VS Code not found", "Could not launch Visual Studio Code. Install the 'code' command or ensure VS Code is installed.");
        }
        catch (Exception ex)
        {
            await _messageService.ShowErrorAsync("Unable to open VS Code", ex.Message);
        }
    }

    public async Task OpenTerminalAsync(string folderPath)
    {
        try
        {
            if (!Directory.Exists(folderPath))
            {
                await _messageService.ShowErrorAsync("ProjectHub", "Project folder no longer exists on disk.");
                return;
            }

            if (OperatingSystem.IsMacOS())
            {
                // Success here means the open process started; its exit status is not checked.
                if (TryStart("open", "-a Terminal " + Quote(folderPath)))
                {
                    return;
                }

                await _messageService.ShowErrorAsync("Terminal not found", "Could not launch Terminal on macOS.");
                return;
            }

            if (OperatingSystem.IsWindows())
            {
                // The folder is passed as the working directory rather than as an argument. Shell
                // execute and a visible window are used so that the console appears. pwsh.exe is
                // tried only if powershell.exe fails to start.
                if (TryStart("powershell.exe", "-NoExit", folderPath, useShellExecute: true, createNoWindow: false) ||
                    TryStart("pwsh.exe", "-NoExit", folderPath, useShellExecute: true, createNoWindow: false))
                {
                    return;
                }

                await _messageService.ShowErrorAsync("PowerShell not found", "Could not launch PowerShell on Windows.");
                return;
            }

            // Platforms other than macOS and Windows get a message instead of a launch.
            await _messageService.ShowErrorAsync("Unsupported platform", "Open Terminal is currently supported on macOS and Windows.");
        }
        catch (Exception ex)
        {
            await _messageService.ShowErrorAsync("Unable to open terminal", ex.Message);
        }
    }

    /// <summary>
    /// Only candidates that exist on disk are tried, in order: Program Files, Program Files (x86),
    /// then the per-user Programs folder. The first one that starts wins.
    /// </summary>
    private static bool TryOpenFromWindowsInstall(string path)
    {
        string[] executables =
        [
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Microsoft VS Code", "Code.exe"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Microsoft VS Code", "Code.exe"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "Microsoft VS Code", "Code.exe")
        ];

        foreach (var executable in executables.Where(File.Exists))
        {
            if (TryStart(executable, Quote(path)))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The catch covers only exceptions thrown before a task is returned. Failures inside the
    /// Windows branch are handled by TryRunToSuccessAsync itself.
    /// </summary>
    private static Task<bool> TryOpenWithCodeCliAsync(string path)
    {
        try
        {
            if (OperatingSystem.IsWindows())
            {
                // On Windows code is a script on PATH, so it is run through cmd.exe rather than
                // started directly. cmd.exe itself always starts, so its exit code tells whether
                // code was found.
                return TryRunToSuccessAsync("cmd.exe", "/c code " + Quote(path));
            }

            // Elsewhere code is started directly. If it is not on PATH, the resulting
            // Win32Exception is turned into false by TryStart.
            return Task.FromResult(TryStart("code", Quote(path)));
        }
        catch (System.ComponentModel.Win32Exception)
        {
            return Task.FromResult(false);
        }
    }

    /// <summary>
    /// For launchers that always start (cmd.exe, open): waits for them and returns true only when
    /// they exit with 0, so a target they cannot find reads as a failure.
    /// </summary>
    private static async Task<bool> TryRunToSuccessAsync(string fileName, string arguments)
    {
        try
        {
            using var process = StartProcess(fileName, arguments);
            // Process.Start can return null when no new process is started, and that case is
            // counted as a failure.
            if (process is null)
            {
                return false;
            }

            await process.WaitForExitAsync();
            return process.ExitCode == 0;
        }
        catch (System.ComponentModel.Win32Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Returns false when the executable cannot be found or started (Win32Exception,
    /// FileNotFoundException). Other exceptions reach the public method's catch.
    /// </summary>
    private static bool TryStart(string fileName, string arguments, string? workingDirectory = null, bool useShellExecute = false, bool createNoWindow = true)
    {
        try
        {
            StartProcess(fileName, arguments, workingDirectory, useShellExecute, createNoWindow);
            return true;
        }
        catch (System.ComponentModel.Win32Exception)
        {
            return false;
        }
        catch (FileNotFoundException)
        {
            return false;
        }
    }

    /// <summary>
    /// A blank workingDirectory falls back to the application's current directory. By default there
    /// is no shell execute and no window.
    /// </summary>
    private static Process? StartProcess(string fileName, string arguments, string? workingDirectory = null, bool useShellExecute = false, bool createNoWindow = true)
    {
        return Process.Start(new ProcessStartInfo
        {
            FileName = fileName,
            Arguments = arguments,
            UseShellExecute = useShellExecute,
            CreateNoWindow = createNoWindow,
            WorkingDirectory = string.IsNullOrWhiteSpace(workingDirectory) ? Environment.CurrentDirectory : workingDirectory
        });
    }

    /// <summary>
    /// Wraps the value in double quotes so that a path with spaces stays one argument; quotes
    /// inside the value are left as they are.
    /// </summary>
    private static string Quote(string value) => $"\"{value}\"";

    /// <summary>
    /// Examples: a preferred file /repo/App/App.sln gives /repo/App. A preferred directory equal to
    /// folderPath, ignoring case and trailing separators, gives folderPath. Another existing
    /// directory such as /repo/App.xcodeproj gives its parent /repo. A null, blank or missing
    /// preferredPath gives folderPath.
    /// </summary>
    private static string ResolveTargetPath(string folderPath, string? preferredPath)
    {
        if (!string.IsNullOrWhiteSpace(preferredPath))
        {
            if (File.Exists(preferredPath))
            {
                var directory = Path.GetDirectoryName(preferredPath);
                if (!string.IsNullOrWhiteSpace(directory) && Directory.Exists(directory))
                {
                    return directory;
                }
            }
            else if (Directory.Exists(preferredPath))
            {
                // Trailing separators are trimmed so that "/repo/" and "/repo" compare equal.
                var sourceRoot = Path.GetFullPath(folderPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                var preferredFullPath = Path.GetFullPath(preferredPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                if (string.Equals(sourceRoot, preferredFullPath, StringComparison.OrdinalIgnoreCase))
                {
                    return folderPath;
                }

                var parent = Directory.GetParent(preferredPath)?.FullName;
                if (!string.IsNullOrWhiteSpace(parent) && Directory.Exists(parent))
                {
                    return parent;
                }
            }
        }

        return folderPath;
    }
}
