/*
 * Holds code-built row layouts for the untracked files, the local and remote branches and the
 * recent commits in the project details window. The untracked and local branch rows use
 * path-string bindings and pass their item to a command found on the ancestor window's
 * DataContext. The remote branch and commit rows use compiled bindings built from the property
 * descriptions in RowPropertyInfos, so their DataContext has to be a GitBranch or a GitCommit.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;

namespace ProjectHub.Views
{
    public partial class ProjectDetailsWindow : Window
    {
        private static class RowBuilders
        {
            /// <summary>
            /// Same three columns as the unstaged file row, and its Stage button calls the same
            /// StageFileCommand, so untracked and unstaged files are staged through one command.
            /// </summary>
            public static Grid BuildUntrackedFileRow()
            {
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                    ColumnSpacing = 8,
                    Margin = new Thickness(0, 0, 0, 4)
                };

                var statusText = new TextBlock();
                grid.Children.Add(statusText);
                Grid.SetColumn(statusText, 0);
                statusText.Bind(TextBlock.TextProperty, new Binding("StatusCode"));
                statusText.FontWeight = FontWeight.SemiBold;

                var pathText = new TextBlock();
                grid.Children.Add(pathText);
                Grid.SetColumn(pathText, 1);
                pathText.Bind(TextBlock.TextProperty, new Binding("RelativePath"));
                pathText.TextTrimming = TextTrimming.CharacterEllipsis;

                var stageButton = new Button();
                grid.Children.Add(stageButton);
                Grid.SetColumn(stageButton, 2);
                stageButton.Content = "Stage";
                stageButton.Bind(Button.IsEnabledProperty, new Binding("CanStage"));
                stageButton.Bind(Button.CommandProperty, new Binding("DataContext.StageFileCommand")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
                });
                stageButton.Bind(Button.CommandParameterProperty, new Binding("."));

                return grid;
            }

            /// <summary>
            /// Two columns: the branch name fills the row, and the Switch button sizes to its
            /// content.
            /// </summary>
            public static Grid BuildLocalBranchRow()
            {
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                    ColumnSpacing = 8,
                    Margin = new Thickness(0, 0, 0, 4)
                };

                var nameText = new TextBlock();
                grid.Children.Add(nameText);
                Grid.SetColumn(nameText, 0);
                nameText.Bind(TextBlock.TextProperty, new Binding("DisplayName"));

                var switchButton = new Button();
                grid.Children.Add(switchButton);
                Grid.SetColumn(switchButton, 1);
                switchButton.Content = "Switch";
                // The branch item's CanSwitch flag turns the button on or off, and the parameter
                // binding passes the branch to SwitchBranchCommand.
                switchButton.Bind(Button.IsEnabledProperty, new Binding("CanSwitch"));
                switchButton.Bind(Button.CommandProperty, new Binding("DataContext.SwitchBranchCommand")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
                });
                switchButton.Bind(Button.CommandParameterProperty, new Binding("."));

                return grid;
            }

            public static TextBlock BuildRemoteBranchRow()
            {
                var textBlock = new TextBlock();
                // The compiled path reads Name through the ClrPropertyInfo getter and uses an
                // accessor that follows the item's property change notifications.
                textBlock.Bind(TextBlock.TextProperty, new CompiledBindingExtension(
                    new CompiledBindingPathBuilder(1)
                        .Property(RowPropertyInfos.BranchName(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                        .Build()));
                // The bottom margin of 4 matches the spacing of the other rows.
                textBlock.Margin = new Thickness(0, 0, 0, 4);
                return textBlock;
            }

            public static Grid BuildRecentCommitRow()
            {
                // Fixed widths of 170 and 180 keep dates and authors aligned from row to row, and
                // the subject takes the remaining width.
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("170,180,*"),
                    ColumnSpacing = 10,
                    Margin = new Thickness(0, 0, 0, 5)
                };

                var dateText = new TextBlock();
                grid.Children.Add(dateText);
                Grid.SetColumn(dateText, 0);
                dateText.Bind(TextBlock.TextProperty, new CompiledBindingExtension(
                    new CompiledBindingPathBuilder(1)
                        .Property(RowPropertyInfos.CommitDateDisplay(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                        .Build()));

                var authorText = new TextBlock();
                grid.Children.Add(authorText);
                Grid.SetColumn(authorText, 1);
                authorText.Bind(TextBlock.TextProperty, new CompiledBindingExtension(
                    new CompiledBindingPathBuilder(1)
                        .Property(RowPropertyInfos.CommitAuthor(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                        .Build()));
                // Long author names are trimmed to fit the 180 wide column.
                authorText.TextTrimming = TextTrimming.CharacterEllipsis;

                var subjectText = new TextBlock();
                grid.Children.Add(subjectText);
                Grid.SetColumn(subjectText, 2);
                subjectText.Bind(TextBlock.TextProperty, new CompiledBindingExtension(
                    new CompiledBindingPathBuilder(1)
                        .Property(RowPropertyInfos.CommitSubject(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                        .Build()));
                // NoWrap with an ellipsis keeps each commit on one line, so a long subject is cut
                // instead of making the row taller.
                subjectText.TextWrapping = TextWrapping.NoWrap;
                subjectText.TextTrimming = TextTrimming.CharacterEllipsis;

                return grid;
            }
        }
    }
}
