/*
 * Runs GitService against real git repositories in temporary folders. Each repository from
 * temp.Repository starts on main with one commit that holds a.txt, with subject first and author
 * Test. DirtyRepository then leaves one file in each change group. The tests cover status counts,
 * per-file groups and codes, staging, committing, branch switching, push and pull with a bare
 * origin, behaviour outside a repository, and daily commit counts.
 */
using ProjectHub.Models;
using ProjectHub.Services;

namespace ProjectHub.Tests;

public class GitServiceTests
{
    private readonly GitService _git = new();

    /// <summary>
    /// a.txt changed and not staged, b.txt added to the index, c.txt untracked.
    /// </summary>
    private static string DirtyRepository(TempFolder temp)
    {
        var repo = temp.Repository("repo");
        File.AppendAllText(Path.Combine(repo, "a.txt"), "changed");
        File.WriteAllText(Path.Combine(repo, "b.txt"), "b");
        TempFolder.Git(repo, "add", "b.txt");
        File.WriteAllText(Path.Combine(repo, "c.txt"), "c");
        return repo;
    }

    [Fact]
    public async Task StatusSummary_CountsEachGroup_OnItsBranch()
    {
        using var temp = new TempFolder();
        var repo = DirtyRepository(temp);

        var summary = await _git.GetStatusSummaryAsync(repo);

        Assert.Equal(("main", false, 1, 1, 1), (summary.BranchName, summary.IsDetached, summary.StagedCount, summary.UnstagedCount, summary.UntrackedCount));
        Assert.Equal("first", summary.LastCommit?.Subject);
        // Without an upstream, HasUpstream is false and Ahead is null rather than 0.
        Assert.False(summary.HasUpstream);
        Assert.Null(summary.Ahead);
    }

    [Fact]
    public async Task ChangedFiles_KeepTheStatusColumns()
    {
        using var temp = new TempFolder();
        var repo = DirtyRepository(temp);

        var changes = await _git.GetChangedFilesAsync(repo);

        // Each file keeps the single status letter of its own group: M for the working-tree edit,
        // A for the added file, ? for the untracked one.
        Assert.Equal(
            [("a.txt", GitChangeGroup.Unstaged, "M"), ("b.txt", GitChangeGroup.Staged, "A"), ("c.txt", GitChangeGroup.Untracked, "?")],
            changes.Select(change => (change.RelativePath, change.Group, change.StatusCode)));
    }

    [Fact]
    public async Task StageAndUnstage_OneFileAndAll()
    {
        using var temp = new TempFolder();
        var repo = DirtyRepository(temp);
        async Task<string> Groups() => string.Join(",", (await _git.GetChangedFilesAsync(repo)).Select(change => $"{change.RelativePath}:{change.Group}"));

        Assert.True((await _git.StageFilesAsync(repo, ["a.txt"])).Succeeded);
        Assert.Equal("a.txt:Staged,b.txt:Staged,c.txt:Untracked", await Groups());
        // Unstaging b.txt, which was never committed, makes it untracked again rather than
        // unstaged.
        Assert.True((await _git.UnstageFilesAsync(repo, ["b.txt"])).Succeeded);
        Assert.Equal("a.txt:Staged,b.txt:Untracked,c.txt:Untracked", await Groups());
        // StageAll also picks up the untracked c.txt.
        Assert.True((await _git.StageAllAsync(repo)).Succeeded);
        Assert.Equal("a.txt:Staged,b.txt:Staged,c.txt:Staged", await Groups());
        // UnstageAll leaves the edit to a.txt in the working tree, so a.txt returns to Unstaged
        // while the two new files become untracked.
        Assert.True((await _git.UnstageAllAsync(repo)).Succeeded);
        Assert.Equal("a.txt:Unstaged,b.txt:Untracked,c.txt:Untracked", await Groups());
    }

    [Fact]
    public async Task Commit_RecordsTheStagedFiles()
    {
        using var temp = new TempFolder();
        var repo = DirtyRepository(temp);

        // The message contains a pipe character and has to come back unchanged as the subject.
        var result = await _git.CommitAsync(repo, "add b | with a bar");

        Assert.True(result.Succeeded, result.CombinedOutput);
        var commits = await _git.GetRecentCommitsAsync(repo);
        Assert.Equal(["add b | with a bar", "first"], commits.Select(commit => commit.Subject));
        Assert.Equal("Test", commits[0].Author);
        // Only the staged b.txt is committed; a.txt and c.txt stay as they were, so no staged
        // entries remain.
        Assert.DoesNotContain(await _git.GetChangedFilesAsync(repo), change => change.Group == GitChangeGroup.Staged);
    }

