using CommunityToolkit.Mvvm.ComponentModel;

namespace QuaveBex.controls.MVVMSelectableUserControl;

/// <summary>
/// Base of view models whose view shows a selected state. A plain ObservableObject, so that a
/// subclass can take [ObservableRecipient].
/// </summary>
public partial class SelectableViewModel : ObservableObject
{
    [ObservableProperty] private bool _isSelected;
}
