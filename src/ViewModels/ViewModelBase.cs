/*
 * An empty abstract base that gives view models ObservableObject's property-change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ProjectHub.ViewModels
{
    public abstract class ViewModelBase : ObservableObject
    {
    }
}
