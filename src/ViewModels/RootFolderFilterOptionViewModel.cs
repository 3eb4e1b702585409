/*
 * A selectable filter entry that pairs a fixed root folder name with an observable selection flag.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ProjectHub.ViewModels
{
    public partial class RootFolderFilterOptionViewModel : ObservableObject
    {
        [ObservableProperty] private bool isSelected;

        public RootFolderFilterOptionViewModel(string rootFolderName, bool isSelected = false)
        {
            RootFolderName = rootFolderName;
            // Assigns the backing field, so construction raises no change notification.
            this.isSelected = isSelected;
        }

        public string RootFolderName { get; }
    }
}
