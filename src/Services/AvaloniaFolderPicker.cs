/*
 * Opens the platform's single-folder picker on a window fetched from the accessor at each call,
 * and returns the chosen folder's local file-system path, or null when no window or storage
 * provider is available or nothing is picked.
 */
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform.Storage;

namespace ProjectHub.Services
{
    public sealed class AvaloniaFolderPicker : IFolderPicker
    {
        private readonly System.Func<Window> _ownerAccessor;

        public AvaloniaFolderPicker(System.Func<Window> ownerAccessor)
        {
            _ownerAccessor = ownerAccessor;
        }

        public async Task<string?> PickFolderAsync()
        {
            var owner = _ownerAccessor();
            if (owner?.StorageProvider is null)
            {
                return null;
            }

            var options = new FolderPickerOpenOptions
            {
                Title = "Select Project Folder",
                AllowMultiple = false
            };

            var folders = await owner.StorageProvider.OpenFolderPickerAsync(options);
            if (folders.Count == 0)
            {
                return null;
            }

            // TryGetLocalPath gives null for a folder that has no local file-system path.
            return folders[0].TryGetLocalPath();
        }
    }
}
