/*
 * Builds in code the controls for one tag or one changed-file row of the project details window.
 * Each row reads its own item through bindings, while its button reaches the window's view model.
 * The Command binding walks up to the enclosing Window and uses that window's DataContext, and
 * CommandParameter passes the row's item. As a result, the staged list calls UnstageFileCommand
 * and the unstaged list calls StageFileCommand with the clicked file.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;

namespace ProjectHub.Views
{
    public partial class ProjectDetailsWindow : Window
    {
        private static WrapPanel CreateTagsPanel()
        {
            var panel = new WrapPanel();
            // Template priority ranks below a local value, so setting Orientation directly on the
            // panel still replaces this one.
            panel.SetValue(WrapPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
            return panel;
        }

        private static Border CreateTagChip()
        {
            var chip = new Border();
            chip.Classes.Add("chip");
            chip.Margin = new Thickness(0, 0, 6, 0);

            var text = new TextBlock();
            // An empty Binding uses the whole DataContext, so each tag item is itself the text
            // shown.
            text.Bind(TextBlock.TextProperty, new Binding());
            chip.Child = text;

            return chip;
        }

        private static Grid CreateStagedFileRow()
        {
            // Columns Auto, star, Auto: the status code and the button take their own width, and
            // the path fills the rest, trimmed with an ellipsis when too long.
            var row = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                ColumnSpacing = 8,
                Margin = new Thickness(0, 0, 0, 4)
            };

            var status = new TextBlock { FontWeight = FontWeight.SemiBold };
            Grid.SetColumn(status, 0);
            status.Bind(TextBlock.TextProperty, new Binding("StatusCode"));
            row.Children.Add(status);

            var path = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
            Grid.SetColumn(path, 1);
            path.Bind(TextBlock.TextProperty, new Binding("RelativePath"));
            row.Children.Add(path);

            var unstageButton = new Button { Content = "Unstage" };
            Grid.SetColumn(unstageButton, 2);
            // The file item's CanUnstage flag turns the button on or off.
            unstageButton.Bind(InputElement.IsEnabledProperty, new Binding("CanUnstage"));
            // The row's DataContext is the file item, so the command is looked up on the
            // DataContext of the ancestor Window instead.
            unstageButton.Bind(Button.CommandProperty, new Binding("DataContext.UnstageFileCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
            });
            // "." binds to the item itself, which becomes the command's argument.
            unstageButton.Bind(Button.CommandParameterProperty, new Binding("."));
            row.Children.Add(unstageButton);

            return row;
        }

        private static Grid CreateUnstagedFileRow()
        {
            var row = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                ColumnSpacing = 8,
                Margin = new Thickness(0, 0, 0, 4)
            };

            var status = new TextBlock { FontWeight = FontWeight.SemiBold };
            Grid.SetColumn(status, 0);
            status.Bind(TextBlock.TextProperty, new Binding("StatusCode"));
            row.Children.Add(status);

            var path = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
            Grid.SetColumn(path, 1);
            path.Bind(TextBlock.TextProperty, new Binding("RelativePath"));
            row.Children.Add(path);

            // Same layout as the staged row, but the button stages, enabled by CanStage and
            // calling StageFileCommand.
            var stageButton = new Button { Content = "Stage" };
            Grid.SetColumn(stageButton, 2);
            stageButton.Bind(InputElement.IsEnabledProperty, new Binding("CanStage"));
            stageButton.Bind(Button.CommandProperty, new Binding("DataContext.StageFileCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
            });
            stageButton.Bind(Button.CommandParameterProperty, new Binding("."));
            row.Children.Add(stageButton);

            return row;
        }
    }
}
