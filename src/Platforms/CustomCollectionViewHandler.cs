/*
 * Captures the virtual view's items layout on connect and returns that stored layout whenever the
 * base handler asks for one.
 */
using AndroidX.RecyclerView.Widget;
using Microsoft.Maui.Controls.Handlers.Items;
using Microsoft.Maui.Controls.Platform;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using AView = Android.Views.View;

namespace DraraRen.Platforms
{
    public class CustomCollectionViewHandler : CollectionViewHandler
    {
  	//https://learn.microsoft.com/en-us/answers/questions/1274632/.net-maui-collectionview-itemlayout-update
        IItemsLayout ItemsLayout { get; set; }

        protected override IItemsLayout GetItemsLayout()
        {
            return ItemsLayout;
        }

        protected override void ConnectHandler(RecyclerView platformView)
        {
            base.ConnectHandler(platformView);
            // Assigned after base.ConnectHandler, so GetItemsLayout returns null until then; the
            // cast throws if the virtual view isn't a StructuredItemsView.
            ItemsLayout = ((StructuredItemsView)VirtualView).ItemsLayout;
        }
    }
}
