/*
 * Lets the user pick a presentation to preview. On construction it loads the preview
 * presentations, fills the name collection and announces the load by message. Picking one stores
 * its id in settings, saves them and sends a PresentationPickedMessage. SelectCommand is enabled
 * only while a non-blank name is selected, and IsWorking stops loading and selecting from
 * overlapping.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DesktopPlayer.Controls;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json.Linq;
using Players.Shared.Api;
using Serilog;

namespace Players.Shared.ViewModels
{
    public class PresentationPickViewModel : ViewModelBase
    {
        /// <summary>
        /// Holds names only, in the order of Presentations; when names repeat, Select maps a name
        /// back to the first match.
        /// </summary>
        public ObservableCollection<string> PresentationList { get; set; } = new ObservableCollection<string>();

        public string? SelectedItem
        {
            get => Get(default(string));
            set
            {
                Set(value);
                // Re-evaluates whether the command is enabled after each change.
                SelectCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsWorking
        {
            get => Get(false);
            private set => Set(value);
        }

        public List<PreviewPresentationResponse>? Presentations
        {
            get => Get(default(List<PreviewPresentationResponse>));
            set => Set(value);
        }

        public PreviewPresentationResponse? SelectedPresentation
        {
            get => Get(default(PreviewPresentationResponse));
            set
            {
                Set(value);
                // Keeps the selected name in step, which also refreshes SelectCommand.
                SelectedItem = value?.Name;
            }
        }

        public RelayCommand SelectCommand { get; }

        public PresentationPickViewModel()
        {
            SelectCommand = new RelayCommand(() =>
            {
                Select(SelectedItem);
            }, () => !string.IsNullOrWhiteSpace(SelectedItem));
            
            // Set before loading, so Presentations is not null while the asynchronous load runs.
            Presentations = new List<PreviewPresentationResponse>();
            // The load is async void, so the constructor returns before the list arrives; errors
            // are handled inside the load.
            LoadPresentationList();
        }


        private void Select(string? selectedItem)
        {
            if (IsWorking) return;

            try
            {
                IsWorking = true;
                // An explicit SelectedPresentation wins; otherwise the first presentation with a
                // matching name is used. With neither, nothing is saved, and finally still clears
                // IsWorking.
                var presentation = SelectedPresentation ?? Presentations?.FirstOrDefault(x => x.Name == selectedItem);
                if (presentation == null) return;
                DoSelect(presentation);
            }
            finally
            {
                IsWorking = false;
            }
        }

        /// <summary>
        /// Static, so a presentation can be chosen without an instance. The settings are saved
        /// before the message is sent, so the id is stored before any receiver runs.
        /// </summary>
        public static void DoSelect(PreviewPresentationResponse presentation)
        {
            Settings.Default.PresentationId = presentation.Id;
            Settings.Default.Save();
            
            Messenger.Default.Send(new PresentationPickedMessage());
            
        }

        /// <summary>
        /// As an async void method, its exceptions cannot reach the caller, so they are caught and
        /// alerted here.
        /// </summary>
        private async void LoadPresentationList()
        {
            if (IsWorking) return;

            try
            {
                IsWorking = true;
                Presentations = await DataProvider.GetPreviewPresentations();
                Log.Debug($"Got {Presentations.Count} presentations");
                foreach (var presentation in Presentations)
                {
                    PresentationList.Add(presentation.Name);
                }
                
                // Sent only after the whole list was added without error.
                Messenger.Default.Send(new LoadedPresentationListMessage());
            }
            catch (Exception e)
            {
                Log.Error(e, "Error loading presentations for preview");
                Alert.AlertError("Error loading presentation for preview");
            }
            finally
            {
                IsWorking = false;
            }
        }
    }
}
