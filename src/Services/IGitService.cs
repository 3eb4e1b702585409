/*
 * Declares the asynchronous repository operations: queries for status, recent commits, daily
 * commit counts, changed files, branches and upstream, and commands for staging, committing,
 * pushing, pulling and checkout. Every member takes the repository path first and an optional
 * cancellation token last, and every command returns a GitOperationResult.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ProjectHub.Models;

namespace ProjectHub.Services;

/// <summary>
/// Git CLI の操作を担当するサービス
/// </summary>
public interface IGitService
{
    Task<GitStatusSummary> GetStatusSummaryAsync(string repoPath, CancellationToken cancellationToken = default);
    /// <summary>
    /// Optional-parameter defaults on an interface, such as 20 here and 30 below, apply only to
    /// calls made through IGitService; calls on the concrete type use that type's own defaults.
    /// </summary>
    Task<IReadOnlyList<GitCommit>> GetRecentCommitsAsync(string repoPath, int limit = 20, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<DailyCommitCount>> GetDailyCommitCountsAsync(string repoPath, int days = 30, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<GitFileChange>> GetChangedFilesAsync(string repoPath, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<GitBranch>> GetBranchesAsync(string repoPath, CancellationToken cancellationToken = default);
    /// <summary>
    /// The return type is nullable, so callers must handle null.
    /// </summary>
    Task<string?> GetCurrentUpstreamAsync(string repoPath, CancellationToken cancellationToken = default);

    Task<GitOperationResult> StageFilesAsync(string repoPath, IReadOnlyList<string> paths, CancellationToken cancellationToken = default);
    Task<GitOperationResult> UnstageFilesAsync(string repoPath, IReadOnlyList<string> paths, CancellationToken cancellationToken = default);
    Task<GitOperationResult> StageAllAsync(string repoPath, CancellationToken cancellationToken = default);
    Task<GitOperationResult> UnstageAllAsync(string repoPath, CancellationToken cancellationToken = default);

    Task<GitOperationResult> CommitAsync(string repoPath, string message, CancellationToken cancellationToken = default);
    Task<GitOperationResult> PushAsync(string repoPath, CancellationToken cancellationToken = default);
    Task<GitOperationResult> PullAsync(string repoPath, CancellationToken cancellationToken = default);
    Task<GitOperationResult> CheckoutBranchAsync(string repoPath, string branch, CancellationToken cancellationToken = default);
}
