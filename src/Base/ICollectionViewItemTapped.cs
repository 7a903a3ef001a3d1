using System.Windows.Input;

namespace DraraRen.Base;

/// <summary>
/// The commands a profile row binds through its ancestor's binding context.
/// </summary>
public interface ICollectionViewItemTapped
{
    ICommand ItemTappedCommand { get; }

    ICommand ItemLongTappedCommand { get; }

    ICommand DeleteProfileCommand { get; }
}
