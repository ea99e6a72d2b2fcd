/*
 * Some records of the database could not be read: Continue searching without them, or Cancel.
 */
using System.Windows;

namespace MetaScope
{
    public partial class DatabaseFileProblemsView : Window
    {
        public DatabaseFileProblemsView()
        {
            InitializeComponent();
        }

        private void ContinueClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }

    public class DatabaseFileProblemsViewModel
    {
        public DatabaseFileProblemsViewModel(string databaseFileName)
        {
            Message = string.Format("Some records of {0} could not be read, so they will not be searched. Continue the search without them?", databaseFileName);
        }

        public string Message { get; private set; }
    }
}
