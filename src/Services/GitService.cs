/*
 * Runs the git command-line tool in a project folder and turns its text output into the program's
 * model types: a status summary, recent commits, per-day commit counts, changed files and
 * branches. Every call goes through RunGitAsync, which starts one git process with -C pointing at
 * the folder, reads both output streams and returns the exit code with the text. The class holds
 * no fields, so nothing is kept between calls. Read methods return empty lists or null when git
 * cannot be started or the folder is not a repository, and throw InvalidOperationException for
 * other git failures; GetStatusSummaryAsync reports these cases in its Message instead. Write
 * methods go through RunOperationAsync, which reports a missing git as a failed result rather than
 * throwing, and unstaging and branch switching retry with older subcommands when git rejects the
 * newer ones.
 */
using ProjectHub.Models;
using System.Diagnostics;
using System.Globalization;

namespace ProjectHub.Services;

public sealed class GitService : IGitService
{
    /// <summary>
    /// Runs porcelain v2 status first, and spends a second git call on the last commit only when
    /// that succeeds; any earlier failure yields a summary with IsGitRepository false and a Message
    /// but no branch or commit data.
    /// </summary>
    public async Task<GitStatusSummary> GetStatusSummaryAsync(string repoPath, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(repoPath))
        {
            return new GitStatusSummary
            {
                IsGitRepository = false,
                Message = "Project path is empty."
            };
        }

        GitProcessResult status;
        try
        {
            // --porcelain=v2 gives a machine-readable format, and --branch adds the "# branch."
            // header lines that ParseStatusSummary reads for the branch name, upstream and
            // ahead/behind counts.
            status = await RunGitAsync(["status", "--porcelain=v2", "--branch"], repoPath, cancellationToken);
        }
        catch (GitNotInstalledException)
        {
            return new GitStatusSummary
            {
                IsGitRepository = false,
                IsGitInstalled = false,
                Message = "Git is not installed or is not available in PATH."
            };
        }

        if (status.ExitCode != 0)
        {
            // Git may print the not-a-repository message on either stream, so both are checked
            // before falling back to a generic error built from stderr.
            if (IsNotGitRepository(status.StdErr) || IsNotGitRepository(status.StdOut))
            {
                return new GitStatusSummary
                {
                    IsGitRepository = false,
                    Message = "Not a git repository."
                };
            }

            return new GitStatusSummary
            {
                IsGitRepository = false,
                Message = BuildGitError("Could not read git status.", status.StdErr)
            };
        }

        var parsedStatus = ParseStatusSummary(status.StdOut);
        // Null when git log fails or its line cannot be parsed, so LastCommit may be null even
        // though IsGitRepository is true.
        var lastCommit = await TryGetLastCommitAsync(repoPath, cancellationToken);

