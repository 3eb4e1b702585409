/*
 * Wraps one discovered project as a row of the import list. It passes the project's fields through
 * read-only and adds a selection flag that starts true. The path relative to the scanned root is
 * worked out once, in the constructor.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ProjectHub.Models;

namespace ProjectHub.ViewModels;

public partial class DiscoveredProjectItemViewModel : ObservableObject
{
    public DiscoveredProjectItemViewModel(DiscoveredProjectModel project, string rootFolderPath)
    {
        Project = project;
        // Every project starts checked, so confirming without changes imports all of them.
        isSelected = true;
        RootRelativePath = TryGetRootRelativePath(project.Path, rootFolderPath);
    }

    public DiscoveredProjectModel Project { get; }

    public string Name => Project.Name;

    public string Path => Project.Path;

    public string ProjectType => Project.ProjectType;

    public string MarkerFile => Project.PreferredOpenPath;

    public string RootRelativePath { get; }

    [ObservableProperty]
    private bool isSelected;

    /// <summary>
    /// If GetRelativePath throws, the full path is shown instead, so the row still has text.
    /// </summary>
    private static string TryGetRootRelativePath(string path, string rootFolderPath)
    {
        try
        {
            return System.IO.Path.GetRelativePath(rootFolderPath, path);
        }
        catch
        {
            return path;
        }
    }
}
