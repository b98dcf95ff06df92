/*
 * Provides a base for the wizard's view models: localized texts read from Resources on every get,
 * lazily created OK, cancel and close commands, and events through which a view model asks its
 * view to close, focus a named control or end an edit. Each new instance registers with the shared
 * Mediator for LanguageChanged, and the handler raises a change for every property, so bound texts
 * are fetched again in the new language. OK and Close end the edit at once, while Cancel first
 * asks the user through the message box service taken from the ServiceContainer.
 */
using System.Windows.Input;

using Commands;
using WelreNix.Util.Properties;
using Services;

namespace WelreNix.InstallerWizard.ViewModel
{
    public class ControlViewModelBase : ViewModelBase
    {

        #region Properties

        public string Cancel { get { return Resources.Cancel; } }
        public string Ok { get { return Resources.Ok; } }
        public string Close { get { return Resources.Close; } }

        // Generic command & Panel control properties
        public string New { get { return Resources.New; } }
        public string Edit { get { return Resources.Edit; } }
        public string Save { get { return Resources.Save; } }
        public string Remove { get { return Resources.Remove; } }

        #endregion

        #region Events

        public event System.EventHandler<System.EventArgs> EditEnded;

        // Ask the view to close the window.
        public event System.EventHandler<ParameterEventArgs> CloseRequested;

        /// <summary>
        /// Ask the view to set the focus to a Control with the indicated name.
        /// </summary>
        public event System.EventHandler<ParameterEventArgs> FocusRequested;

        #endregion

        #region Commands

        private ICommand okCommand;
        public ICommand OkCommand
        {
            // Created on first read and then cached, so every binding gets the same RelayCommand;
            // the command parameter is ignored.
            get { return okCommand ?? (okCommand = new RelayCommand(param => OkClick())); }
        }

        private ICommand cancelCommand;
        public ICommand CancelCommand
        {
            get { return cancelCommand ?? (cancelCommand = new RelayCommand(param => CancelClick())); }
        }

        private ICommand closeCommand;
        public ICommand CloseCommand
        {
            get { return closeCommand ?? (closeCommand = new RelayCommand(param => CloseClick())); }
        }

        #endregion

        #region Notify Properties

        private bool? progressBarVisibility;
        public virtual bool? ProgressBarVisibility
        {
            get
            {
                return progressBarVisibility;
            }
            set
            {
                // Raises PropertyChanged only on a real change, so setting the same value twice
                // notifies once; null is kept as a third state beside true and false.
                if (progressBarVisibility != value)
                {
                    progressBarVisibility = value;
                    OnPropertyChanged(nameof(ProgressBarVisibility));
                }
            }
        }

        #endregion

        public TServiceContract GetService<TServiceContract>() where TServiceContract : class
        {
            return ServiceContainer.Instance.GetService<TServiceContract>();
        }

        public Mediator<ViewModelMessages> Mediator
        {
            get
            {
                return Mediator<ViewModelMessages>.Instance;
            }
        }

        /// <summary>
        /// The dialog result travels as the single element of Parameters; nothing happens when no
        /// handler is attached.
        /// </summary>
        protected virtual void RaiseCloseRequested(bool? dialogResult)
        {
            if (CloseRequested != null)
                CloseRequested(this, new ParameterEventArgs(new object[] { dialogResult }));
        }

        protected virtual void RaiseSetFocusRequested(string controlName)
        {
            if (FocusRequested != null)
                FocusRequested(this, new ParameterEventArgs(new object[] { controlName }));
        }

        public ControlViewModelBase()
        {
            // Runs for every instance, so each view model created reacts to LanguageChanged
            // through UpdateLanguage.
            Mediator.Register((ViewModelMessages.LanguageChanged),
                s =>
                {
                    UpdateLanguage();
                }, false);
        }


        /// <summary>
        /// Overridable for implement custom controls
        /// </summary>
        protected virtual void UpdateLanguage()
        {
            // An empty property name tells WPF bindings that every property changed, so all
            // Resources-backed texts are read again; overrides can add refreshes for custom
            // controls.
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Raises the <see cref="EditEnded" /> event.
        /// </summary>
        protected virtual void RaiseEditEnded()
        {
            if (EditEnded != null)
                EditEnded(this, new System.EventArgs());
        }

        protected virtual void OkClick()
        {
            RaiseEditEnded();
        }

        protected virtual void CancelClick()
        {
            // Only a Yes answer ends the edit; any other result leaves it open and raises no
            // event.
            var result = GetService<IMessageBoxService>().ShowQuestionMessage(Resources.Cancel_Edition, false);

            if (result == MessageBoxResult.Yes)
                RaiseEditEnded();
        }

        protected virtual void CloseClick()
        {
            RaiseEditEnded();
        }
    }
}
