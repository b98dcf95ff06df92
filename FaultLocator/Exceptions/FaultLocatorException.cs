/*
 * Defines an application-specific exception whose three constructors only forward to the matching
 * Exception constructors.
 */
using System;

namespace FaultLocator.Exceptions
{
	public class FaultLocatorException : Exception {
		public FaultLocatorException() {
		}

		public FaultLocatorException(string message)
			: base(message) {
		}

		public FaultLocatorException(string message, Exception inner)
			: base(message, inner) {
		}
	}
}
