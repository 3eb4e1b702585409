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
        private partial class XamlClosure_3
        {
            public static object Build_5(System.IServiceProvider p)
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

            public static object Build_6(System.IServiceProvider p)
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
                switchButton.Bind(Button.IsEnabledProperty, new Binding("CanSwitch"));
                switchButton.Bind(Button.CommandProperty, new Binding("DataContext.SwitchBranchCommand")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
                });
                switchButton.Bind(Button.CommandParameterProperty, new Binding("."));

                return grid;
            }

            public static object Build_7(System.IServiceProvider p)
            {
                var textBlock = new TextBlock();
                textBlock.Bind(TextBlock.TextProperty, new CompiledBindingExtension(
                    new CompiledBindingPathBuilder(1)
                        .Property(CompiledAvaloniaXaml.XamlIlHelpers.ItemPropertyInfo_1(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                        .Build()));
                textBlock.Margin = new Thickness(0, 0, 0, 4);
                return textBlock;
            }

            public static object Build_8(System.IServiceProvider p)
            {
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("170,180,*"),
                    ColumnSpacing = 10,
                    Margin = new Thickness(0, 0, 0, 5)
                };

                var firstText = new TextBlock();
                grid.Children.Add(firstText);
                Grid.SetColumn(firstText, 0);
                firstText.Bind(TextBlock.TextProperty, new CompiledBindingExtension(
                    new CompiledBindingPathBuilder(1)
                        .Property(CompiledAvaloniaXaml.XamlIlHelpers.ItemPropertyInfo_2(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                        .Build()));

                var secondText = new TextBlock();
                grid.Children.Add(secondText);
                Grid.SetColumn(secondText, 1);
                secondText.Bind(TextBlock.TextProperty, new CompiledBindingExtension(
                    new CompiledBindingPathBuilder(1)
                        .Property(CompiledAvaloniaXaml.XamlIlHelpers.ItemPropertyInfo_3(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                        .Build()));
                secondText.TextTrimming = TextTrimming.CharacterEllipsis;

                var thirdText = new TextBlock();
                grid.Children.Add(thirdText);
                Grid.SetColumn(thirdText, 2);
                thirdText.Bind(TextBlock.TextProperty, new CompiledBindingExtension(
                    new CompiledBindingPathBuilder(1)
                        .Property(CompiledAvaloniaXaml.XamlIlHelpers.ItemPropertyInfo_4(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                        .Build()));
                thirdText.TextWrapping = TextWrapping.NoWrap;
                thirdText.TextTrimming = TextTrimming.CharacterEllipsis;

                return grid;
            }
        }
    }
}
