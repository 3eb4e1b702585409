/*
 * Exercises ProjectDetailsViewModel against real git repositories built by TempFolder, a real
 * GitService and a real ProjectRepository, so every assertion reflects actual git output.
 * OpenAsync saves a project, reads it back, builds the view model and awaits InitializeAsync
 * before any test looks at git state. The tests then change the working tree or run commands, and
 * read display strings, file lists, branches and enabled flags.
 */
using ProjectHub.Models;
using ProjectHub.Services;
using ProjectHub.ViewModels;

namespace ProjectHub.Tests;

public class ProjectDetailsViewModelTests
{
    /// <summary>
    /// The project is read back after saving so the view model receives the stored Id and fields.
    /// Each NewRepository call points at the same database file, so later reads see the same data.
    /// </summary>
    private static async Task<ProjectDetailsViewModel> OpenAsync(TempFolder temp, string path, string name = "demo")
    {
        var repository = temp.NewRepository();
        var id = await repository.SaveProjectAsync(new ProjectModel { Name = name, Path = path });
        var viewModel = new ProjectDetailsViewModel((await repository.GetProjectsAsync()).Single(project => project.Id == id), new RecordingLauncher(), new GitService(), repository);
        await viewModel.InitializeAsync();
        return viewModel;
    }

    [Fact]
    public async Task Save_KeepsATrimmedName_AndIgnoresABlankOne()
    {
        using var temp = new TempFolder();
        var viewModel = await OpenAsync(temp, temp.Files("p"), "Old");
        var changed = new List<string?>();
        viewModel.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        // Surrounding spaces are trimmed on save. A whitespace-only name afterwards must leave
        // "New name" in place rather than blanking it.
        viewModel.RenameProjectName = "  New name ";
        viewModel.Save();
        viewModel.RenameProjectName = "   ";
        viewModel.Save();

        Assert.Equal(("New name", "New name - Project Details"), (viewModel.ProjectName, viewModel.WindowTitle));
        // WindowTitle is derived from the name, so it must raise its own change notification for a
        // bound title to update.
        Assert.Contains(nameof(viewModel.WindowTitle), changed);
        // A second repository instance reads the same file, which shows the rename was written to
        // storage and not only kept in memory.
        Assert.Equal("New name", Assert.Single(await temp.NewRepository().GetProjectsAsync()).Name);
    }

    [Fact]
    public async Task Refresh_FillsSummaryChangesBranchesAndCommits()
    {
        using var temp = new TempFolder();
        var repo = temp.Repository("repo");
        // A second branch at the same commit, so two local branches exist while main stays
        // current.
        TempFolder.Git(repo, "branch", "feature");
        // Changing tracked a.txt makes it unstaged, and new.txt is untracked; nothing is staged.
        File.AppendAllText(Path.Combine(repo, "a.txt"), "changed");
        File.WriteAllText(Path.Combine(repo, "new.txt"), "new");

        var viewModel = await OpenAsync(temp, repo);

        Assert.True(viewModel.IsGitSummaryVisible);
        // The counts follow from the setup: staged 0, unstaged 1 (a.txt), untracked 1 (new.txt).
        Assert.Equal(("main", "Dirty (staged: 0, unstaged: 1, untracked: 1)"), (viewModel.BranchDisplay, viewModel.DirtyDisplay));
        Assert.Equal(["a.txt"], viewModel.UnstagedFiles.Select(file => file.RelativePath));
        Assert.Equal(["new.txt"], viewModel.UntrackedFiles.Select(file => file.RelativePath));
        Assert.True(viewModel.ShowNoStagedFiles);
        // Branch names come back sorted, feature before main.
        Assert.Equal(["feature", "main"], viewModel.LocalBranches.Select(branch => branch.Name));
        Assert.Equal("first", Assert.Single(viewModel.RecentCommits).Subject);
        // The activity series has 30 points and only the single "first" commit falls inside it, so
        // exactly one day has a non-zero count.
        Assert.Equal((30, 1), (viewModel.ActivityPoints.Count, viewModel.TotalCommitsInWindow));
        Assert.Equal(1, Assert.Single(viewModel.TopNonZeroActivityDays).CommitCount);
    }

