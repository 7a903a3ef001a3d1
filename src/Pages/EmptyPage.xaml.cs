/*
 * Page derived from ContentBasePage whose constructor only loads its XAML-declared components.
 */
using Microsoft.Extensions.DependencyInjection;

using DraraRen.Base;
using DraraRen.Services;

namespace DraraRen.Pages;

public partial class EmptyPage : ContentBasePage
{
    public EmptyPage()
    {
        InitializeComponent();
    }
}
