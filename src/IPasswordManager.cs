using System;

namespace Wave.Preboot
{
	/// <summary>
	/// Summary description for IPasswordManager.
	/// </summary>
	public interface IPasswordManager
	{
		/// <summary>
		/// Set password for the given type
		/// </summary>
		/// <param name="type">Password Type (Biometric, Smartcard or TPM - None Only)</param>
		/// <param name="pwd">Password</param>
		bool SetPassword(PasswordType type, String pwd);
		/// <summary>
		/// Verify pwd for given type
		/// </summary>
		/// <param name="pwd">Password</param>
		/// <param name="type">Password Type (Biometric, Smartcard or Tpm - None Only)</param>
		bool VerifyPassword (String pwd, PasswordType type);
		/// <summary>
		/// Change password for given type
		/// </summary>
		/// <param name="old_pwd">Existing Password</param>
		/// <param name="new_pwd">New Password</param>
		/// <param name="type">Password Type (Biometric, Smartcard or Tpm - None Only)</param>
		bool ChangePassword (String old_pwd, String new_pwd, PasswordType type);
		/// <summary>
		/// Check if password is set for the given type
		/// </summary>
		/// <param name="type">Password Type (Biometric, Smartcard or Tpm - None Only)</param>
		bool isPasswordSet (PasswordType type);
	}
}
