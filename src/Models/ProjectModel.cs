/*
 * Mutable record of a tracked project: identity, path, a languages string defaulting to "Unknown",
 * UTC timestamps, and an optional link to a root folder with that folder's name and path.
 */
namespace ProjectHub.Models;

public sealed class ProjectModel
{
    public long Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Path { get; set; } = string.Empty;

    public string LanguagesCsv { get; set; } = "Unknown";

    public DateTime AddedAtUtc { get; set; }

    public DateTime? LastOpenedAtUtc { get; set; }

    public DateTime LastModifiedAtUtc { get; set; }

    public long? RootFolderId { get; set; }

    public string? RootFolderName { get; set; }

    public string? RootFolderPath { get; set; }

    public string? ProjectType { get; set; }
}
