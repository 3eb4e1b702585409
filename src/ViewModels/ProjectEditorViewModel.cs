using CommunityToolkit.Mvvm.ComponentModel;
using ProjectHub.Data;
using ProjectHub.Models;

namespace ProjectHub.ViewModels;

/// <summary>
/// The rename part of the project details window: the editable name and its save.
/// </summary>
public abstract partial class ProjectEditorViewModel : ViewModelBase
{
    private readonly ProjectModel _editedProject;
    private readonly ProjectRepository _editorRepository;

    [ObservableProperty]
    private string renameProjectName;

    protected ProjectEditorViewModel(ProjectModel project, ProjectRepository repository)
    {
        _editedProject = project;
        _editorRepository = repository;
        renameProjectName = project.Name;
    }

    public bool ShouldFocusProjectNameOnOpen { get; set; }

    /// <summary>
    /// Trims the name and saves it; a blank name is ignored and nothing is written.
    /// </summary>
    public void Save()
    {
        var name = RenameProjectName.Trim();
        if (name.Length == 0)
        {
            return;
        }

        _editorRepository.RenameProject(_editedProject.Id, name);
        _editedProject.Name = name;
        RenameProjectName = name;
        OnPropertyChanged(nameof(ProjectDetailsViewModel.ProjectName));
        OnPropertyChanged(nameof(ProjectDetailsViewModel.WindowTitle));
    }
}
