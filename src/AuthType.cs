namespace Wave.Preboot
{
	/// <summary>
	/// Summary description for AuthType.
	/// </summary>
	public enum AuthType
	{
		/// <summary>
		/// Biometric Authentication
		/// </summary>
		Biometric,
		/// <summary>
		/// Smartcard Authentication
		/// </summary>
		Smartcard,
		/// <summary>
		/// Both Biometric and Smartcard Authentication
		/// </summary>
		Both,
		
		/// <summary>
		/// TPM Authentication
		/// </summary>
		None
	}
}
