/*
 * The user's kept search profiles and the chosen one; New, Edit, Duplicate and Delete, each saved
 * at once through the persister. New and Edit show the profile editor over the host's window.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Extensions.SharedComponents;
using Pritelio.Atlanta;
using Pritelio.Atlanta.MVVM;
using Pritelio.Rothbury.Core;
using ReactiveUI;

namespace MetaScope
{
    public class SearchProfilesViewModel : ReactiveObject
    {
        private readonly SearchProfilesPersister<MetaScopeSearchProfile> persister;
        private readonly DialogShower dialogShower;
        private MetaScopeSearchProfile selectedSearchProfile;

        public SearchProfilesViewModel(SearchProfilesPersister<MetaScopeSearchProfile> persister, DialogShower dialogShower)
        {
            this.persister = persister;
            this.dialogShower = dialogShower;
            // Loaded once when created; the first profile is chosen, or none if nothing was kept.
            SearchProfiles = new ObservableCollection<MetaScopeSearchProfile>(persister.Load());
            selectedSearchProfile = SearchProfiles.FirstOrDefault();
            // The editor gives null when closed without saving, and Add then does nothing.
            NewCommand = new RelayCommand(_ => Add(ShowEditor(MetaScopeSearchProfile.CreateNew(), true)));
            EditCommand = new RelayCommand(_ => Edit(), _ => SelectedSearchProfile != null);
            // Duplicate gets every current profile name; Edit, Duplicate and Delete all need a
            // chosen profile.
            DuplicateCommand = new RelayCommand(_ => Add(SelectedSearchProfile.Duplicate(SearchProfiles.Select(p => p.Name).ToList())),
                _ => SelectedSearchProfile != null);
            DeleteCommand = new RelayCommand(_ => Delete(), _ => SelectedSearchProfile != null);
        }

        public ObservableCollection<MetaScopeSearchProfile> SearchProfiles { get; private set; }

        public MetaScopeSearchProfile SelectedSearchProfile
        {
            get { return selectedSearchProfile; }
            set { this.RaiseAndSetIfChanged(ref selectedSearchProfile, value); }
        }

        public Window Parent { get; set; }
        public bool HasDriftTimeData { get; set; }
        public ICommand NewCommand { get; private set; }
        public ICommand EditCommand { get; private set; }
        public ICommand DuplicateCommand { get; private set; }
        public ICommand DeleteCommand { get; private set; }

        /// <summary>
        /// Gives the profile created from the editor when Saved is raised, or null when the window
        /// closes without saving; setting DialogResult is what closes the dialog.
        /// </summary>
        private MetaScopeSearchProfile ShowEditor(MetaScopeSearchProfile profile, bool isNew)
        {
            // HasDriftTimeData is passed on to the editor, so set it before opening the editor.
            var editor = new EditSearchProfileViewModel(profile, isNew, new FileInfoFactory()) { HasDriftTimeData = HasDriftTimeData };
            var view = new EditSearchProfileView { DataContext = editor };
            MetaScopeSearchProfile saved = null;
            editor.Saved += (sender, e) =>
            {
                saved = editor.CreateProfile();
                view.DialogResult = true;
            };
            dialogShower.ShowDialog(view, Parent);
            return saved;
        }

        private void Add(MetaScopeSearchProfile profile)
        {
            if (profile == null)
                return;
            // The new profile becomes the chosen one, and the whole list is saved at once.
            SearchProfiles.Add(profile);
            SelectedSearchProfile = profile;
            persister.Save(SearchProfiles);
        }

        private void Edit()
        {
            var edited = ShowEditor(SelectedSearchProfile, false);
            if (edited == null)
                return;
            // The edited profile is a new object from CreateProfile; it replaces the old one at
            // the same position, so the order of profiles is kept.
            SearchProfiles[SearchProfiles.IndexOf(SelectedSearchProfile)] = edited;
            SelectedSearchProfile = edited;
            persister.Save(SearchProfiles);
        }

        private void Delete()
        {
            // After a delete the first profile is chosen, or none when the list is now empty; the
            // list is saved even then.
            SearchProfiles.Remove(SelectedSearchProfile);
            SelectedSearchProfile = SearchProfiles.FirstOrDefault();
            persister.Save(SearchProfiles);
        }
    }
}
