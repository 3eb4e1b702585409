/*
 * Holds one language name for a filter list, with an observable checked flag that is off unless
 * the caller passes true.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ProjectHub.ViewModels;

public partial class LanguageFilterOptionViewModel : ObservableObject
{
    public LanguageFilterOptionViewModel(string language, bool isSelected = false)
    {
        Language = language;
        this.isSelected = isSelected;
    }

    public string Language { get; }

    [ObservableProperty]
    private bool isSelected;
}
