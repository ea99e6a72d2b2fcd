/*
 * A WPF window that shows while a view model runs a process. It starts the process once loaded and
 * closes itself when the view model raises Finished. A user's first close attempt is cancelled and
 * turned into a stop request, so the window normally closes only after Finished arrives.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Extensions.SharedComponents;

namespace Extensions.SharedFiles
{
    internal partial class EverlastingProgressView
    {
        public IEverlastingProgressViewModel ViewModel { get; private set; }
        /// <summary>
        /// True until the process finishes or a stop has been requested. While true, closing the
        /// window means asking the process to stop.
        /// </summary>
        private bool closeMeansCancel;

        public EverlastingProgressView(IEverlastingProgressViewModel viewModel)
        {
            closeMeansCancel = true;
            ViewModel = viewModel;
            ViewModel.Finished += ProcessFinished;
            // Hands the dispatcher of the constructing thread to the view model before any process
            // starts.
            ViewModel.UiDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            DataContext = ViewModel;
            InitializeComponent();
            Loaded += (s, e) => OnLoaded();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (closeMeansCancel)
            {
                ViewModel.StopProcess();
                closeMeansCancel = false;
                // Keeps the window open after a stop request. The flag is already cleared, so a
                // second close attempt goes through.
                e.Cancel = true;
            }
        }

        void ProcessFinished(object sender, EventArgs e)
        {
            closeMeansCancel = false;
            // Before Loaded, Close is skipped because the process has not been started yet.
            if (IsLoaded)
            {
                Close();
            }
        }

        void OnLoaded()
        {
            ViewModel.StartProcess();
        }
    }
}
