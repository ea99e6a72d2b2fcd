/*
 * Runs a search: shows the progress window over the host's window while DoSearch runs off the UI
 * thread, cancels when that window is closed, then hands the results, or the failure, to the host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Xml.Linq;
using Extensions.SharedComponents;
using Pritelio.Atlanta;
using Pritelio.Metabolomics.Search;

namespace MetaScope
{
    public class SearchCommand : ICommand
    {
        private readonly MetaScopeViewModel viewModel;
        private readonly Predicate<object> canExecute;

        public SearchCommand(MetaScopeViewModel viewModel, Predicate<object> canExecute)
        {
            this.viewModel = viewModel;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Gets the progress window while a search runs, else null.
        /// </summary>
        public Window ProgressView { get; private set; }

        /// <summary>
        /// WPF asks CanExecute again whenever CommandManager suggests a requery, so the predicate
        /// needs no event of its own.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            // These are written by the search delegate and read only after the progress window has
            // closed.
            ICollection<IAdductedCompoundSearchResult> results = null;
            Exception failure = null;
            // Declared before it is assigned so that the delegate can pass the progress view model
            // to DoSearch.
            MetabolomicsProgressViewModel progress = null;
            // The delegate catches every exception, so a failure of the search reaches the code
            // below instead of ending the program.
            progress = new MetabolomicsProgressViewModel(() =>
            {
                try
                {
                    results = viewModel.DoSearch(viewModel.SearchableCompounds.ToArray(), progress, progress.UiDispatcher,
                        new List<XAttribute>(), new SearchProgressTracker());
                }
                catch (Exception e)
                {
                    failure = e;
                }
            }, viewModel.OnCancelSearch);

            // ShowDialog blocks until the window closes, so ProgressView is non-null only while a
            // search runs.
            ProgressView = viewModel.CreateProgressView(progress);
            ProgressView.ShowDialog(viewModel.Parent);
            ProgressView = null;

            // A cancelled search ends quietly: no message, and no results handed to the host.
            if (failure is OperationCanceledException)
                return;
            // Any other failure goes to the host's message box callback; without one, the results
            // are handed to the host.
            if (failure != null)
                viewModel.ShowExceptionFeedbackMessageBox(failure, "The search could not be completed: " + failure.Message, "MetaScope",
                    MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            else
                viewModel.SearchResultsImported(results);
        }
    }
}
