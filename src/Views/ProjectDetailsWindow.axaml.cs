/*
 * Code-behind for the project details window. It builds the item templates of its lists in code
 * and saves when Enter is pressed in the rename box. It moves focus to that box when the editor
 * view model asks. Focus is tried both on Loaded and on each DataContext change, because it can
 * fail before the window is loaded.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Media.Immutable;
using ProjectHub.ViewModels;

namespace ProjectHub.Views;

public partial class ProjectDetailsWindow : Window
{
    private static readonly FuncDataTemplate<object> DetailRowTemplate = new((_, _) => CreateDetailRow());

    private static readonly FuncDataTemplate<object> SecondaryDetailRowTemplate = new((_, _) => CreateDetailRow());

    public ProjectDetailsWindow()
    {
        InitializeComponent();
        ApplyItemTemplates();
        Loaded += OnLoaded;
        DataContextChanged += OnDataContextChanged;
        PlatformEffects.Initialize(this);
    }

    private void OnLoaded(object? sender, EventArgs eventArgs)
    {
        // After load, OnDataContextChanged is attached a second time, so later DataContext changes
        // run ApplyRenameFocus twice. The second run does nothing once the flag is cleared.
        DataContextChanged += OnDataContextChanged;
        ApplyRenameFocus();
    }

    private void OnDataContextChanged(object? sender, EventArgs eventArgs)
    {
        ApplyRenameFocus();
    }

    private void OnRenameProjectNameTextBoxKeyDown(object? sender, KeyEventArgs keyEventArgs)
    {
        if (DataContext is not ProjectEditorViewModel viewModel)
        {
            return;
        }

        if (keyEventArgs.Key == Key.Enter)
        {
            // Marking the key as handled keeps Enter from being passed on to other handlers.
            viewModel.Save();
            keyEventArgs.Handled = true;
        }
    }

    /// <summary>
    /// Focuses the rename box and then clears ShouldFocusProjectNameOnOpen, so the request counts
    /// for one open only. Before the window is loaded the focus fails and the request is kept.
    /// </summary>
    private void ApplyRenameFocus()
    {
        if (DataContext is ProjectEditorViewModel { ShouldFocusProjectNameOnOpen: true } viewModel && RenameProjectNameTextBox.Focus())
        {
            viewModel.ShouldFocusProjectNameOnOpen = false;
            return;
        }
    }

    /// <summary>
    /// The rows of the lists are built in code by the factories beside this file.
    /// </summary>
    private void ApplyItemTemplates()
    {
        // The panel template is a factory, so each control gets its own tags panel.
        LanguagesItemsControl.ItemsPanel = new FuncTemplate<Panel?>(CreateTagsPanel);
        LanguagesItemsControl.ItemTemplate = RowTemplate(CreateTagChip);
        StagedFilesItemsControl.ItemTemplate = RowTemplate(CreateStagedFileRow);
        UnstagedFilesItemsControl.ItemTemplate = RowTemplate(CreateUnstagedFileRow);
        UntrackedFilesItemsControl.ItemTemplate = RowTemplate(RowBuilders.BuildUntrackedFileRow);
        LocalBranchesItemsControl.ItemTemplate = RowTemplate(RowBuilders.BuildLocalBranchRow);
        RemoteBranchesItemsControl.ItemTemplate = RowTemplate(RowBuilders.BuildRemoteBranchRow);
        RecentCommitsItemsControl.ItemTemplate = RowTemplate(RowBuilders.BuildRecentCommitRow);
    }

    /// <summary>
    /// The item argument is ignored, so each item gets a fresh control that takes its data through
    /// bindings on its data context.
    /// </summary>
    private static FuncDataTemplate<object> RowTemplate(Func<Control> build) => new((_, _) => build());

    /// <summary>
    /// Builds a two-column row: a fixed 170-unit label column and the rest for the value. It binds
    /// to Label and Value, so any item shown with this row needs properties of those names.
    /// </summary>
    private static Grid CreateDetailRow()
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("170,*"),
            ColumnSpacing = 12,
            Margin = new Thickness(0, 0, 0, 4)
        };

        var labelTextBlock = new TextBlock
        {
            Foreground = new ImmutableSolidColorBrush(0xCCE0E8F2)
        };
        Grid.SetColumn(labelTextBlock, 0);
        labelTextBlock.Bind(TextBlock.TextProperty, new Binding("Label"));
        grid.Children.Add(labelTextBlock);

        var valueTextBlock = new TextBlock();
        Grid.SetColumn(valueTextBlock, 1);
        valueTextBlock.Bind(TextBlock.TextProperty, new Binding("Value"));
        grid.Children.Add(valueTextBlock);

        return grid;
    }
}
