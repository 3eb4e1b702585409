/*
 * Plain data types for git state: a repository status summary, commits, file changes, command
 * results, branches and per-day commit counts. Each type is immutable after initialization, and
 * the computed properties turn stored values into flags and display text.
 */
namespace ProjectHub.Models;

public sealed class GitStatusSummary
{
    /// <summary>
    /// Both flags default to true, so a summary built without setting them reads as a valid
    /// repository with git available.
    /// </summary>
    public bool IsGitRepository { get; init; } = true;
    public bool IsGitInstalled { get; init; } = true;
    public string? Message { get; init; }
    /// <summary>
    /// Stays "DETACHED" unless a branch name is supplied.
    /// </summary>
    public string BranchName { get; init; } = "DETACHED";
    public bool IsDetached { get; init; }
    public int StagedCount { get; init; }
    public int UnstagedCount { get; init; }
    public int UntrackedCount { get; init; }
    public int? Ahead { get; init; }
    public int? Behind { get; init; }
    public string? UpstreamName { get; init; }
    public GitCommit? LastCommit { get; init; }

    /// <summary>
    /// True when any of the three counts is above zero, e.g. 0 staged, 0 unstaged and 2 untracked
    /// counts as dirty.
    /// </summary>
    public bool IsDirty => StagedCount > 0 || UnstagedCount > 0 || UntrackedCount > 0;
    /// <summary>
    /// Both counts must be present; a summary with only Ahead set reports false.
    /// </summary>
    public bool HasAheadBehind => Ahead.HasValue && Behind.HasValue;
    public bool HasUpstream => !string.IsNullOrWhiteSpace(UpstreamName);
}

public sealed class GitCommit
{
    public string Sha { get; init; } = string.Empty;
    public string Author { get; init; } = string.Empty;
    public DateTimeOffset Date { get; init; }
    public string Subject { get; init; } = string.Empty;
    /// <summary>
    /// A 40-character hash yields its first 7 characters, and a hash of 7 or fewer characters is
    /// returned whole.
    /// </summary>
    public string ShortSha => Sha.Length <= 7 ? Sha : Sha[..7];
    /// <summary>
    /// An unset date gives an empty string; otherwise the local time is formatted with the current
    /// culture's short "g" pattern.
    /// </summary>
    public string DateDisplay => Date == default ? string.Empty : Date.LocalDateTime.ToString("g");
}

public sealed class GitFileChange
{
    public string RelativePath { get; init; } = string.Empty;
    public string StatusCode { get; init; } = "?";
    public GitChangeGroup Group { get; init; }
    /// <summary>
    /// Only unstaged and untracked changes can be staged, and only staged ones can be unstaged.
    /// </summary>
    public bool CanStage => Group is GitChangeGroup.Unstaged or GitChangeGroup.Untracked;
    public bool CanUnstage => Group is GitChangeGroup.Staged;
}

public sealed class GitOperationResult
{
    public bool Succeeded { get; init; }
    public string StdOut { get; init; } = string.Empty;
    public string StdErr { get; init; } = string.Empty;
    public int ExitCode { get; init; }

    /// <summary>
    /// Both streams are trimmed first. If only one has text, that one is returned alone; if both
    /// do, stdout comes first, then a newline, then stderr; if both are blank, the result is empty.
    /// </summary>
    public string CombinedOutput
    {
        get
        {
            var stdOut = StdOut.Trim();
            var stdErr = StdErr.Trim();

            if (string.IsNullOrWhiteSpace(stdOut))
            {
                return stdErr;
            }

            if (string.IsNullOrWhiteSpace(stdErr))
            {
                return stdOut;
            }

            return stdOut + Environment.NewLine + stdErr;
        }
    }
}

public sealed class GitBranch
{
    public string Name { get; init; } = string.Empty;
    public bool IsCurrent { get; init; }
    public bool IsRemote { get; init; }
    public string? Upstream { get; init; }
    /// <summary>
    /// Only a local branch that is not already checked out can be switched to.
    /// </summary>
    public bool CanSwitch => !IsCurrent && !IsRemote;
    public string DisplayName => IsCurrent ? $"{Name} (current)" : Name;
}

public sealed class DailyCommitCount
{
    public DateTime Date { get; init; }
    public int CommitCount { get; init; }
    /// <summary>
    /// Always uses the "yyyy-MM-dd" pattern and ignores the time of day.
    /// </summary>
    public string DateLabel => Date.ToString("yyyy-MM-dd");
}
