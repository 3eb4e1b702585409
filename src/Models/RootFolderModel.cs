/*
 * Mutable record of a root folder with its id, name, path, and UTC added and last-scanned times.
 */
namespace ProjectHub.Models;

public sealed class RootFolderModel
{
    public long Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Path { get; set; } = string.Empty;

    public DateTime AddedAtUtc { get; set; }

    public DateTime LastScannedAtUtc { get; set; }
}