    [Fact]
    public async Task Branches_AreListed_AndSwitchFailsForAMissingBranch()
    {
        using var temp = new TempFolder();
        var repo = temp.Repository("repo");
        TempFolder.Git(repo, "branch", "feature");

        Assert.True((await _git.CheckoutBranchAsync(repo, "feature")).Succeeded);
        // Checking out a missing branch fails with a non-zero exit code and leaves the current
        // branch at feature.
        var missing = await _git.CheckoutBranchAsync(repo, "nowhere");

        var branches = await _git.GetBranchesAsync(repo);
        // Local branches come back as feature, then main, with only the checked-out one marked
        // current.
        Assert.Equal([("feature", true), ("main", false)], branches.Select(branch => (branch.Name, branch.IsCurrent)));
        Assert.False(missing.Succeeded);
        Assert.NotEqual(0, missing.ExitCode);
        Assert.Equal("feature", (await _git.GetStatusSummaryAsync(repo)).BranchName);
    }

    [Fact]
    public async Task PushAndPull_WithABareOrigin()
    {
        using var temp = new TempFolder();
        var origin = Path.Combine(temp.Path, "origin.git");
        // A bare repository created with main as its branch serves as origin, and push -u then
        // sets origin/main as the upstream.
        TempFolder.Git(temp.Path, "init", "-q", "--bare", "-b", "main", origin);
        var repo = temp.Repository("repo");
        TempFolder.Git(repo, "remote", "add", "origin", origin);
        TempFolder.Git(repo, "push", "-q", "-u", "origin", "main");
        File.WriteAllText(Path.Combine(repo, "n.txt"), "n");
        TempFolder.Git(repo, "add", "n.txt");
        TempFolder.Git(repo, "commit", "-q", "-m", "second");

        // One local commit that has not been pushed gives ahead 1 and behind 0.
        var ahead = await _git.GetStatusSummaryAsync(repo);
        Assert.Equal((1, 0, "origin/main"), (ahead.Ahead, ahead.Behind, ahead.UpstreamName));
        Assert.Equal("origin/main", await _git.GetCurrentUpstreamAsync(repo));
        Assert.True((await _git.PushAsync(repo)).Succeeded);
        Assert.Equal(0, (await _git.GetStatusSummaryAsync(repo)).Ahead);
        Assert.Contains(await _git.GetBranchesAsync(repo), branch => branch is { Name: "origin/main", IsRemote: true });

        // Dropping the local commit leaves the branch one behind origin, and pull brings it level
        // again.
        TempFolder.Git(repo, "reset", "-q", "--hard", "HEAD~1");
        Assert.Equal(1, (await _git.GetStatusSummaryAsync(repo)).Behind);
        Assert.True((await _git.PullAsync(repo)).Succeeded);
        Assert.Equal((0, 0), ((await _git.GetStatusSummaryAsync(repo)).Ahead, (await _git.GetStatusSummaryAsync(repo)).Behind));
    }

    [Fact]
    public async Task PlainFolder_IsNoRepository_AndGivesEmptyLists()
    {
        using var temp = new TempFolder();
        var folder = temp.Files("plain", "readme.md");

        var summary = await _git.GetStatusSummaryAsync(folder);

        // Outside a repository the summary says so instead of failing, the lists are empty and
        // there is no upstream.
        Assert.Equal((false, "Not a git repository."), (summary.IsGitRepository, summary.Message));
        Assert.Empty(await _git.GetChangedFilesAsync(folder));
        Assert.Empty(await _git.GetRecentCommitsAsync(folder));
        Assert.Null(await _git.GetCurrentUpstreamAsync(folder));
    }

    [Fact]
    public async Task DailyCounts_FillEveryDayOfTheWindow()
    {
        using var temp = new TempFolder();
        var repo = temp.Repository("repo");
        TempFolder.Git(repo, "commit", "-q", "--allow-empty", "-m", "today");
        // Noon two days back, given without a zone, keeps the commit well inside that local
        // calendar day.
        var old = DateTime.Today.AddDays(-2).AddHours(12).ToString("yyyy-MM-ddTHH:mm:ss");
        TempFolder.Git(repo, "commit", "-q", "--allow-empty", "-m", "older", $"--date={old}");

        // Asks for a 3 day window ending today, oldest day first, with days that have no commits
        // filled with 0.
        var counts = await _git.GetDailyCommitCountsAsync(repo, 3);

        Assert.Equal([DateTime.Today.AddDays(-2), DateTime.Today.AddDays(-1), DateTime.Today], counts.Select(day => day.Date));
        // Today counts 2, the setup commit first plus today; yesterday counts 0; two days ago
        // counts 1 for older.
        Assert.Equal([1, 0, 2], counts.Select(day => day.CommitCount));
    }
}
