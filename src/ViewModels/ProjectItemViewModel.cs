/*
 * Wraps a ProjectModel as an observable item for binding, with fields copied in by FromModel and
 * back out by ToModel. The computed display properties are never stored. Instead, the generated
 * change hooks below raise PropertyChanged for each computed property when its source field
 * changes, so bound views refresh without those values being set directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using ProjectHub.Models;

namespace ProjectHub.ViewModels
{
    public partial class ProjectItemViewModel : ObservableObject
    {
        [ObservableProperty] private long id;
        [ObservableProperty] private string name = string.Empty;
        [ObservableProperty] private string path = string.Empty;
        [ObservableProperty] private DateTime addedAtUtc;
        [ObservableProperty] private DateTime? lastOpenedAtUtc;
        [ObservableProperty] private DateTime lastModifiedAtUtc;
        [ObservableProperty] private string languagesCsv = "Unknown";
        [ObservableProperty] private long? rootFolderId;
        [ObservableProperty] private string? rootFolderName;
        [ObservableProperty] private string? rootFolderPath;
        [ObservableProperty] private string? projectType;

        /// <summary>
        /// Reparses the comma-separated languages on every read. It trims entries, drops empty ones
        /// and removes case-insensitive duplicates, keeping the first one seen: "C#, c#,,Python"
        /// gives ["C#", "Python"].
        /// </summary>
        public IReadOnlyList<string> Languages =>
            (LanguagesCsv ?? string.Empty)
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();

        /// <summary>
        /// Converts the stored UTC time to local time and formats it with the current culture's
        /// short date and time pattern.
        /// </summary>
        public string LastModifiedDisplay => LastModifiedAtUtc.ToLocalTime().ToString("g");

        public string LastOpenedDisplay => LastOpenedAtUtc?.ToLocalTime().ToString("g") ?? "Never";

        public string RootFolderDisplay =>
            string.IsNullOrWhiteSpace(RootFolderName) ? "(No group)" : RootFolderName;

        public bool HasProjectType => !string.IsNullOrWhiteSpace(ProjectType);

        public bool HasRootFolder => !string.IsNullOrWhiteSpace(RootFolderPath);

        /// <summary>
        /// Setting LastOpenedAtUtc raises its own notification, but no generated hook re-announces
        /// the display text, so it is raised here. Assigning LastOpenedAtUtc anywhere else leaves
        /// LastOpenedDisplay stale in the view.
        /// </summary>
        public void MarkOpened(DateTime openedAtUtc)
        {
            LastOpenedAtUtc = openedAtUtc;
            OnPropertyChanged(nameof(LastOpenedDisplay));
        }

        /// <summary>
        /// Builds a new item from the model, and ToModel does the reverse copy, so both must list
        /// the same fields.
        /// </summary>
        public static ProjectItemViewModel FromModel(ProjectModel model)
        {
            return new ProjectItemViewModel
            {
                Id = model.Id,
                Name = model.Name,
                Path = model.Path,
                AddedAtUtc = model.AddedAtUtc,
                LastOpenedAtUtc = model.LastOpenedAtUtc,
                LastModifiedAtUtc = model.LastModifiedAtUtc,
                LanguagesCsv = model.LanguagesCsv,
                RootFolderId = model.RootFolderId,
                RootFolderName = model.RootFolderName,
                RootFolderPath = model.RootFolderPath,
                ProjectType = model.ProjectType
            };
        }

        public ProjectModel ToModel()
        {
            return new ProjectModel
            {
                Id = Id,
                Name = Name,
                Path = Path,
                AddedAtUtc = AddedAtUtc,
                LastOpenedAtUtc = LastOpenedAtUtc,
                LastModifiedAtUtc = LastModifiedAtUtc,
                LanguagesCsv = LanguagesCsv,
                RootFolderId = RootFolderId,
                RootFolderName = RootFolderName,
                RootFolderPath = RootFolderPath,
                ProjectType = ProjectType
            };
        }

        /// <summary>
        /// Each hook below re-announces the computed property that reads the changed field.
        /// </summary>
        partial void OnLastModifiedAtUtcChanged(DateTime value)
        {
            OnPropertyChanged(nameof(LastModifiedDisplay));
        }

        partial void OnLanguagesCsvChanged(string value)
        {
            OnPropertyChanged(nameof(Languages));
        }

        partial void OnRootFolderNameChanged(string? value)
        {
            OnPropertyChanged(nameof(RootFolderDisplay));
        }

        partial void OnRootFolderPathChanged(string? value)
        {
            OnPropertyChanged(nameof(HasRootFolder));
        }

        partial void OnProjectTypeChanged(string? value)
        {
            OnPropertyChanged(nameof(HasProjectType));
        }
    }
}
