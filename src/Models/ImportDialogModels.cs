/*
 * Holds projects proposed for import and the dialog's outcome: whether the user confirmed and
 * which discovered projects were chosen.
 */
namespace ProjectHub.Models;

public sealed class DiscoveredProjectModel
{
    public string Name { get; set; } = string.Empty;
    public string Path { get; set; } = string.Empty;
    public string ProjectType { get; set; } = "Unknown";
    public string? PreferredOpenPath { get; set; }
}

public sealed class ImportProjectsDialogResult
{
    public bool IsConfirmed { get; init; }

    public IReadOnlyList<DiscoveredProjectModel> SelectedProjects { get; init; } = [];
}
