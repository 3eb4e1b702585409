/*
 * Describes four read-only string properties for compiled bindings: the branch name and the commit
 * date, author and subject. Each getter casts the bound item to GitBranch or GitCommit, so it
 * throws if a row's DataContext is of another type. The null setter marks each property as
 * read-only.
 */
using Avalonia.Data.Core;
using ProjectHub.Models;

namespace ProjectHub.Views;

/// <summary>
/// Property descriptions for the compiled bindings of the branch and commit rows in
/// ProjectDetailsWindow.UntrackedBranchAndCommitRows.cs.
/// </summary>
internal static class RowPropertyInfos
{
    public static IPropertyInfo BranchName() =>
        new ClrPropertyInfo(nameof(GitBranch.Name), item => ((GitBranch)item).Name, null, typeof(string));

    public static IPropertyInfo CommitDateDisplay() =>
        new ClrPropertyInfo(nameof(GitCommit.DateDisplay), item => ((GitCommit)item).DateDisplay, null, typeof(string));

    public static IPropertyInfo CommitAuthor() =>
        new ClrPropertyInfo(nameof(GitCommit.Author), item => ((GitCommit)item).Author, null, typeof(string));

    public static IPropertyInfo CommitSubject() =>
        new ClrPropertyInfo(nameof(GitCommit.Subject), item => ((GitCommit)item).Subject, null, typeof(string));
}
