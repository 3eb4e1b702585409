/*
 * Code-behind for the import dialog. It loads its markup, then passes itself to
 * PlatformEffects.Initialize.
 */
using Avalonia.Controls;
using Avalonia.Input;
using ProjectHub.Models;

namespace ProjectHub.Views;

public partial class ImportProjectsWindow : Window
{
    public ImportProjectsWindow()
    {
        InitializeComponent();
        PlatformEffects.Initialize(this);
    }
}
