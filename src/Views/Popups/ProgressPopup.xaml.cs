/*
 * Code-behind for a popup that only loads its XAML-defined layout.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;

namespace galnotix.Views.Popups
{
    public partial class ProgressPopup : Popup
    {
        public ProgressPopup()
        {
            InitializeComponent();
        }
    }
}
