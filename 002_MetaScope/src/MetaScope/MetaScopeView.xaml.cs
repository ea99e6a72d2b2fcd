/*
 * Code-behind for a WPF user control that exposes its view model as a dependency property, null by
 * default, and opens the search-profile management context menu directly below the clicked
 * element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MetaScope
{
    public partial class MetaScopeView : UserControl
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof (MetaScopeViewModel), typeof (MetaScopeView),
                new UIPropertyMetadata(null));

        public MetaScopeView()
        {
            InitializeComponent();
        }

        public MetaScopeViewModel ViewModel
        {
            get { return (MetaScopeViewModel) GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        private void ManageSearchProfilesButtonClick(object sender, RoutedEventArgs e)
        {
            // If the sender is not a UIElement, the cast gives null and the menu has no placement
            // target.
            manageSearchProfilesContextMenu.PlacementTarget = sender as UIElement;
            manageSearchProfilesContextMenu.Placement = PlacementMode.Bottom;
            manageSearchProfilesContextMenu.IsOpen = true;
        }
    }
}