        return new GitStatusSummary
        {
            IsGitRepository = true,
            IsGitInstalled = true,
            BranchName = parsedStatus.BranchName,
            IsDetached = parsedStatus.IsDetached,
            StagedCount = parsedStatus.StagedCount,
            UnstagedCount = parsedStatus.UnstagedCount,
            UntrackedCount = parsedStatus.UntrackedCount,
            Ahead = parsedStatus.Ahead,
            Behind = parsedStatus.Behind,
            UpstreamName = parsedStatus.UpstreamName,
            LastCommit = lastCommit
        };
    }

    /// <summary>
    /// Asks git log for at most limit commits, one line each in the pipe-separated form that
    /// ParseCommitLines splits. A blank path or a limit of zero or less returns an empty list
    /// without starting git.
    /// </summary>
    public async Task<IReadOnlyList<GitCommit>> GetRecentCommitsAsync(string repoPath, int limit = 20, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(repoPath) || limit <= 0)
        {
            return [];
        }

        GitProcessResult result;
        try
        {
            result = await RunGitAsync(
                [
                    "log",
                    "-n",
                    limit.ToString(CultureInfo.InvariantCulture),
                    "--date=iso",
                    "--pretty=format:%H|%ad|%an|%s"
                ],
                repoPath,
                cancellationToken);
        }
        catch (GitNotInstalledException)
        {
            return [];
        }

        if (result.ExitCode != 0)
        {
            if (IsNotGitRepository(result.StdErr) || IsNotGitRepository(result.StdOut))
            {
                return [];
            }

            // Any other nonzero exit is treated as a real failure and surfaces as an exception
            // carrying git's stderr text.
            throw new InvalidOperationException(BuildGitError("Could not read recent commits.", result.StdErr));
        }

        return ParseCommitLines(result.StdOut);
    }

    /// <summary>
    /// Builds a gap-free series of exactly days points ending today. Git log prints one date per
    /// commit since the cutoff, the dates are tallied in a dictionary, and then every calendar day
    /// in the range is emitted with its tally or zero.
    /// </summary>
    public async Task<IReadOnlyList<DailyCommitCount>> GetDailyCommitCountsAsync(
        string repoPath,
        int days = 30,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(repoPath) || days <= 0)
        {
            return [];
        }

        GitProcessResult result;
        try
        {
            // --date=short prints each commit date as yyyy-MM-dd, the exact pattern TryParseExact
            // expects below.
            result = await RunGitAsync(
                [
                    "log",
                    $"--since={days}.days",
                    "--date=short",
                    "--pretty=format:%ad"
                ],
                repoPath,
                cancellationToken);
        }
        catch (GitNotInstalledException)
        {
            return [];
        }

        if (result.ExitCode != 0)
        {
            if (IsNotGitRepository(result.StdErr) || IsNotGitRepository(result.StdOut))
            {
                return [];
            }

            throw new InvalidOperationException(BuildGitError("Could not read commit activity.", result.StdErr));
        }

        var counts = new Dictionary<DateTime, int>();
        foreach (var line in EnumerateLines(result.StdOut))
        {
            // Lines that do not match the pattern are skipped rather than failing the whole
            // series.
            if (!DateTime.TryParseExact(line, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            {
                continue;
            }

            var normalizedDate = date.Date;
            // Repeated dates add up: three commits printed with the same date leave that day's
            // tally at 3.
            counts[normalizedDate] = counts.TryGetValue(normalizedDate, out var existing)
                ? existing + 1
                : 1;
        }

        var today = DateTime.Today;
        // Example: with days = 7 the range starts six days before today, and the loop adds today
        // minus 6 through today, seven points in all; tallied dates outside that range are
        // dropped.
        var rangeStart = today.AddDays(-(days - 1));
        var points = new List<DailyCommitCount>(days);
        for (var offset = 0; offset < days; offset++)
        {
            var day = rangeStart.AddDays(offset);
            points.Add(new DailyCommitCount
            {
                Date = day,
                CommitCount = counts.TryGetValue(day, out var commitCount) ? commitCount : 0
            });
        }

        return points;
    }

    /// <summary>
    /// Parses porcelain v1 "XY path" lines into one entry per group. An untracked line gives one
    /// Untracked entry; a tracked line gives a Staged entry when X is not a space and an Unstaged
    /// entry when Y is not a space, so "MM a.txt" appears twice.
    /// </summary>
    public async Task<IReadOnlyList<GitFileChange>> GetChangedFilesAsync(string repoPath, CancellationToken cancellationToken = default)
    {
        GitProcessResult result;
        try
        {
            result = await RunGitAsync(["status", "--porcelain=v1"], repoPath, cancellationToken);
        }
        catch (GitNotInstalledException)
        {
            return [];
        }

        if (result.ExitCode != 0)
        {
            if (IsNotGitRepository(result.StdErr) || IsNotGitRepository(result.StdOut))
            {
                return [];
            }

            throw new InvalidOperationException(BuildGitError("Could not read changed files.", result.StdErr));
        }

        var changes = new List<GitFileChange>();
        foreach (var line in EnumerateLines(result.StdOut))
        {
            // Shorter lines cannot hold the two status columns.
            if (line.Length < 2)
            {
                continue;
            }

            if (line.StartsWith("??", StringComparison.Ordinal))
            {
                // Untracked lines read "?? path", so the path starts at index 3; a bare "??" or
                // "?? " yields an empty path and is dropped.
                var untrackedPath = NormalizePorcelainPath(line.Length > 3 ? line[3..] : string.Empty);
                if (!string.IsNullOrWhiteSpace(untrackedPath))
                {
                    changes.Add(new GitFileChange
                    {
                        Group = GitChangeGroup.Untracked,
                        StatusCode = "?",
                        RelativePath = untrackedPath
                    });
                }

                continue;
            }

            // A tracked entry needs the two status characters, the separating space and at least
            // one path character.
            if (line.Length < 4)
            {
                continue;
            }

            var indexStatus = line[0];
            var worktreeStatus = line[1];
            // For a rename such as "R  old.txt -> new.txt", NormalizePorcelainPath keeps only
            // new.txt.
            var relativePath = NormalizePorcelainPath(line[3..]);

            if (string.IsNullOrWhiteSpace(relativePath))
            {
                continue;
            }

            if (indexStatus != ' ')
            {
                changes.Add(new GitFileChange
                {
                    Group = GitChangeGroup.Staged,
                    StatusCode = NormalizeStatusCode(indexStatus),
                    RelativePath = relativePath
                });
            }

            if (worktreeStatus != ' ')
            {
                changes.Add(new GitFileChange
                {
                    Group = GitChangeGroup.Unstaged,
                    StatusCode = NormalizeStatusCode(worktreeStatus),
                    RelativePath = relativePath
                });
            }
        }

        // Sorted by path ignoring case, then by the numeric order of GitChangeGroup, so the staged
        // and unstaged entries of one file sit next to each other.
        return changes
            .OrderBy(item => item.RelativePath, StringComparer.OrdinalIgnoreCase)
            .ThenBy(item => item.Group)
            .ToArray();
    }

    /// <summary>
    /// Reads local branches first, then adds remote-tracking branches from a second git call, and
    /// sorts so that all local branches come before remote ones, each part by name ignoring case.
    /// </summary>
    public async Task<IReadOnlyList<GitBranch>> GetBranchesAsync(string repoPath, CancellationToken cancellationToken = default)
    {
        GitProcessResult result;
        try
        {
            // Each line is "name|marker|upstream": %(HEAD) prints "*" for the checked-out branch,
            // and %(upstream:short) is empty when no upstream is set.
            result = await RunGitAsync(
                [
                    "branch",
                    "--format=%(refname:short)|%(HEAD)|%(upstream:short)"
                ],
                repoPath,
                cancellationToken);
        }
        catch (GitNotInstalledException)
        {
            return [];
        }

        if (result.ExitCode != 0)
        {
            if (IsNotGitRepository(result.StdErr) || IsNotGitRepository(result.StdOut))
            {
                return [];
            }

            throw new InvalidOperationException(BuildGitError("Could not read local branches.", result.StdErr));
        }

        var branches = new List<GitBranch>();
        foreach (var line in EnumerateLines(result.StdOut))
        {
            // Split into at most three parts, "main|*|origin/main" gives Name main, IsCurrent true
            // and Upstream origin/main, while "dev| |" gives IsCurrent false and a null Upstream.
            var parts = line.Split('|', 3);
            if (parts.Length == 0 || string.IsNullOrWhiteSpace(parts[0]))
            {
                continue;
            }

            branches.Add(new GitBranch
            {
                Name = parts[0],
                IsCurrent = parts.Length > 1 && parts[1].Trim() == "*",
                IsRemote = false,
                Upstream = parts.Length > 2 && !string.IsNullOrWhiteSpace(parts[2]) ? parts[2].Trim() : null
            });
        }

        // Keep this list local-first; add remote branches only when not already present.
        var remote = await RunGitAsync(
            [
                "branch",
                "-r",
                "--format=%(refname:short)"
            ],
            repoPath,
            cancellationToken);

        // A failing remote listing is ignored, leaving only the local branches.
        if (remote.ExitCode == 0)
        {
            foreach (var remoteLine in EnumerateLines(remote.StdOut))
            {
                if (string.IsNullOrWhiteSpace(remoteLine) ||
                    branches.Any(item => item.Name.Equals(remoteLine, StringComparison.OrdinalIgnoreCase) && item.IsRemote))
                {
                    continue;
                }

                // Remote entries carry no Upstream and are never marked current.
                branches.Add(new GitBranch
                {
                    Name = remoteLine,
                    IsRemote = true,
                    IsCurrent = false
                });
            }
        }

        // false sorts before true, which puts local branches first.
        return branches
            .OrderBy(item => item.IsRemote)
            .ThenBy(item => item.Name, StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    /// <summary>
    /// "@{u}" names the upstream of the checked-out branch, for example "origin/main". Git exits
    /// nonzero when there is none, and that becomes null, as do empty output and a missing git.
    /// </summary>
    public async Task<string?> GetCurrentUpstreamAsync(string repoPath, CancellationToken cancellationToken = default)
    {
        try
        {
            var result = await RunGitAsync(
                [
                    "rev-parse",
                    "--abbrev-ref",
                    "--symbolic-full-name",
                    "@{u}"
                ],
                repoPath,
                cancellationToken);
            if (result.ExitCode != 0)
            {
                return null;
            }

            var trimmed = result.StdOut.Trim();
            return string.IsNullOrWhiteSpace(trimmed) ? null : trimmed;
        }
        catch (GitNotInstalledException)
        {
            return null;
        }
    }

    public Task<GitOperationResult> StageFilesAsync(
        string repoPath,
        IReadOnlyList<string> paths,
        CancellationToken cancellationToken = default)
    {
        if (paths.Count == 0)
        {
            return Task.FromResult(new GitOperationResult
            {
                Succeeded = true,
                ExitCode = 0
            });
        }

        // The "--" ends git's options, so a path beginning with a dash is still read as a path. An
        // empty list succeeds at once without starting git.
        var args = new List<string>(3 + paths.Count) { "add", "--" };
        args.AddRange(paths);
        return RunOperationAsync(repoPath, args, cancellationToken);
    }

    /// <summary>
    /// Tries "restore --staged" first and retries with "reset HEAD --" on the same paths only when
    /// stderr shows the subcommand or an option is unknown. Any other restore failure is returned
    /// as is. An empty list succeeds without starting git.
    /// </summary>
    public async Task<GitOperationResult> UnstageFilesAsync(
        string repoPath,
        IReadOnlyList<string> paths,
        CancellationToken cancellationToken = default)
    {
        if (paths.Count == 0)
        {
            return new GitOperationResult
            {
                Succeeded = true,
                ExitCode = 0
            };
        }

        var restoreArgs = new List<string>(3 + paths.Count) { "restore", "--staged", "--" };
        restoreArgs.AddRange(paths);
        var restoreResult = await RunOperationAsync(repoPath, restoreArgs, cancellationToken);
        if (restoreResult.Succeeded || !IsUnknownGitSubcommand(restoreResult.StdErr))
        {
            return restoreResult;
        }

        var resetArgs = new List<string>(3 + paths.Count) { "reset", "HEAD", "--" };
        resetArgs.AddRange(paths);
        return await RunOperationAsync(repoPath, resetArgs, cancellationToken);
    }

    public Task<GitOperationResult> StageAllAsync(string repoPath, CancellationToken cancellationToken = default)
    {
        // -A stages new, modified and deleted files across the whole working tree.
        return RunOperationAsync(repoPath, ["add", "-A"], cancellationToken);
    }

    public async Task<GitOperationResult> UnstageAllAsync(string repoPath, CancellationToken cancellationToken = default)
    {
        // The ":/" pathspec means the repository root, so every staged change is unstaged, not
        // only those under the folder git runs in.
        var restoreResult = await RunOperationAsync(repoPath, ["restore", "--staged", ":/"], cancellationToken);
        if (restoreResult.Succeeded || !IsUnknownGitSubcommand(restoreResult.StdErr))
        {
            return restoreResult;
        }

        // Plain "reset" moves the whole index back to HEAD and leaves working tree files as they
        // are.
        return await RunOperationAsync(repoPath, ["reset"], cancellationToken);
    }

    public Task<GitOperationResult> CommitAsync(string repoPath, string message, CancellationToken cancellationToken = default)
    {
        // The message is one argument list entry, so spaces and quotes in it reach git without
        // shell quoting.
        return RunOperationAsync(repoPath, ["commit", "-m", message], cancellationToken);
    }

    public Task<GitOperationResult> PushAsync(string repoPath, CancellationToken cancellationToken = default)
    {
        // With no remote or branch given, git picks the target from its own configuration; a
        // rejected push comes back as a failed result, not an exception.
        return RunOperationAsync(repoPath, ["push"], cancellationToken);
    }

    public Task<GitOperationResult> PullAsync(string repoPath, CancellationToken cancellationToken = default)
    {
        return RunOperationAsync(repoPath, ["pull"], cancellationToken);
    }

    /// <summary>
    /// Tries "git switch" first. A failure not caused by an unknown subcommand, such as a missing
    /// branch, is returned directly; only the unknown-subcommand case falls through to checkout.
    /// </summary>
    public async Task<GitOperationResult> CheckoutBranchAsync(string repoPath, string branch, CancellationToken cancellationToken = default)
    {
        var switchResult = await RunOperationAsync(repoPath, ["switch", branch], cancellationToken);
        if (switchResult.Succeeded)
        {
            return switchResult;
        }

        if (!IsUnknownGitSubcommand(switchResult.StdErr))
        {
            return switchResult;
        }

        // Keep compatibility with older git versions lacking `git switch`.
        return await RunOperationAsync(repoPath, ["checkout", branch], cancellationToken);
    }

    /// <summary>
    /// Uses the same log format as GetRecentCommitsAsync with a limit of one, and returns null
    /// instead of throwing so a status summary can still be built.
    /// </summary>
    private async Task<GitCommit?> TryGetLastCommitAsync(string repoPath, CancellationToken cancellationToken)
    {
        GitProcessResult commit;
        try
        {
            commit = await RunGitAsync(
                [
                    "log",
                    "-n",
                    "1",
                    "--date=iso",
                    "--pretty=format:%H|%ad|%an|%s"
                ],
                repoPath,
                cancellationToken);
        }
        catch (GitNotInstalledException)
        {
            return null;
        }

        if (commit.ExitCode != 0)
        {
            return null;
        }

        // FirstOrDefault gives null when the single line could not be parsed.
        return ParseCommitLines(commit.StdOut).FirstOrDefault();
    }

    /// <summary>
    /// Each line is "sha|date|author|subject"; splitting into at most four parts keeps a subject
    /// that contains "|" whole, and lines with fewer than four parts are skipped.
    /// </summary>
    private static IReadOnlyList<GitCommit> ParseCommitLines(string stdOut)
    {
        var commits = new List<GitCommit>();
        foreach (var line in EnumerateLines(stdOut))
        {
            var parts = line.Split('|', 4);
            if (parts.Length < 4)
            {
                continue;
            }

            // A date that fails to parse becomes default(DateTimeOffset) instead of dropping the
            // commit.
            if (!DateTimeOffset.TryParse(parts[1], CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var date))
            {
                date = default;
            }

            commits.Add(new GitCommit
            {
                Sha = parts[0],
                Date = date,
                Author = parts[2],
                Subject = parts[3]
            });
        }

        return commits;
    }

    /// <summary>
    /// Walks porcelain v2 status lines: the "# branch.head", "# branch.upstream" and "# branch.ab"
    /// headers fill the branch data, "?" lines count untracked files, and "1", "2" and "u" entry
    /// lines add to the staged and unstaged counts from their XY field.
    /// </summary>
    private static ParsedStatusSummary ParseStatusSummary(string stdOut)
    {
        // Starts as detached; only a head header with a real name clears that, so output with no
        // head line or with "(detached)" keeps BranchName "DETACHED".
        var parsed = new ParsedStatusSummary
        {
            BranchName = "DETACHED",
            IsDetached = true
        };

        foreach (var line in EnumerateLines(stdOut))
        {
            if (line.StartsWith("# branch.head ", StringComparison.Ordinal))
            {
                // 14 is the length of "# branch.head ", so the slice starts right after the
                // prefix; the 18 and 12 below follow the same rule for their prefixes.
                var branch = line[14..].Trim();
                if (!string.IsNullOrWhiteSpace(branch) && !branch.Equals("(detached)", StringComparison.OrdinalIgnoreCase))
                {
                    parsed.BranchName = branch;
                    parsed.IsDetached = false;
                }
                continue;
            }

            if (line.StartsWith("# branch.upstream ", StringComparison.Ordinal))
            {
                var upstream = line[18..].Trim();
                parsed.UpstreamName = string.IsNullOrWhiteSpace(upstream) ? null : upstream;
                continue;
            }

            if (line.StartsWith("# branch.ab ", StringComparison.Ordinal))
            {
                // Example: "# branch.ab +3 -1" yields "+3" and "-1", so Ahead is 3 and Behind is
                // 1. Without this line both stay null.
                var values = line[12..].Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                foreach (var value in values)
                {
                    if (value.StartsWith('+')
                        && int.TryParse(value[1..], NumberStyles.Integer, CultureInfo.InvariantCulture, out var ahead))
                    {
                        parsed.Ahead = ahead;
                    }

                    if (value.StartsWith('-')
                        && int.TryParse(value[1..], NumberStyles.Integer, CultureInfo.InvariantCulture, out var behind))
                    {
                        parsed.Behind = behind;
                    }
                }

                continue;
            }

            if (line.StartsWith("? ", StringComparison.Ordinal))
            {
                parsed.UntrackedCount++;
                continue;
            }

            if (line.StartsWith("1 ", StringComparison.Ordinal)
                || line.StartsWith("2 ", StringComparison.Ordinal)
                || line.StartsWith("u ", StringComparison.Ordinal))
            {
                var tokens = line.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                if (tokens.Length < 2)
                {
                    continue;
                }

                // The second token is XY, where "." means unchanged: ".M" counts one unstaged
                // file, "M." one staged, and "MM" counts the file in both.
                var xy = tokens[1];
                if (xy.Length < 2)
                {
                    continue;
                }

                if (xy[0] != '.')
                {
                    parsed.StagedCount++;
                }

                if (xy[1] != '.')
                {
                    parsed.UnstagedCount++;
                }
            }
        }

        return parsed;
    }

    /// <summary>
    /// Trims the path and, for an entry written "old -&gt; new", returns only the part after the
    /// arrow; the length check means text ending in " -&gt; " is kept whole.
    /// </summary>
    private static string NormalizePorcelainPath(string path)
    {
        var trimmed = path.Trim();
        if (string.IsNullOrWhiteSpace(trimmed))
        {
            return string.Empty;
        }

        var renameIndex = trimmed.IndexOf(" -> ", StringComparison.Ordinal);
        if (renameIndex >= 0 && renameIndex + 4 < trimmed.Length)
        {
            return trimmed[(renameIndex + 4)..].Trim();
        }

        return trimmed;
    }

    private static string NormalizeStatusCode(char statusCode)
    {
        // Each listed letter maps to the same letter, so the result always equals statusCode as a
        // one-character string.
        return statusCode switch
        {
            'M' => "M",
            'A' => "A",
            'D' => "D",
            'R' => "R",
            'C' => "C",
            'U' => "U",
            _ => statusCode.ToString()
        };
    }

    /// <summary>
    /// Turns one git call into a GitOperationResult: Succeeded is true only for exit code 0, and
    /// stdout and stderr are kept. A missing git becomes ExitCode -1 with the exception message as
    /// StdErr; other exceptions, cancellation included, reach the caller.
    /// </summary>
    private async Task<GitOperationResult> RunOperationAsync(
        string repoPath,
        IReadOnlyList<string> args,
        CancellationToken cancellationToken)
    {
        GitProcessResult result;
        try
        {
            result = await RunGitAsync(args, repoPath, cancellationToken);
        }
        catch (GitNotInstalledException ex)
        {
            return new GitOperationResult
            {
                Succeeded = false,
                ExitCode = -1,
                StdErr = ex.Message
            };
        }

        return new GitOperationResult
        {
            Succeeded = result.ExitCode == 0,
            ExitCode = result.ExitCode,
            StdOut = result.StdOut,
            StdErr = result.StdErr
        };
    }

    /// <summary>
    /// Handles both \n and \r\n endings and drops empty lines. Lines are not trimmed, so the
    /// leading space of a porcelain v1 status column (" M a.txt") is kept.
    /// </summary>
    private static IEnumerable<string> EnumerateLines(string value)
    {
        return value.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries);
    }

    private static bool IsNotGitRepository(string text)
    {
        // Matches git's message text ignoring case, so it depends on git printing this wording.
        return text.Contains("not a git repository", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsUnknownGitSubcommand(string text)
    {
        // Either phrase means the installed git does not know a newer subcommand or one of its
        // options; this is the only condition that triggers the fallbacks in the unstage and
        // checkout methods.
        return text.Contains("is not a git command", StringComparison.OrdinalIgnoreCase)
               || text.Contains("unknown option", StringComparison.OrdinalIgnoreCase);
    }

    private static string BuildGitError(string prefix, string stdErr)
    {
        // Example: prefix "Could not read git status." with stderr "fatal: bad object\n" gives
        // "Could not read git status. fatal: bad object"; empty stderr leaves just the prefix.
        var trimmed = stdErr.Trim();
        return string.IsNullOrWhiteSpace(trimmed)
            ? prefix
            : $"{prefix} {trimmed}";
    }

    /// <summary>
    /// Starts git with both streams redirected and no window, reads stdout and stderr to the end
    /// while waiting for exit, and returns the exit code with both texts.
    /// </summary>
    private static async Task<GitProcessResult> RunGitAsync(
        IReadOnlyList<string> args,
        string repoPath,
        CancellationToken cancellationToken)
    {
        var startInfo = new ProcessStartInfo
        {
            FileName = "git",
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true,
            WorkingDirectory = repoPath
        };

        // Keep argument escaping deterministic across Windows/macOS.
        startInfo.ArgumentList.Add("-C");
        // -C makes git act on this folder; WorkingDirectory is set too, so the process also starts
        // there.
        startInfo.ArgumentList.Add(repoPath);
        foreach (var arg in args)
        {
            startInfo.ArgumentList.Add(arg);
        }

        using var process = new Process { StartInfo = startInfo };

        try
        {
            // Start throws Win32Exception when the executable cannot be found on PATH; that is
            // turned into GitNotInstalledException so callers can tell a missing tool from a
            // failing command. It also throws when the project folder is gone, and that error
            // passes through as it is.
            process.Start();
        }
        catch (Exception ex) when ((ex is System.ComponentModel.Win32Exception || ex is FileNotFoundException) && Directory.Exists(repoPath))
        {
            throw new GitNotInstalledException(ex);
        }

        // On cancellation the callback kills git and any child processes; errors, such as the
        // process exiting in between, are swallowed. Declared after the process, it is disposed
        // first, so the callback cannot run against a disposed process.
        using var registration = cancellationToken.Register(() =>
        {
            try
            {
                if (!process.HasExited)
                {
                    process.Kill(entireProcessTree: true);
                }
            }
            catch
            {
                // Ignore best-effort termination failures.
            }
        });

        // Both reads start before anything is awaited; draining one stream fully before the other
        // could stall if git filled the other pipe's buffer.
        var stdOutTask = process.StandardOutput.ReadToEndAsync(cancellationToken);
        var stdErrTask = process.StandardError.ReadToEndAsync(cancellationToken);

        // With a cancelled token these awaits throw OperationCanceledException, so callers see
        // cancellation as an exception rather than a result.
        await Task.WhenAll(stdOutTask, stdErrTask, process.WaitForExitAsync(cancellationToken));

        // ExitCode is read only after WaitForExitAsync has completed.
        var exitCode = process.ExitCode;
        var stdOut = await stdOutTask;
        var stdErr = await stdErrTask;

        return new GitProcessResult(exitCode, stdOut, stdErr);
    }

    /// <summary>
    /// Thrown only by RunGitAsync; the methods here that catch it turn it into empty results or
    /// null, a status Message, or a failed operation with ExitCode -1.
    /// </summary>
    private sealed class GitNotInstalledException : Exception
    {
        public GitNotInstalledException(Exception innerException)
            : base("Git executable not found.", innerException)
        {
        }
    }

    /// <summary>
    /// Mutable record filled line by line by ParseStatusSummary and then copied into
    /// GitStatusSummary. Ahead and Behind are nullable so a missing "# branch.ab" line stays
    /// distinct from zero.
    /// </summary>
    private sealed class ParsedStatusSummary
    {
        public string BranchName { get; set; } = "DETACHED";
        public bool IsDetached { get; set; }
        public int StagedCount { get; set; }
        public int UnstagedCount { get; set; }
        public int UntrackedCount { get; set; }
        public int? Ahead { get; set; }
        public int? Behind { get; set; }
        public string? UpstreamName { get; set; }
    }

    /// <summary>
    /// Raw output of one git run: the exit code plus the full, unparsed stdout and stderr text.
    /// </summary>
    private readonly record struct GitProcessResult(int ExitCode, string StdOut, string StdErr);
}
