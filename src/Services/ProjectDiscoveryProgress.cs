/*
 * Immutable snapshot of discovery progress counts: directories scanned and projects found.
 */
using ProjectHub.Models;

namespace ProjectHub.Services;

public readonly record struct ProjectDiscoveryProgress(int ScannedDirectoryCount, int FoundProjectCount);
