using System;

namespace Wave.Preboot
{
	/// <summary>
	/// PrivilegeException will be thrown by the Preboot wizard UI
	/// to indicate situations like not having sufficient privileges
	/// </summary>
	public class PrivilegeException : Exception
	{
		/// <summary>
		/// Both constructors pass straight to Exception and add no state.
		/// </summary>
		public PrivilegeException() : base() {}
		public PrivilegeException(string message) : base(message) {}
	}
}
