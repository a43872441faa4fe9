// Stand-in for the host client: the add-timeline wizard's page base and state. WPF: the views
// do not run on Linux. Plain, not the real host; each form the pages call is offered.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Client.Views
{
    public enum MessageButtons
    {
        Cancel,
    }

    /// <summary>A command the view binds; the view runs it, so nothing here calls it.</summary>
    public class DelegateCommand
    {
        public DelegateCommand(Action execute)
        {
        }

        public bool IsEnabled { get; set; } = true;
    }

    /// <summary>What the wizard edits: one timeline, or the timelines it adds and updates.</summary>
    public class TimelineEditorWizardState
    {
        public Timeline TimelineToEdit { get; set; }
        public Timeline EditedTimeline { get => TimelineToEdit; set => TimelineToEdit = value; }
        public Timeline CurrentTimeline { get => TimelineToEdit; set => TimelineToEdit = value; }
        public List<Timeline> TimelinesToAdd { get; } = new List<Timeline>();
        public List<Timeline> NewTimelines => TimelinesToAdd;
        public List<Timeline> TimelinesToUpdate { get; } = new List<Timeline>();
        public List<Timeline> UpdatedTimelines => TimelinesToUpdate;
    }

    /// <summary>One page of a wizard over a shared state.</summary>
    public abstract class WizardModel<TState> : INotifyPropertyChanged where TState : new()
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public TState State { get; set; } = new TState();
        public TState CurrentWizardState { get => State; set => State = value; }
        public string Caption { get; set; }
        public string ViewTitle { get => Caption; set => Caption = value; }
        public string WindowTitle { get => Caption; set => Caption = value; }
        public string Help { get; set; }
        public string HelpInfoPage { get => Help; set => Help = value; }
        public string HelpUrl { get => Help; set => Help = value; }
        public bool IsNextEnabled { get; set; } = true;
        public bool IsBackEnabled { get; set; } = true;
        public object View { get; set; }

        public virtual bool IsLastPage => false;

        public virtual void OnViewLoaded(bool isReloaded)
        {
        }

        public virtual Task<bool> CanMoveToNextPage() => Task.FromResult(true);

        public abstract WizardModel<TState> GetNextPage();

        public object GetView() => View;

        /// <summary>The host calls it when the user cancels the wizard.</summary>
        protected virtual void OnCancel()
        {
        }

        /// <summary>The host closes the wizard; nothing here does.</summary>
        protected void Close(MessageButtons result)
        {
        }

        protected void OnPropertyChanged(string propertyName) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected void RaisePropertyChanged(string propertyName) => OnPropertyChanged(propertyName);

        /// <summary>Tells the view to re-read every property.</summary>
        protected void Refresh() => OnPropertyChanged(string.Empty);
    }
}
