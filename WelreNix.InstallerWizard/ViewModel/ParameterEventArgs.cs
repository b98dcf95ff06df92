/*
 * Carries an object array as event data; the array is stored as given and returned by Parameters
 * uncopied.
 */
using System;

namespace WelreNix.InstallerWizard.ViewModel
{
    public class ParameterEventArgs : EventArgs
    {
        private readonly object[] parameters;

        public ParameterEventArgs(object[] parameters)
        {
            this.parameters = parameters;
        }

        public object[] Parameters
        {
            get { return parameters; }
        }
    }
}
