/*
 * The profile editor's window; EditSearchProfileViewModel is its DataContext.
 */
using System.Windows;

namespace MetaScope
{
    public partial class EditSearchProfileView : Window
    {
        public EditSearchProfileView()
        {
            InitializeComponent();
        }
    }
}
