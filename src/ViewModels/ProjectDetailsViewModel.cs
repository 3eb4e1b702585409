/*
 * Backs a project details view. It shows project metadata, loads git status, file changes,
 * branches, upstream, recent commits and daily activity through IGitService, and runs the stage,
 * commit, push, pull and branch-switch commands. Every command that changes the repository goes
 * through RunGitActionAsync, which logs the outcome and turns exceptions into failed results, and
 * then calls RefreshAllGitDataAsync to reload all git data. Busy flags and the loaded status
 * summary feed computed enablement properties, and the generated On...Changed hooks raise
 * notifications for those computed values by hand. A lifetime cancellation source, cancelled in
 * Dispose, is linked into every refresh and action token.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using Avalonia;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ProjectHub.Data;
using ProjectHub.Models;
using ProjectHub.Services;

namespace ProjectHub.ViewModels;

public partial class ProjectDetailsViewModel : ProjectEditorViewModel, IDisposable
{
    /// <summary>
    /// Number of days of daily commit counts requested from the git service; the chart and the
    /// top-days list are built from whatever rows come back.
    /// </summary>
    private const int ActivityWindowDays = 30;
    /// <summary>
    /// These constants set the coordinate space of ActivityPoints: x runs from 0 to ChartWidth, and
    /// y runs from ChartVerticalPadding at the highest count down to ChartHeight minus the padding
    /// at zero, so points land in a 900 by 200 box.
    /// </summary>
    private const double ChartWidth = 900;
    private const double ChartHeight = 200;
    private const double ChartVerticalPadding = 12;

    private readonly ProjectModel _project;
    private readonly IPlatformLauncher _platformLauncher;
    private readonly IGitService _gitService;
    private readonly ProjectRepository _repository;
    /// <summary>
    /// Token source of the refresh in progress; it is replaced when a refresh starts and nulled
    /// when that same refresh finishes.
    /// </summary>
    private CancellationTokenSource? _refreshCts;
    /// <summary>
    /// Cancelled only in Dispose; every refresh and action token is linked to it, so disposing
    /// cancels in-flight git work.
    /// </summary>
    private readonly CancellationTokenSource _lifetimeCts = new();

    /// <summary>
    /// Last status loaded, null until the first refresh returns; the visibility flags, display
    /// strings and dirty-branch check all derive from it.
    /// </summary>
    [ObservableProperty]
    private GitStatusSummary? statusSummary;

    [ObservableProperty]
    private bool isRefreshing;

    [ObservableProperty]
    private bool isStatusLoading;

    [ObservableProperty]
    private bool isCommitsLoading;

    [ObservableProperty]
    private bool isActivityLoading;

    [ObservableProperty]
    private bool isChangesBusy;

    [ObservableProperty]
    private bool isBranchesBusy;

    [ObservableProperty]
    private bool isStageOperationBusy;

    [ObservableProperty]
    private bool isCommitBusy;

    [ObservableProperty]
    private bool isPushBusy;

    [ObservableProperty]
    private bool isPullBusy;

    [ObservableProperty]
    private bool isSwitchBranchBusy;

    /// <summary>
    /// When non-blank, this text suppresses the "no recent commits" and "no activity" empty-state
    /// flags.
    /// </summary>
    [ObservableProperty]
    private string gitMessage = string.Empty;

    /// <summary>
    /// One point per daily row, produced by BuildActivityChart and reset to empty by ClearGitData.
    /// </summary>
    [ObservableProperty]
    private IList<Point> activityPoints = new List<Point>();

    [ObservableProperty]
    private string activityStartLabel = string.Empty;

    [ObservableProperty]
    private string activityEndLabel = string.Empty;

    [ObservableProperty]
    private string activityMaxLabel = "0";

    [ObservableProperty]
    private int totalCommitsInWindow;

    [ObservableProperty]
    private GitBranch? selectedBranch;

    [ObservableProperty]
    private string commitMessage = string.Empty;

    [ObservableProperty]
    private bool stageAllBeforeCommit;

    [ObservableProperty]
    private string logOutput = string.Empty;

    /// <summary>
    /// Upstream of the current branch; push and pull stay disabled while it is blank.
    /// </summary>
    [ObservableProperty]
    private string? currentUpstream;

    public ObservableCollection<GitCommit> RecentCommits { get; } = [];

    public ObservableCollection<DailyCommitCount> DailyCommitCounts { get; } = [];

    public ObservableCollection<DailyCommitCount> TopNonZeroActivityDays { get; } = [];

    /// <summary>
    /// StagedFiles, UnstagedFiles and UntrackedFiles are all filled from one changed-files list,
    /// split by each item's Group.
    /// </summary>
    public ObservableCollection<GitFileChange> StagedFiles { get; } = [];

    public ObservableCollection<GitFileChange> UnstagedFiles { get; } = [];

    public ObservableCollection<GitFileChange> UntrackedFiles { get; } = [];

    public ObservableCollection<GitBranch> Branches { get; } = [];

    /// <summary>
    /// LocalBranches and RemoteBranches partition Branches by IsRemote.
    /// </summary>
    public ObservableCollection<GitBranch> LocalBranches { get; } = [];

    public ObservableCollection<GitBranch> RemoteBranches { get; } = [];

    public ProjectDetailsViewModel(
        ProjectModel project,
        IPlatformLauncher platformLauncher,
        IGitService gitService,
        ProjectRepository repository)
        : base(project, repository)
    {
        _project = project;
        _platformLauncher = platformLauncher;
        _gitService = gitService;
        _repository = repository;
        // Computed once here, so Languages and HasLanguages do not follow later changes to
        // LanguagesCsv.
        Languages = ParseLanguages(project.LanguagesCsv);
        RevealActionLabel = OperatingSystem.IsMacOS() ? "Reveal in Finder" : OperatingSystem.IsWindows() ? "Reveal in Explorer" : "Reveal in File Manager";
    }

    public long ProjectId => _project.Id;

    public string ProjectName => _project.Name;

    public string ProjectPath => _project.Path;

    public string WindowTitle => $"{ProjectName} - Project Details";

    public string? ProjectType => _project.ProjectType;

    public bool HasProjectType => !string.IsNullOrWhiteSpace(ProjectType);

    public IReadOnlyList<string> Languages { get; }

    public bool HasLanguages => Languages.Count > 0;

    public string RevealActionLabel { get; }

    public bool HasGitMessage => !string.IsNullOrWhiteSpace(GitMessage);

    public bool HasRecentCommits => RecentCommits.Count > 0;

    /// <summary>
    /// True only after loading ends with no commits and no message, so an error message takes the
    /// place of the empty-state text rather than appearing beside it.
    /// </summary>
    public bool ShowNoRecentCommitsMessage => !IsCommitsLoading && !HasRecentCommits && !HasGitMessage;

    public bool HasActivityRows => DailyCommitCounts.Count > 0;

    public bool ShowNoActivityMessage => !IsActivityLoading && !HasActivityRows && !HasGitMessage;

    public bool HasTopNonZeroActivityDays => TopNonZeroActivityDays.Count > 0;

    public bool ShowNoNonZeroActivityDays => HasActivityRows && !HasTopNonZeroActivityDays;

    /// <summary>
    /// The property pattern needs a non-null summary with both flags true; a null summary hides the
    /// summary and disables every git action.
    /// </summary>
    public bool IsGitSummaryVisible => StatusSummary is { IsGitInstalled: true, IsGitRepository: true };

    public bool IsGitActionsEnabled => IsGitSummaryVisible;

    public bool ShowGitActionsDisabledMessage => !IsGitActionsEnabled;

    public bool HasStagedFiles => StagedFiles.Count > 0;

    public bool ShowNoStagedFiles => !HasStagedFiles;

    public bool HasUnstagedFiles => UnstagedFiles.Count > 0;

    public bool ShowNoUnstagedFiles => !HasUnstagedFiles;

    public bool HasUntrackedFiles => UntrackedFiles.Count > 0;

    public bool ShowNoUntrackedFiles => !HasUntrackedFiles;

    public bool HasAnyFileChanges => HasStagedFiles || HasUnstagedFiles || HasUntrackedFiles;

    public bool ShowNoFileChanges => !HasAnyFileChanges;

    public bool HasLocalBranches => LocalBranches.Count > 0;

    public bool ShowNoLocalBranches => !HasLocalBranches;

    public bool HasRemoteBranches => RemoteBranches.Count > 0;

    public bool ShowNoRemoteBranches => !HasRemoteBranches;

    public bool HasUpstreamConfigured => !string.IsNullOrWhiteSpace(CurrentUpstream);

    public string PushHint => HasUpstreamConfigured
        ? $"Upstream: {CurrentUpstream}"
        : "No upstream configured for current branch.";

    /// <summary>
    /// Each busy flag checked here raises NotifyActionStateChanged through its change hook, and
    /// CommitMessage raises IsCommitEnabled through its own hook; a new condition needs the same
    /// wiring or bound controls will not update.
    /// </summary>
    public bool IsCommitEnabled =>
        IsGitActionsEnabled &&
        !string.IsNullOrWhiteSpace(CommitMessage) &&
        !IsCommitBusy &&
        !IsStageOperationBusy &&
        !IsRefreshing &&
        !IsSwitchBranchBusy;

    /// <summary>
    /// Push checks only its own busy flag, not IsCommitBusy or IsPullBusy, and needs an upstream in
    /// addition to the shared conditions.
    /// </summary>
    public bool IsPushEnabled =>
        IsGitActionsEnabled &&
        HasUpstreamConfigured &&
        !IsPushBusy &&
        !IsStageOperationBusy &&
        !IsRefreshing &&
        !IsSwitchBranchBusy;

    public bool IsPullEnabled =>
        IsGitActionsEnabled &&
        HasUpstreamConfigured &&
        !IsPullBusy &&
        !IsStageOperationBusy &&
        !IsRefreshing &&
        !IsSwitchBranchBusy;

    public bool AreFileActionButtonsEnabled =>
        IsGitActionsEnabled &&
        !IsStageOperationBusy &&
        !IsRefreshing &&
        !IsSwitchBranchBusy;

    /// <summary>
    /// Reads the last loaded status, so a null status counts as not blocked.
    /// </summary>
    public bool IsBranchSwitchingBlockedByDirtyState => StatusSummary?.IsDirty == true;

    public string BranchDisplay
    {
        get
        {
            if (StatusSummary is null)
            {
                return "Unknown";
            }

            return StatusSummary.IsDetached ? "DETACHED" : StatusSummary.BranchName;
        }
    }

    public string DirtyDisplay
    {
        get
        {
            if (StatusSummary is null)
            {
                return "Unknown";
            }

            return StatusSummary.IsDirty
                ? $"Dirty (staged: {StatusSummary.StagedCount}, unstaged: {StatusSummary.UnstagedCount}, untracked: {StatusSummary.UntrackedCount})"
                : "Clean";
        }
    }

    public string AheadBehindDisplay
    {
        get
        {
            // Without ahead/behind data the text is "Unknown"; otherwise, for example, 2 ahead and
            // 1 behind shows "+2 / -1".
            if (StatusSummary?.HasAheadBehind != true)
            {
                return "Unknown";
            }

            return $"+{StatusSummary.Ahead} / -{StatusSummary.Behind}";
        }
    }

    public string LastCommitDisplay
    {
        get
        {
            var last = StatusSummary?.LastCommit;
            if (last is null)
            {
                return "No commits yet";
            }

            return $"{last.Subject} ({last.Author}, {last.DateDisplay})";
        }
    }

    /// <summary>
    /// First full load; no git data is shown until this or a refresh command runs.
    /// </summary>
    public async Task InitializeAsync()
    {
        await RefreshAllGitDataAsync();
    }

    /// <summary>
    /// All four refresh commands run the same full reload of status, changes, branches, upstream,
    /// commits and activity.
    /// </summary>
    [RelayCommand]
    private async Task RefreshAsync()
    {
        await RefreshAllGitDataAsync();
    }

    [RelayCommand]
    private async Task RefreshGitAsync()
    {
        await RefreshAllGitDataAsync();
    }

    [RelayCommand]
    private async Task RefreshChangesAsync()
    {
        await RefreshAllGitDataAsync();
    }

    [RelayCommand]
    private async Task RefreshBranchesAsync()
    {
        await RefreshAllGitDataAsync();
    }

    [RelayCommand]
    private async Task StageFileAsync(GitFileChange? file)
    {
        // The guard re-checks enablement because the command can be invoked while another
        // operation or a refresh is running.
        if (file is null || !file.CanStage || !AreFileActionButtonsEnabled)
        {
            return;
        }

        IsStageOperationBusy = true;
        try
        {
            var result = await RunGitActionAsync(
                "stage file",
                ct => _gitService.StageFilesAsync(ProjectPath, [file.RelativePath], ct));
            if (!result.Succeeded)
            {
                GitMessage = BuildOperationFailureMessage(result, "Could not stage file.");
            }
        }
        finally
        {
            IsStageOperationBusy = false;
        }

        // Runs after success or failure, once the busy flag is cleared; if a refresh is already in
        // progress, this call returns at once without reloading.
        await RefreshAllGitDataAsync();
    }

    [RelayCommand]
    private async Task UnstageFileAsync(GitFileChange? file)
    {
        if (file is null || !file.CanUnstage || !AreFileActionButtonsEnabled)
        {
            return;
        }

        IsStageOperationBusy = true;
        try
        {
            var result = await RunGitActionAsync(
                "unstage file",
                ct => _gitService.UnstageFilesAsync(ProjectPath, [file.RelativePath], ct));
            if (!result.Succeeded)
            {
                GitMessage = BuildOperationFailureMessage(result, "Could not unstage file.");
            }
        }
        finally
        {
            IsStageOperationBusy = false;
        }

        await RefreshAllGitDataAsync();
    }

    [RelayCommand]
    private async Task StageAllAsync()
    {
        if (!AreFileActionButtonsEnabled)
        {
            return;
        }

        IsStageOperationBusy = true;
        try
        {
            var result = await RunGitActionAsync("stage all", ct => _gitService.StageAllAsync(ProjectPath, ct));
            if (!result.Succeeded)
            {
                GitMessage = BuildOperationFailureMessage(result, "Could not stage all files.");
            }
        }
        finally
        {
            IsStageOperationBusy = false;
        }

        await RefreshAllGitDataAsync();
    }

    [RelayCommand]
    private async Task UnstageAllAsync()
    {
        if (!AreFileActionButtonsEnabled)
        {
            return;
        }

        IsStageOperationBusy = true;
        try
        {
            var result = await RunGitActionAsync("unstage all", ct => _gitService.UnstageAllAsync(ProjectPath, ct));
            if (!result.Succeeded)
            {
                GitMessage = BuildOperationFailureMessage(result, "Could not unstage all files.");
            }
        }
        finally
        {
            IsStageOperationBusy = false;
        }

        await RefreshAllGitDataAsync();
    }

    [RelayCommand]
    private async Task CommitAsync()
    {
        if (!IsCommitEnabled)
        {
            return;
        }

        IsCommitBusy = true;
        try
        {
            // When staging fails the commit is not attempted.
            if (StageAllBeforeCommit)
            {
                var stageAllResult = await RunGitActionAsync(
                    "stage all before commit",
                    ct => _gitService.StageAllAsync(ProjectPath, ct));
                if (!stageAllResult.Succeeded)
                {
                    GitMessage = BuildOperationFailureMessage(stageAllResult, "Could not stage files before commit.");
                    // Returning inside the try still clears IsCommitBusy in the finally block, but
                    // it skips the refresh at the end of the method and leaves the typed message
                    // in place.
                    return;
                }
            }

            // The message is trimmed before it is handed to the service.
            var commitResult = await RunGitActionAsync(
                "commit",
                ct => _gitService.CommitAsync(ProjectPath, CommitMessage.Trim(), ct));
            if (!commitResult.Succeeded)
            {
                GitMessage = BuildOperationFailureMessage(commitResult, "Commit failed.");
                return;
            }

            // Cleared only after a successful commit, so a failed commit keeps the text for a
            // retry.
            CommitMessage = string.Empty;
        }
        finally
        {
            IsCommitBusy = false;
        }

        await RefreshAllGitDataAsync();
    }

    [RelayCommand]
    private async Task PushAsync()
    {
        if (!IsPushEnabled)
        {
            // Only a missing upstream gets an explanation; when the command is disabled for busy
            // or refresh reasons it returns silently.
            if (!HasUpstreamConfigured)
            {
                GitMessage = "No upstream configured for current branch. Set upstream before pushing.";
            }

            return;
        }

        IsPushBusy = true;
        try
        {
            var result = await RunGitActionAsync("push", ct => _gitService.PushAsync(ProjectPath, ct));
            if (!result.Succeeded)
            {
                GitMessage = BuildOperationFailureMessage(result, "Push failed.");
            }
        }
        finally
        {
            IsPushBusy = false;
        }

        await RefreshAllGitDataAsync();
    }

    [RelayCommand]
    private async Task PullAsync()
    {
        if (!IsPullEnabled)
        {
            if (!HasUpstreamConfigured)
            {
                GitMessage = "No upstream configured for current branch. Set upstream before pulling.";
            }

            return;
        }

        IsPullBusy = true;
        try
        {
            var result = await RunGitActionAsync("pull", ct => _gitService.PullAsync(ProjectPath, ct));
            if (!result.Succeeded)
            {
                GitMessage = BuildOperationFailureMessage(result, "Pull failed.");
            }
        }
        finally
        {
            IsPullBusy = false;
        }

        await RefreshAllGitDataAsync();
    }

    [RelayCommand]
    private async Task SwitchBranchAsync(GitBranch? branch)
    {
        // Unlike the file actions, this check ignores IsStageOperationBusy and checks its own busy
        // flag together with the refresh flag.
        if (branch is null || !branch.CanSwitch || IsSwitchBranchBusy || IsRefreshing || !IsGitActionsEnabled)
        {
            return;
        }

        // The dirty check uses the status from the last refresh, not a fresh query.
        if (StatusSummary?.IsDirty == true)
        {
            GitMessage = "Working tree is dirty. Clean or stash changes before switching branches.";
            return;
        }

        IsSwitchBranchBusy = true;
        try
        {
            var result = await RunGitActionAsync(
                "switch branch",
                ct => _gitService.CheckoutBranchAsync(ProjectPath, branch.Name, ct));
            if (!result.Succeeded)
            {
                GitMessage = BuildOperationFailureMessage(result, "Branch switch failed.");
            }
        }
        finally
        {
            IsSwitchBranchBusy = false;
        }

        await RefreshAllGitDataAsync();
    }

    [RelayCommand]
    private async Task OpenAsync()
    {
        // Opening the folder, the editor or a terminal also records the project as opened;
        // RevealAsync opens the folder without recording it.
        await _platformLauncher.OpenFolderAsync(ProjectPath);
        await MarkProjectOpenedAsync();
    }

    [RelayCommand]
    private async Task OpenVsCodeAsync()
    {
        await _platformLauncher.OpenInVSCodeAsync(ProjectPath);
        await MarkProjectOpenedAsync();
    }

    [RelayCommand]
    private async Task OpenTerminalAsync()
    {
        await _platformLauncher.OpenTerminalAsync(ProjectPath);
        await MarkProjectOpenedAsync();
    }

    [RelayCommand]
    private async Task RevealAsync()
    {
        await _platformLauncher.OpenFolderAsync(ProjectPath);
    }

    /// <summary>
    /// Cancels any in-flight git refresh and releases the lifetime token.
    /// </summary>
    public void Dispose()
    {
        // Cancelling the lifetime source first also cancels the linked refresh and action sources
        // before they are disposed.
        _lifetimeCts.Cancel();
        _refreshCts?.Cancel();
        _refreshCts?.Dispose();
        _lifetimeCts.Dispose();
    }

    /// <summary>
    /// Reloads all git data for ProjectPath. The status is fetched first and decides whether the
    /// other five queries run; those then run concurrently and are applied to the collections and
    /// chart.
    /// </summary>
    private async Task RefreshAllGitDataAsync()
    {
        // A call made while a refresh is running returns immediately, so it does not wait for or
        // repeat the current load.
        if (IsRefreshing)
        {
            return;
        }

        _refreshCts?.Cancel();
        _refreshCts?.Dispose();
        _refreshCts = CancellationTokenSource.CreateLinkedTokenSource(_lifetimeCts.Token);
        // The local copy lets the finally block tell whether _refreshCts still refers to the
        // source this call created.
        var activeRefreshCts = _refreshCts;
        var ct = activeRefreshCts.Token;

        IsRefreshing = true;
        IsStatusLoading = true;
        IsCommitsLoading = true;
        IsActivityLoading = true;
        IsChangesBusy = true;
        IsBranchesBusy = true;
        // The message is cleared at the start of every refresh, including a refresh that follows a
        // failed action.
        GitMessage = string.Empty;

        // Cancellation is swallowed and leaves the data already shown; any other exception shows
        // its message and clears all git data.
        try
        {
            var status = await _gitService.GetStatusSummaryAsync(ProjectPath, ct);
            StatusSummary = status;
            // The status loading flag is dropped early so the summary can display while the
            // remaining queries run.
            IsStatusLoading = false;

            // Without git or outside a repository, the service message (or a default) is shown and
            // every list, chart and upstream value is emptied.
            if (!status.IsGitInstalled || !status.IsGitRepository)
            {
                GitMessage = status.Message ?? "Not a git repository.";
                CurrentUpstream = null;
                ClearGitData();
                return;
            }

            // All five queries start before any is awaited and share the refresh token, so they
            // run concurrently and cancel together.
            var changedFilesTask = _gitService.GetChangedFilesAsync(ProjectPath, ct);
            var branchesTask = _gitService.GetBranchesAsync(ProjectPath, ct);
            var upstreamTask = _gitService.GetCurrentUpstreamAsync(ProjectPath, ct);
            var recentCommitsTask = _gitService.GetRecentCommitsAsync(ProjectPath, 20, ct);
            var dailyCountsTask = _gitService.GetDailyCommitCountsAsync(ProjectPath, ActivityWindowDays, ct);

            await Task.WhenAll(changedFilesTask, branchesTask, upstreamTask, recentCommitsTask, dailyCountsTask);

            // Reading Result here does not block, because WhenAll has already completed every
            // task.
            ApplyChangedFiles(changedFilesTask.Result);
            ApplyBranches(branchesTask.Result);
            var upstream = upstreamTask.Result;
            // Falls back to the upstream name carried in the status summary when the dedicated
            // query returns null.
            CurrentUpstream = upstream ?? status.UpstreamName;

            ReplaceCollection(RecentCommits, recentCommitsTask.Result);
            ReplaceCollection(DailyCommitCounts, dailyCountsTask.Result);
            // ReplaceCollection does not raise these computed properties, so they are notified by
            // hand after the collections change.
            OnPropertyChanged(nameof(HasRecentCommits));
            OnPropertyChanged(nameof(ShowNoRecentCommitsMessage));
            OnPropertyChanged(nameof(HasActivityRows));
            OnPropertyChanged(nameof(ShowNoActivityMessage));
            OnPropertyChanged(nameof(ShowNoNonZeroActivityDays));

            // The chart and top days are built from the collection just filled, so they always
            // match the displayed rows.
            BuildActivityChart(DailyCommitCounts);
            BuildTopNonZeroActivityDays(DailyCommitCounts);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            GitMessage = ex.Message;
            ClearGitData();
        }
        finally
        {
            IsStatusLoading = false;
            IsCommitsLoading = false;
            IsActivityLoading = false;
            IsChangesBusy = false;
            IsBranchesBusy = false;
            IsRefreshing = false;
            // The source is disposed and cleared only if it is still the one this call created, so
            // a source installed by a later call is left alone.
            if (ReferenceEquals(_refreshCts, activeRefreshCts))
            {
                _refreshCts?.Dispose();
                _refreshCts = null;
            }
        }
    }

    /// <summary>
    /// Runs one mutating git operation with a token linked to the lifetime source and logs its
    /// outcome. It never rethrows: cancellation and any other exception become a failed result with
    /// exit code -1, whose message is in StdErr.
    /// </summary>
    private async Task<GitOperationResult> RunGitActionAsync(
        string actionName,
        Func<CancellationToken, Task<GitOperationResult>> execute)
    {
        // The linked source is disposed when the method returns.
        using var actionCts = CancellationTokenSource.CreateLinkedTokenSource(_lifetimeCts.Token);
        try
        {
            var result = await execute(actionCts.Token);
            AppendCommandLog(actionName, result);
            return result;
        }
        catch (OperationCanceledException)
        {
            var canceled = new GitOperationResult
            {
                Succeeded = false,
                ExitCode = -1,
                StdErr = "Operation canceled.",
            };
            AppendCommandLog(actionName, canceled);
            return canceled;
        }
        catch (Exception ex)
        {
            var failed = new GitOperationResult
            {
                Succeeded = false,
                ExitCode = -1,
                StdErr = ex.Message,
            };
            AppendCommandLog(actionName, failed);
            return failed;
        }
    }

    /// <summary>
    /// Splits the flat list by Group into the three file collections, then notifies the empty-state
    /// flags that depend on their counts.
    /// </summary>
    private void ApplyChangedFiles(IReadOnlyList<GitFileChange> changedFiles)
    {
        ReplaceCollection(StagedFiles, changedFiles.Where(item => item.Group == GitChangeGroup.Staged).ToArray());
        ReplaceCollection(UnstagedFiles, changedFiles.Where(item => item.Group == GitChangeGroup.Unstaged).ToArray());
        ReplaceCollection(UntrackedFiles, changedFiles.Where(item => item.Group == GitChangeGroup.Untracked).ToArray());

        OnPropertyChanged(nameof(HasStagedFiles));
        OnPropertyChanged(nameof(ShowNoStagedFiles));
        OnPropertyChanged(nameof(HasUnstagedFiles));
        OnPropertyChanged(nameof(ShowNoUnstagedFiles));
        OnPropertyChanged(nameof(HasUntrackedFiles));
        OnPropertyChanged(nameof(ShowNoUntrackedFiles));
        OnPropertyChanged(nameof(HasAnyFileChanges));
        OnPropertyChanged(nameof(ShowNoFileChanges));
    }

    private void ApplyBranches(IReadOnlyList<GitBranch> branches)
    {
        ReplaceCollection(Branches, branches);
        ReplaceCollection(LocalBranches, branches.Where(item => !item.IsRemote).ToArray());
        ReplaceCollection(RemoteBranches, branches.Where(item => item.IsRemote).ToArray());

        // Selects the current local branch, else the first local branch, else null when there are
        // no local branches.
        SelectedBranch = LocalBranches.FirstOrDefault(item => item.IsCurrent) ?? LocalBranches.FirstOrDefault();
        OnPropertyChanged(nameof(HasLocalBranches));
        OnPropertyChanged(nameof(ShowNoLocalBranches));
        OnPropertyChanged(nameof(HasRemoteBranches));
        OnPropertyChanged(nameof(ShowNoRemoteBranches));
    }

    /// <summary>
    /// Maps each daily count to a chart point: x is spread evenly across ChartWidth, and y is the
    /// count scaled against the largest count, inverted so that more commits sit higher.
    /// </summary>
    private void BuildActivityChart(IReadOnlyList<DailyCommitCount> points)
    {
        if (points.Count == 0)
        {
            ActivityPoints = [];
            ActivityStartLabel = string.Empty;
            ActivityEndLabel = string.Empty;
            ActivityMaxLabel = "0";
            TotalCommitsInWindow = 0;
            return;
        }

        // The floor of 1 prevents division by zero: if every count is 0, all points sit at y 188
        // and the max label reads "1".
        var maxCount = Math.Max(1, points.Max(item => item.CommitCount));
        var totalCommits = points.Sum(item => item.CommitCount);
        var mapped = new List<Point>(points.Count);
        for (var index = 0; index < points.Count; index++)
        {
            // A single row is drawn at x 0; otherwise with 31 rows the spacing is 900 / 30 = 30,
            // so the last point lands at x 900.
            var x = points.Count == 1
                ? 0
                : index * (ChartWidth / (points.Count - 1));
            var normalized = points[index].CommitCount / (double)maxCount;
            var usableHeight = ChartHeight - (2 * ChartVerticalPadding);
            // With usable height 200 - 24 = 176, a count of 3 against a max of 6 normalizes to 0.5
            // and gives y = 200 - 12 - 88 = 100; a count of 0 gives 188 and the max gives 12.
            var y = ChartHeight - ChartVerticalPadding - (normalized * usableHeight);
            mapped.Add(new Point(x, y));
        }

        ActivityPoints = mapped;
        ActivityStartLabel = points[0].DateLabel;
        ActivityEndLabel = points[^1].DateLabel;
        ActivityMaxLabel = maxCount.ToString(CultureInfo.InvariantCulture);
        TotalCommitsInWindow = totalCommits;
    }

    private void BuildTopNonZeroActivityDays(IReadOnlyList<DailyCommitCount> points)
    {
        // Keeps at most five days with commits, highest count first, with ties ordered by the most
        // recent date.
        var top = points
            .Where(item => item.CommitCount > 0)
            .OrderByDescending(item => item.CommitCount)
            .ThenByDescending(item => item.Date)
            .Take(5)
            .ToArray();
        ReplaceCollection(TopNonZeroActivityDays, top);
        OnPropertyChanged(nameof(HasTopNonZeroActivityDays));
        OnPropertyChanged(nameof(ShowNoNonZeroActivityDays));
    }

    /// <summary>
    /// Prepends a timestamped entry, so the newest operation is always at the top of LogOutput.
    /// </summary>
    private void AppendCommandLog(string actionName, GitOperationResult result)
    {
        var stamp = DateTime.Now.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
        var status = result.Succeeded ? "OK" : "ERROR";
        var output = string.IsNullOrWhiteSpace(result.CombinedOutput) ? "(no output)" : result.CombinedOutput;
        // Each entry is a header line with the local time, action name and OK or ERROR, followed
        // by the combined output or "(no output)".
        var line = $"[{stamp}] {actionName} [{status}]\n{output}";
        if (string.IsNullOrWhiteSpace(LogOutput))
        {
            LogOutput = line;
        }
        else
        {
            LogOutput = $"{line}\n\n{LogOutput}";
        }

        if (LogOutput.Length > 12_000)
        {
            // Because newer entries come first, cutting to 12,000 characters drops the oldest
            // text, possibly in the middle of an entry.
            LogOutput = LogOutput[..12_000];
        }
    }

    private async Task MarkProjectOpenedAsync()
    {
        // Ids of zero or below skip the repository update.
        if (ProjectId <= 0)
        {
            return;
        }

        try
        {
            await _repository.UpdateLastOpenedAsync(ProjectId, DateTime.UtcNow);
        }
        catch
        {
            // Best effort only; opening folder/editor should not fail due to metadata update.
        }
    }

    /// <summary>
    /// Empties every git list and resets the chart values, then raises all the dependent count
    /// flags. StatusSummary, CurrentUpstream and GitMessage are left for the caller to set.
    /// </summary>
    private void ClearGitData()
    {
        RecentCommits.Clear();
        DailyCommitCounts.Clear();
        TopNonZeroActivityDays.Clear();
        StagedFiles.Clear();
        UnstagedFiles.Clear();
        UntrackedFiles.Clear();
        Branches.Clear();
        LocalBranches.Clear();
        RemoteBranches.Clear();
        SelectedBranch = null;
        ActivityPoints = [];
        ActivityStartLabel = string.Empty;
        ActivityEndLabel = string.Empty;
        ActivityMaxLabel = "0";
        TotalCommitsInWindow = 0;
        OnPropertyChanged(nameof(HasRecentCommits));
        OnPropertyChanged(nameof(ShowNoRecentCommitsMessage));
        OnPropertyChanged(nameof(HasActivityRows));
        OnPropertyChanged(nameof(ShowNoActivityMessage));
        OnPropertyChanged(nameof(HasTopNonZeroActivityDays));
        OnPropertyChanged(nameof(ShowNoNonZeroActivityDays));
        OnPropertyChanged(nameof(HasStagedFiles));
        OnPropertyChanged(nameof(ShowNoStagedFiles));
        OnPropertyChanged(nameof(HasUnstagedFiles));
        OnPropertyChanged(nameof(ShowNoUnstagedFiles));
        OnPropertyChanged(nameof(HasUntrackedFiles));
        OnPropertyChanged(nameof(ShowNoUntrackedFiles));
        OnPropertyChanged(nameof(HasAnyFileChanges));
        OnPropertyChanged(nameof(ShowNoFileChanges));
        OnPropertyChanged(nameof(HasLocalBranches));
        OnPropertyChanged(nameof(ShowNoLocalBranches));
        OnPropertyChanged(nameof(HasRemoteBranches));
        OnPropertyChanged(nameof(ShowNoRemoteBranches));
    }

    /// <summary>
    /// Raised whenever a busy flag or the refresh flag changes, because the four enablement
    /// properties are computed and have no change notifications of their own.
    /// </summary>
    private void NotifyActionStateChanged()
    {
        OnPropertyChanged(nameof(IsCommitEnabled));
        OnPropertyChanged(nameof(IsPushEnabled));
        OnPropertyChanged(nameof(IsPullEnabled));
        OnPropertyChanged(nameof(AreFileActionButtonsEnabled));
    }

    /// <summary>
    /// Each property derived from StatusSummary is raised here, as is the action enablement that
    /// depends on IsGitActionsEnabled.
    /// </summary>
    partial void OnStatusSummaryChanged(GitStatusSummary? value)
    {
        OnPropertyChanged(nameof(IsGitSummaryVisible));
        OnPropertyChanged(nameof(IsGitActionsEnabled));
        OnPropertyChanged(nameof(ShowGitActionsDisabledMessage));
        OnPropertyChanged(nameof(BranchDisplay));
        OnPropertyChanged(nameof(DirtyDisplay));
        OnPropertyChanged(nameof(AheadBehindDisplay));
        OnPropertyChanged(nameof(LastCommitDisplay));
        OnPropertyChanged(nameof(IsBranchSwitchingBlockedByDirtyState));
        NotifyActionStateChanged();
    }

    partial void OnIsRefreshingChanged(bool value)
    {
        NotifyActionStateChanged();
    }

    partial void OnIsCommitsLoadingChanged(bool value)
    {
        OnPropertyChanged(nameof(ShowNoRecentCommitsMessage));
    }

    partial void OnIsActivityLoadingChanged(bool value)
    {
        OnPropertyChanged(nameof(ShowNoActivityMessage));
    }

    partial void OnIsStageOperationBusyChanged(bool value)
    {
        NotifyActionStateChanged();
    }

    partial void OnIsCommitBusyChanged(bool value)
    {
        NotifyActionStateChanged();
    }

    partial void OnIsPushBusyChanged(bool value)
    {
        NotifyActionStateChanged();
    }

    partial void OnIsPullBusyChanged(bool value)
    {
        NotifyActionStateChanged();
    }

    partial void OnIsSwitchBranchBusyChanged(bool value)
    {
        NotifyActionStateChanged();
    }

    /// <summary>
    /// HasGitMessage and both empty-state flags read GitMessage, so they are refreshed together.
    /// </summary>
    partial void OnGitMessageChanged(string value)
    {
        OnPropertyChanged(nameof(HasGitMessage));
        OnPropertyChanged(nameof(ShowNoRecentCommitsMessage));
        OnPropertyChanged(nameof(ShowNoActivityMessage));
    }

    partial void OnCommitMessageChanged(string value)
    {
        OnPropertyChanged(nameof(IsCommitEnabled));
    }

    /// <summary>
    /// Push and pull enablement depend on HasUpstreamConfigured, so both are raised along with the
    /// hint.
    /// </summary>
    partial void OnCurrentUpstreamChanged(string? value)
    {
        OnPropertyChanged(nameof(HasUpstreamConfigured));
        OnPropertyChanged(nameof(PushHint));
        OnPropertyChanged(nameof(IsPushEnabled));
        OnPropertyChanged(nameof(IsPullEnabled));
    }

    private static string BuildOperationFailureMessage(GitOperationResult result, string fallback)
    {
        var combined = result.CombinedOutput;
        // The git output is preferred when it has any visible text; otherwise the caller's fixed
        // message is used.
        return string.IsNullOrWhiteSpace(combined) ? fallback : combined;
    }

    private static void ReplaceCollection<T>(ObservableCollection<T> target, IReadOnlyList<T> source)
    {
        // Clearing raises a reset notification, then each Add raises one more, so bound lists
        // rebuild item by item.
        target.Clear();
        foreach (var item in source)
        {
            target.Add(item);
        }
    }

    /// <summary>
    /// Splits on commas, trims and drops empty entries, then removes case-insensitive duplicates
    /// keeping the first, so "C#, Go,,c#" yields "C#" and "Go"; null yields an empty list.
    /// </summary>
    private static IReadOnlyList<string> ParseLanguages(string? languagesCsv) =>
        (languagesCsv ?? string.Empty)
        .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
        .Distinct(StringComparer.OrdinalIgnoreCase)
        .ToArray();
}
