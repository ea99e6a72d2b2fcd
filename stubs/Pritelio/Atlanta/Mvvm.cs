/*
 * Stands in for the maker's MVVM toolkit: property-change base class, relay command, validation
 * over observables, and the tolerance and file-choice view models that the profile editor uses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Windows.Input;
using Pritelio.Metabolomics.Search;
using Pritelio.Rothbury.Core;
using ReactiveUI;

namespace Pritelio.Atlanta.MVVM
{
    public abstract class BindableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(((MemberExpression) property.Body).Member.Name));
        }
    }

    public class RelayCommand : ICommand
    {
        readonly Action<object> execute;
        readonly Predicate<object> canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => canExecute == null || canExecute(parameter);

        public void Execute(object parameter) => execute(parameter);
    }

    public interface IValidatable
    {
        IObservable<bool> IsValid { get; }
    }

    public class ReactiveValidatable : IValidatable
    {
        public ReactiveValidatable(IObservable<bool> isValid)
        {
            IsValid = isValid;
        }

        public IObservable<bool> IsValid { get; }
    }

    /// <summary>A tolerance being edited: on or off, its value and its type. Invalid while on with a value that is no positive number.</summary>
    public class DoubleWithToleranceTypeViewModel : ReactiveObject, IValidatable
    {
        bool enabled;
        double value;
        ToleranceType selectedToleranceType;

        public DoubleWithToleranceTypeViewModel(string label, bool canBeDisabled, IEnumerable<ToleranceType> toleranceTypes, Tolerance tolerance)
        {
            Label = label;
            CanBeDisabled = canBeDisabled;
            ToleranceTypes = toleranceTypes.ToList();
            enabled = tolerance.Enabled;
            value = tolerance.Value;
            selectedToleranceType = tolerance.Type;
            IsValid = this.WhenAnyValue(x => x.Enabled, x => x.Value, (on, v) => !on || v > 0);
        }

        public string Label { get; }
        public bool CanBeDisabled { get; }
        public IList<ToleranceType> ToleranceTypes { get; }
        public bool ToleranceTypeIsFixed { get; set; }

        public bool Enabled
        {
            get => enabled;
            set => this.RaiseAndSetIfChanged(ref enabled, value);
        }

        public double Value
        {
            get => value;
            set => this.RaiseAndSetIfChanged(ref this.value, value);
        }

        public ToleranceType SelectedToleranceType
        {
            get => selectedToleranceType;
            set => this.RaiseAndSetIfChanged(ref selectedToleranceType, value);
        }

        public Tolerance Tolerance => new Tolerance(Enabled, Value, SelectedToleranceType);
        public IObservable<bool> IsValid { get; }
    }

    /// <summary>A file chosen by path or through a file dialog. Invalid while enabled with no existing file chosen.</summary>
    public class BrowseForFileViewModel : ReactiveObject, IValidatable
    {
        readonly Func<string> defaultFolder;
        readonly string filter;
        string chosenPath;
        bool isEnabled;

        public BrowseForFileViewModel(string initialPath, Func<string> defaultFolder, string filter, IObservable<bool> enabled, IFileInfoFactory fileInfoFactory)
        {
            this.defaultFolder = defaultFolder;
            this.filter = filter;
            chosenPath = initialPath;
            ChosenPathChanged = this.WhenAnyValue(x => x.ChosenPath);
            enabled.Subscribe(on => IsEnabled = on);
            IsValid = enabled.CombineLatest(ChosenPathChanged, (on, path) => !on || (!string.IsNullOrEmpty(path) && fileInfoFactory.Create(path).Exists));
            BrowseCommand = new RelayCommand(_ => Browse());
        }

        public string ChosenPath
        {
            get => chosenPath;
            set => this.RaiseAndSetIfChanged(ref chosenPath, value);
        }

        public bool IsEnabled
        {
            get => isEnabled;
            private set => this.RaiseAndSetIfChanged(ref isEnabled, value);
        }

        public IObservable<string> ChosenPathChanged { get; }
        public IObservable<bool> IsValid { get; }
        public ICommand BrowseCommand { get; }

        void Browse()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = filter,
                InitialDirectory = string.IsNullOrEmpty(ChosenPath) ? defaultFolder() : System.IO.Path.GetDirectoryName(ChosenPath)
            };
            if (dialog.ShowDialog() == true)
                ChosenPath = dialog.FileName;
        }
    }
}
