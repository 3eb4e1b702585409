/*
 * Drives the import dialog. Each discovered project becomes an item view model, and the dialog
 * listens to every item's PropertyChanged, so toggling one checkbox refreshes the count-based
 * labels. The commands select all, deselect all, confirm or cancel. Confirm and cancel end by
 * raising Completed with a result; the view model itself closes nothing.
 */
using CommunityToolkit.Mvvm.Input;
using ProjectHub.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace ProjectHub.ViewModels;

public partial class ImportProjectsViewModel : ViewModelBase
{
    public ImportProjectsViewModel(
        string rootFolderPath,
        IReadOnlyList<DiscoveredProjectModel> discoveredProjects)
    {
        RootFolderPath = rootFolderPath;
        Items = new ObservableCollection<DiscoveredProjectItemViewModel>(
            discoveredProjects.Select(project => new DiscoveredProjectItemViewModel(project, rootFolderPath)));

        foreach (var item in Items)
        {
            // SelectedCount is computed rather than stored, so without this subscription the
            // button text would go stale when a single item is toggled.
            item.PropertyChanged += OnItemPropertyChanged;
        }
    }

    public event EventHandler<ImportProjectsDialogResult>? Completed;

    public string RootFolderPath { get; }

    public ObservableCollection<DiscoveredProjectItemViewModel> Items { get; }

    public int FoundCount => Items.Count;

    /// <summary>
    /// Walks every item on each read.
    /// </summary>
    public int SelectedCount => Items.Count(item => item.IsSelected);

    public bool HasItems => FoundCount > 0;

    public bool IsEmptyStateVisible => !HasItems;

    /// <summary>
    /// For example, 5 found with 2 checked gives "Import Selected (2)".
    /// </summary>
    public string ImportButtonText => $"Import Selected ({SelectedCount})";

    public string CancelButtonText => HasItems ? "Cancel" : "Close";

    [RelayCommand]
    private void SelectAll()
    {
        foreach (var project in Items)
        {
            project.IsSelected = true;
        }

        // Items whose flag actually changes already raise notifications through
        // OnItemPropertyChanged; this call raises them once more after the loop.
        NotifySelectionChanged();
    }

    [RelayCommand]
    private void DeselectAll()
    {
        foreach (var project in Items)
        {
            project.IsSelected = false;
        }

        NotifySelectionChanged();
    }

    [RelayCommand]
    private void ImportSelected()
    {
        // With nothing selected, no Completed event is raised, so the dialog stays open. For
        // example, 3 found and 0 checked leaves the button doing nothing.
        if (!HasItems || SelectedCount == 0)
        {
            return;
        }

        // ToArray takes the selection at this moment, so later toggles do not alter the result.
        var selectedProjects = Items
            .Where(item => item.IsSelected)
            .Select(item => item.Project)
            .ToArray();

        Completed?.Invoke(
            this,
            new ImportProjectsDialogResult
            {
                IsConfirmed = true,
                SelectedProjects = selectedProjects
            });
    }

    [RelayCommand]
    private void Cancel()
    {
        Completed?.Invoke(
            this,
            new ImportProjectsDialogResult
            {
                IsConfirmed = false,
                SelectedProjects = Array.Empty<DiscoveredProjectModel>()
            });
    }

    [RelayCommand]
    private void Close()
    {
        // When the list is empty the cancel button reads "Close", and it returns the same
        // unconfirmed, empty result as Cancel.
        Cancel();
    }

    private void OnItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(DiscoveredProjectItemViewModel.IsSelected))
        {
            NotifySelectionChanged();
        }
    }

    private void NotifySelectionChanged()
    {
        OnPropertyChanged(nameof(SelectedCount));
        OnPropertyChanged(nameof(ImportButtonText));
        OnPropertyChanged(nameof(CancelButtonText));
        OnPropertyChanged(nameof(IsEmptyStateVisible));
    }
}
