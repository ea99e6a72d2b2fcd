/*
 * The plug-in's start, which the host creates: the view model and its view, handed to the host.
 */
using System.Windows.Controls;
using Extensions.SharedComponents;

namespace MetaScope
{
    public class MetaScopePlugin
    {
        public MetaScopePlugin()
        {
            var viewModel = new MetaScopeViewModel();
            ViewModel = viewModel;
            View = new MetaScopeView { ViewModel = viewModel };
        }

        public IMetabolomicsViewModel ViewModel { get; private set; }
        public UserControl View { get; private set; }
    }
}