    [Fact]
    public async Task Commit_NeedsAMessage_AndEmptiesTheBoxAfterwards()
    {
        using var temp = new TempFolder();
        var repo = temp.Repository("repo");
        File.WriteAllText(Path.Combine(repo, "new.txt"), "new");
        var viewModel = await OpenAsync(temp, repo);

        // With an empty message the commit does nothing: IsCommitEnabled stays false and there is
        // still one commit.
        await viewModel.CommitCommand.ExecuteAsync(null);
        Assert.False(viewModel.IsCommitEnabled);
        Assert.Single(viewModel.RecentCommits);

        // new.txt is untracked, so staging everything is what puts it into the commit and leaves
        // the tree Clean.
        viewModel.StageAllBeforeCommit = true;
        viewModel.CommitMessage = "second";
        Assert.True(viewModel.IsCommitEnabled);
        await viewModel.CommitCommand.ExecuteAsync(null);

        Assert.Equal(string.Empty, viewModel.CommitMessage);
        Assert.Equal(["second", "first"], viewModel.RecentCommits.Select(commit => commit.Subject));
        Assert.Equal("Clean", viewModel.DirtyDisplay);
        // LogOutput collects a line for each git action; this checks the success line for the
        // commit.
        Assert.Contains("commit [OK]", viewModel.LogOutput);
    }

    [Fact]
    public async Task SwitchBranch_IsRefusedWhileDirty_AndWorksWhenClean()
    {
        using var temp = new TempFolder();
        var repo = temp.Repository("repo");
        TempFolder.Git(repo, "branch", "feature");
        File.WriteAllText(Path.Combine(repo, "new.txt"), "new");
        var viewModel = await OpenAsync(temp, repo);
        var feature = viewModel.LocalBranches.Single(branch => branch.Name == "feature");

        // The untracked new.txt makes the tree dirty, so the switch is refused. Asking git
        // directly confirms the checkout is still on main.
        await viewModel.SwitchBranchCommand.ExecuteAsync(feature);
        Assert.True(viewModel.IsBranchSwitchingBlockedByDirtyState);
        Assert.StartsWith("Working tree is dirty.", viewModel.GitMessage);
        Assert.Equal("main", TempFolder.Git(repo, "branch", "--show-current"));

        File.Delete(Path.Combine(repo, "new.txt"));
        // After the file is deleted, Refresh makes the view model see the clean tree. The branch
        // is then taken from the refreshed list rather than reusing the earlier feature item.
        await viewModel.RefreshCommand.ExecuteAsync(null);
        await viewModel.SwitchBranchCommand.ExecuteAsync(viewModel.LocalBranches.Single(branch => branch.Name == "feature"));
        Assert.Equal("feature", viewModel.BranchDisplay);
    }

    [Fact]
    public async Task PushAndPull_WithoutUpstream_AreDisabledAndSaySo()
    {
        using var temp = new TempFolder();
        var viewModel = await OpenAsync(temp, temp.Repository("repo"));

        // The repository has no remote, so its branch has no upstream. The push command still
        // runs, and it reports the reason in GitMessage.
        await viewModel.PushCommand.ExecuteAsync(null);

        Assert.False(viewModel.IsPushEnabled || viewModel.IsPullEnabled);
        Assert.Equal("No upstream configured for current branch.", viewModel.PushHint);
        Assert.Equal("No upstream configured for current branch. Set upstream before pushing.", viewModel.GitMessage);
    }

    [Fact]
    public async Task PlainFolder_ShowsNotARepository_AndDisablesGitActions()
    {
        using var temp = new TempFolder();
        // A plain folder with no git repository, so every git-driven action must be switched off.
        var viewModel = await OpenAsync(temp, temp.Files("plain", "readme.md"));

        Assert.Equal("Not a git repository.", viewModel.GitMessage);
        Assert.True(viewModel.ShowGitActionsDisabledMessage);
        Assert.False(viewModel.AreFileActionButtonsEnabled || viewModel.IsCommitEnabled);
    }
}
