/*
 * Shows error messages in a small, fixed-size window built in code, with the message text and an
 * OK button that closes it. The owner window is fetched when each dialog opens. With an owner, the
 * dialog is modal and the returned task finishes only once it closes. Without one, the window
 * opens non-modally and the task completes immediately.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;

namespace ProjectHub.Services;

public sealed class UserMessageService : IUserMessageService
{
    /// <summary>
    /// Called for each dialog rather than once in the constructor, so the dialog gets whichever
    /// owner exists at that moment.
    /// </summary>
    private readonly Func<Window?> _ownerAccessor;

    public UserMessageService(Func<Window?> ownerAccessor)
    {
        _ownerAccessor = ownerAccessor;
    }

    public Task ShowErrorAsync(string title, string message)
    {
        return ShowDialogAsync(title, message);
    }

    private async Task ShowDialogAsync(string title, string message)
    {
        var owner = _ownerAccessor();

        var dialog = new Window
        {
            Title = title,
            Width = 420,
            Height = 210,
            CanResize = false,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Content = BuildDialogContent(message)
        };

        if (owner is not null)
        {
            // Waits until the user closes the dialog.
            await dialog.ShowDialog(owner);
            return;
        }

        // With no owner, the window is not modal and the method returns without waiting for it to
        // close.
        dialog.Show();
    }

    private static Control BuildDialogContent(string message)
    {
        var okButton = new Button
        {
            Content = "OK",
            HorizontalAlignment = HorizontalAlignment.Right,
            MinWidth = 88
        };

        var panel = new StackPanel
        {
            Margin = new Avalonia.Thickness(16),
            Spacing = 16,
            Children =
            {
                new TextBlock
                {
                    Text = message,
                    TextWrapping = TextWrapping.Wrap
                },
                okButton
            }
        };

        var border = new Border
        {
            Child = panel,
            BorderBrush = new SolidColorBrush(Color.Parse("#33445566")),
            BorderThickness = new Avalonia.Thickness(1),
            CornerRadius = new Avalonia.CornerRadius(8),
            Margin = new Avalonia.Thickness(12)
        };
        // The handler finds the window containing the button when it is clicked, because the
        // content is built before its window exists.
        okButton.Click += (_, _) => (TopLevel.GetTopLevel(okButton) as Window)?.Close();

        return border;
    }
}
