/*
 * Carries an object array with an event; the constructor stores the reference as given and the
 * property returns it unchanged, including null.
 */
using System;

namespace LanreTor.ViewModel
{
	public class ParameterEventArgs : EventArgs
	{
		#region Fields
		private readonly object[] parameters;
		#endregion

		#region Constructors
		public ParameterEventArgs(object[] parameters)
		{
			this.parameters = parameters;
		}
		#endregion

		#region Properties
		public object[] Parameters
		{
			get { return this.parameters; }
		}
		#endregion
	}
}
