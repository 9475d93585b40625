using System;

namespace Wave.Preboot
{
    /// <summary>
    /// IEnroller defines Enroller interface for User Enrolling/Deleting/Verifying etc
    /// </summary>
    interface IEnroller
    {
        /// <summary>
        /// Enroll new user
        /// </summary>
        /// <param name="username">Name of Preboot User</param>
        /// <param name="domain">NetBOIS Name of domain</param>
        /// <param name="passphrase">Passphrase</param>
        bool EnrollUser(String username, String domain, String passphrase);
        /// <summary>
        /// Delete preboot user
        /// </summary>
        /// <param name="username">Name of Preboot User</param>
        /// <param name="domain">NetBOIS Name of domain</param>
        bool DeleteUser(String username, String domain);
        /// <summary>
        /// Check if pbm User Enrolled
        /// </summary>
        /// <param name="username">Name of Preboot User</param>
        /// <param name="domain">NetBOIS Name of domain</param>
        bool IsUserEnrolled(String username, String domain);
        /// <summary>
        /// Verify passphrase for the given planet directory user
        /// </summary>
        /// <param name="username">Name of Preboot User</param>
        /// <param name="domain">NetBOIS Name of domain</param>
        /// <param name="phrase">Passphrase</param>
        bool VerifyPassphrase(String username, String domain, String phrase);
        /// <summary>
        /// Change BIOS passphrase
        /// </summary>
        /// <param name="username">Name of Preboot User</param>
        /// <param name="domain">NetBOIS Name of domain</param>
        /// <param name="phrase">Passphrase</param>
        bool ChangePassphrase(String username, String domain, String phrase);
    }
}
