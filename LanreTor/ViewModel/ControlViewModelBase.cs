namespace LanreTor.ViewModel
{
    using WelreNix.Util.Properties;
    using Services;
    using Commands;
    using System;
    using System.Windows.Input;


    /// <summary>
    /// View model base for controls edit.
    /// </summary>
    public class ControlViewModelBase : ViewModelBase
    {
        #region Public events
        /// <summary>
        /// Occurs when we ends the edit.
        /// </summary>
        public event EventHandler<EventArgs> EditEnded;
        #endregion

        #region Fields
        private ICommand okCommand;
        private ICommand cancelCommand;
        private ICommand closeCommand;
        private bool? progressBarVisibility;
        #endregion

        #region Public properties
        /// <summary>
        /// Gets a title for Cancel button.
        /// </summary>
        public string Cancel
        {
            get { return Resources.Cancel; }
        }

        /// <summary>
        /// Gets a title for Ok button.
        /// </summary>
        public string Ok
        {
            get { return Resources.Ok; }
        }

        /// <summary>
        /// Gets a title for Close button.
        /// </summary>
        public string Close
        {
            get { return Resources.Close; }
        }

        /// <summary>
        /// Gets a label for New button
        /// </summary>
        public string New
        {
            get { return Resources.New; }
        }

        /// <summary>
        /// Gets a label for edit button.
        /// </summary>
        public string Edit
        {
            get { return Resources.Edit; }
        }

        /// <summary>
        /// Gets a label for save button.
        /// </summary>
        public string Save
        {
            get { return Resources.Save; }
        }

        /// <summary>
        /// Gets a label for remove button.
        /// </summary>
        public string Remove
        {
            get { return Resources.Remove; }
        }
        /// <summary>
        /// Gets the ok command.
        /// </summary>
        public ICommand OkCommand
        {
            get
            {
                return okCommand ?? (okCommand = new RelayCommand(param =>
                {
                    this.OkClick();
                }));
            }
        }

        /// <summary>
        /// Gets the cancel command.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return cancelCommand ?? (cancelCommand = new RelayCommand(param =>
                {
                    this.CancelClick();
                }));
            }
        }

        /// <summary>
        /// Gets the close command.
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                return closeCommand ?? (closeCommand = new RelayCommand(param =>
                {
                    this.CloseClick();
                }));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [progress bar visibility].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [progress bar visibility]; otherwise, <c>false</c>.
        /// </value>
        public virtual bool? ProgressBarVisibility
        {
            get
            {
                return this.progressBarVisibility;
            }
            set
            {
                if (this.progressBarVisibility != value)
                {
                    this.progressBarVisibility = value;
                    this.OnPropertyChanged("ProgressBarVisibility");
                }
            }
        }

        #endregion

        #region Services

        /// <summary>
        /// Gets the specific service from ServiceContainer.
        /// </summary>
        public TServiceContract GetService<TServiceContract>() where TServiceContract : class
        {
            return ServiceContainer.Instance.GetService<TServiceContract>();
        }

        /// <summary>
        /// Gets the mediator instance.
        /// </summary>
        /// <value>
        /// The mediator.
        /// </value>
        public Mediator<ViewModelMessages> Mediator
        {
            get
            {
                return Mediator<ViewModelMessages>.Instance;
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Occurs when [close requested].
        /// </summary>
        public event EventHandler<ParameterEventArgs> CloseRequested;

        /// <summary>
        /// Occurs when [focus requested].
        /// </summary>
        public event EventHandler<ParameterEventArgs> FocusRequested;

        /// <summary>
        /// Raises the close requested.
        /// </summary>
        /// <param name="dialogResult">The dialog result.</param>
        protected virtual void RaiseCloseRequested(bool? dialogResult)
        {
            if (CloseRequested != null)
            {
                CloseRequested(this, new ParameterEventArgs(new object[] { dialogResult }));
            }
        }

        /// <summary>
        /// Raises the set focus requested.
        /// </summary>
        /// <param name="controlName">Name of the control.</param>
        protected virtual void RaiseSetFocusRequested(string controlName)
        {
            if (FocusRequested != null)
            {
                FocusRequested(this, new ParameterEventArgs(new object[] { controlName }));
            }
        }

        /// <summary>
        /// Initializes the ControlViewModel.
        /// </summary>
        public ControlViewModelBase()
        {
            Mediator.Register(ViewModelMessages.LanguageChanged, (s) =>
            {
                this.UpdateLanguage();
            }, false);
        }

        /// <summary>
        /// Updates the language.
        /// </summary>
        protected virtual void UpdateLanguage()
        {
            // Default will call the notification changed for all view models
            this.OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Raises the edit ended.
        /// </summary>
        protected virtual void RaiseEditEnded()
        {
            if (EditEnded != null)
            {
                EditEnded(this, new EventArgs());
            }
        }

        /// <summary>
        /// The ok click method.
        /// </summary>
        protected virtual void OkClick()
        {
            this.RaiseEditEnded();
        }

        /// <summary>
        /// The cancel click method.
        /// </summary>
        protected virtual void CancelClick()
        {
            var result = this.GetService<IMessageBoxService>().ShowQuestionMessage(
                Resources.Cancel_Edition,
                 false);
            if (result == MessageBoxResult.Yes)
            {
                this.RaiseEditEnded();
            }
        }

        /// <summary>
        /// The close click method.
        /// </summary>
        protected virtual void CloseClick()
        {
            this.RaiseEditEnded();
        }
        #endregion
    }
}
