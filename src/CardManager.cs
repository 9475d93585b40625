using System;
using System.Text;
using System.Windows.Forms;
using System.Security;
using System.Security.Cryptography;

using SmartcardManager;
using Wave.Configuration;

namespace Wave.Preboot
{
    /// <summary>
    /// Exception for catching instances where no card reader is found connected to the system
    /// </summary>
    /// 
    class CardReaderNotFoundException : Exception
    {
        /// <summary>
        /// The error is logged as soon as the exception is built, so every throw leaves a log entry
        /// even when the caller swallows it.
        /// </summary>
        public CardReaderNotFoundException () : base("no card reader was found connected ot the system")
        {
            PrebootLog.GetLog().WriteError("no card reader was found");

        }
    }

	/// <summary>
	/// card manager class to manage access to the PBA card
	/// only when the card is enrolled
	/// the CheckAndPromptForCard function prompts for a card until one is provided or the prompt is cancelled.
	/// once a card has been provided you can access the preboot applet
	/// the CardInserted function can be used to check if a card is inserted or not
	/// the IsTorritixCard method checks if the card is a torritix card or not
	/// </summary>
	partial class CardManager
	{
        private CCardManager cardmgr;
        private ICardReader cardrdr;
        private PrebootApplet pbapplet;
        private CCardReaderClass cardReaderclass;
        private PolicyManager policyManager;
        private PolicyCollection pc;
        public bool isSCPKIEnabled;

        //this is a null value from the windows registry
        //we use this value because win2k doesn't allow windows password field to be null but instead
        //prompts the user to enter a password when the user is logging in if it's null
        //so we store this value on the card when the user doesn't have a windows password
        //then on unlocking we check this value and should actually call unlock with a null value instead of with this value we store on the card
        public string nullWinPwdVal = "a9x2y1z3";

		/// <summary>
		/// The reader may be null here; CheckForReader looks it up again later. The PKI policy is
		/// read only once, so a policy change applies only to a new CardManager.
		/// </summary>
		public CardManager()
		{
			cardmgr = new CCardManagerClass();
			cardrdr = cardmgr.CardReader;
            policyManager = new PolicyManager();
            pc = policyManager.GetPolicyCollection("Torritix Preboot Manager", PolicyManager.Scope.UserMachine);
            isSCPKIEnabled = isPKIEnabled();
		}

        // asks the user whether to try getting the card again
        private bool TryAgain ()
        {
            DialogResult dresult = MessageBox.Show(Resource.strSCfail1 + " " + Resource.strSCfail2 + "\n\n", Resource.strSCfailure, MessageBoxButtons.YesNo);
            return (dresult == DialogResult.Yes);
        }

        //check for if the prebootapplet was constructed
        //if the card's are not properly formatted the preboot applet cannot be constructed
        //this is so only the cards which we need to talk to talk to are found
        //the preboot applet is also missing if the card is not inserted or is not a torritix card
        // This function will throw if the applet cannot be obtained after 3 tries
        public PrebootApplet Applet
        {
            // Allows up to four fetch attempts. The first always runs, and each retry needs trycnt
            // below 3 and a Yes from TryAgain. Callers never get null: a still-missing applet
            // throws.
            get
            {
                int trycnt = 0;

                do
                {
                    GetPrebootApplet ();
                    if (pbapplet != null)
                    {
                        break;
                    }
                } while (trycnt++ < 3 && TryAgain());

                if (pbapplet == null)
                {
                    throw new Exception ("card is not inserted or it's the card doesn't have a torritix preboot applet installed");
                }

                return pbapplet;
            }
        }

        // Gets PreBoot Applet from SmartcardManager
        // Constructs preboot and PKI applets if one exists
        private void GetPrebootApplet ()
		{
            // Failures, including a missing reader, are only logged, so callers detect failure by
            // pbapplet still being null.
            try
            {
                CheckForReader();
                // The applet is built once and then reused; nothing in this class sets pbapplet
                // back to null.
                if (pbapplet == null)
                {
                    IPrebootCard pbcard = cardrdr.PrebootCard;
                    IPrebootApplet pbapp = pbcard.PrebootApplet;
                    IPKIApplet ipkiapp = pbcard.PKIApplet;
                    pbapplet = new PrebootApplet(pbapp, ipkiapp, isSCPKIEnabled, this);
                }
            }
            catch (Exception ex)
            {
                PrebootLog.GetLog().WriteError(ex.StackTrace);
            }
		}

        private bool isPKIEnabled ()
        {
            bool enabled = false;
            try
            {
                // If the key appears more than once, the last one wins. A missing key, a failed
                // cast or a failed enumeration leaves PKI disabled.
                foreach (Policy policy in pc)
                {
                    if (policy.Key == "Enable PKI Enrollment")
                    {
                        enabled = ((BooleanPolicy)policy).Value;
                    }
                }

            } // try
            catch (Exception )
            {
                enabled = false;
            }

            return enabled;
        }
        // Displays Message if Card is not formatted or Torritix card
        public void TorritixCardAbsentMsg()
        {
            string cardAbsentMsg = Resource.strUnformattedCardMsg + " " + Resource.strTryAgainCardMsg;
            MessageBox.Show(cardAbsentMsg, Resource.strUnformattedCard);
        }

        //check if the card is a torritix card
        public bool IsTorritixCard()
        {
            try
            {
                // GetPrebootApplet swallows its errors. With PKI enabled, a null pbapplet on a
                // matching card throws below and ends up as false through the catch.
                GetPrebootApplet();
                if (isSCPKIEnabled)
                {
                    // With PKI enrollment enabled, a card only counts if it also carries a PKI
                    // applet.
                    return cardrdr.IsTorritixCard && pbapplet.isPKIAppletPresent();
                }
                return cardrdr.IsTorritixCard;
            }
            catch (Exception ex)
            {
                PrebootLog.GetLog().WriteError(ex.StackTrace);
                return false;
            }
        }

        //check if card is inserted or not
        public bool CardInserted
        {
            get
            {
                // A missing reader or a reader error reads as no card inserted rather than
                // throwing.
                try
                {
                    CheckForReader();
                    return cardrdr.IsCardInserted;
                }
                catch (Exception ex)
                {
                    PrebootLog.GetLog().WriteError(ex.StackTrace);
                    return false;
                }
            }
        }

        // Prompts for card to be inserted if not already inserted. 
        // Returns true if torritix card inserted and card details are extracted.
        public bool CheckAndPromptForCard()
		{
            try
            {
                CheckForReader();

                // Check if there's a card inserted 
                // if there's a card inserted we need to check if it is a torritix card
                // or not, if the card is not a torritix card there's nothing we need to do
                // but store the card information so that we can notify the user that this
                // card isn't a torritix card and won't work
                // if there's no card inserted, we need to display a notification that there's 
                // no card presented and prompt the user to insert a card
                if (CardInserted == true && IsTorritixCard() == true)
                {
                    return true;
                }

                if (CardInserted == false)
                {
                    // Prompt for card to be inserted
                    Form f = new WaitCardForm(10000, this);
                    f.ShowDialog();
                }

                // Display Message if Card is not formatted or Torritix card
                if (CardInserted == true && IsTorritixCard() == false)
                {
                    TorritixCardAbsentMsg();
                }

                // The result reflects the state after any prompt, so it is false when the dialog
                // was dismissed without a usable card.
                return (CardInserted && IsTorritixCard());
            }
            catch (CardReaderNotFoundException ex)
            {
                PrebootLog.GetLog().WriteError(ex.StackTrace);
                // Only a missing reader is shown to the user; other errors are logged and give
                // false.
                MessageBox.Show(Resource.strNoSCReader + " " + Resource.strTryAgain, Resource.strSCfailure, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                PrebootLog.GetLog().WriteError(ex.StackTrace);
            }

            return false;
        }

        //make sure that we have a card reader sys up and running
        private void CheckForReader ()
        {
            // A reader missing at construction is looked up again on each call until one is found.
            if (cardrdr == null)
            {
                cardrdr = cardmgr.CardReader;
                HookupEvents();
            }

            if (cardrdr == null)
            {
                throw new CardReaderNotFoundException();
            }
        }

        private void OnCardInserted ()
        {
        }

        private void OnCardRemoved ()
        {
        }

        public bool ReconnectToCard ()
        {
            // This goes through cardmgr.CardReader rather than the cached cardrdr.
            return cardmgr.CardReader.Reconnect();
        }

        public bool DisconnectCard ()
        {
            return cardmgr.CardReader.Disconnect();
        }

        /// <summary>
        /// Needs no card or applet because it makes its own CPKIManager; any error counts as no
        /// agent certificate.
        /// </summary>
        public static bool CheckEnrollAgentStatic ()
		{
			bool enabled = false;
			try
			{
				CPKIManager pkimgr = new CPKIManagerClass();
				enabled = pkimgr.CheckAgentCert();
			}
			catch (Exception)
			{
				enabled = false;
			}

			return enabled;
		}


        #region PrebootApplet

        /// <summary>
        /// Class to represent a PrebootApplet.  This class is a 
        /// wrapper around the various COM classes that are exposed
        /// by the Smartcard manager COM dll.
        /// </summary>
        public class PrebootApplet : IEnroller, IPasswordManager
        {
            private IPrebootApplet iPBAapplet;
            private IPKIApplet iPKIapplet;
            private CPKIManager scpkimgr;
            private CardManager parent;
            private bool user_verified;
            private bool PKIEnabled;
			
			public void SetWindowsPassword (string pwd)
			{
				// The password is stored as UTF-16 bytes in the record's private data; a null pwd
				// throws from GetBytes.
				Byte[] newPwd = Encoding.Unicode.GetBytes (pwd);
				IPrebootRecord pbrec = iPBAapplet.PrebootRecord;
				pbrec.SetPrivateData(newPwd);
			}

            string winpwd = "";

            /// <summary>
            /// Each applet gets its own CPKIManager. The parent is kept to reach the reader's CSP
            /// name during enrollment.
            /// </summary>
            public PrebootApplet(IPrebootApplet pbapplet, IPKIApplet pkiapplet, bool isPKIEnabled, CardManager parent)
            {
                iPBAapplet = pbapplet;
                iPKIapplet = pkiapplet;
                PKIEnabled = isPKIEnabled;
                scpkimgr = new CPKIManagerClass();
                this.parent = parent;
            }

            ~PrebootApplet()
            {
                winpwd.Remove(0, winpwd.Length);
            }

            public bool isPKIAppletPresent()
            {
                bool supported = false;
                try {
                    // Any error from the PKI applet, including a null iPKIapplet, counts as no PKI
                    // applet.
                    supported = iPKIapplet.isPKICard();
                }
                catch ( Exception ) {
                    supported = false;
                }
                return supported;
            }

            public bool CheckEnrollAgent()
            {
                bool enabled = false;
                try {
                    enabled = scpkimgr.CheckAgentCert();
                }
                catch ( Exception ) {
                    enabled = false;
                }

                return enabled;
            }

            public bool EnrollSCPKI(string user, string domainDns, string domainFlat, string caName)
            {
                bool enrolled = false;
                // Without a PKI applet this returns false and never contacts the PKI manager.
                if ( isPKIAppletPresent() )
                {
                    string cspName = parent.cardmgr.CardReader.CardCspName();
                    // Any CSP name other than the two accepted ones is replaced by the second, so
                    // enrollment always uses one of those two providers.
                    if ( cspName != "Axalto Cryptographic Service Provider" &&
                         cspName != "Gemplus GemSAFE Card CSP" ) cspName = "Gemplus GemSAFE Card CSP";
                    enrolled = scpkimgr.EnrollSCForPKI(user, domainDns, domainFlat, cspName, caName);
                }
                else
                    enrolled = false;
                return enrolled;
            }

            public string GetDefaultCaName()
            {
                return scpkimgr.GetDefaultCAName();
            }

            // returns user's passphrase stored on the smartcard.
            // if no user is associated with the card, it will return null (needed
            // by autologon module)
            public byte[] GetPPhraseKey (string username, string domain)
            {
                // The key is returned only when the stored identity matches; callers rely on null
                // meaning not this card's user.
                if ( IsUserEnrolled (username, domain) )
                {
                    return (Byte[]) iPBAapplet.GetKey();
                }
                else
                {
                    return null;
                }
            }

            public bool ResetCard (string pin)
            {
                bool ret = true;
                try
                {
                    if ( isPKIAppletPresent() )
                    {
                        // Both resets must succeed. If the PKI user PIN reset fails, && skips the
                        // preboot reset. Any exception gives false.
                        ret =  iPKIapplet.ResetUserPin(pin) && iPBAapplet.ResetAppletData(pin);
                    }
                    else
                    {
                        ret = iPBAapplet.ResetAppletData(pin);
                    }
                }
                catch ( Exception )
                {
                    ret = false;
                }
                return ret;
            }

            public bool EnrollUser(string username, string domain, string passphrase)
            {
                // Names are lowercased as in IsUserEnrolled, so "Bob" in "CORP" is stored as
                // "bob@corp" in UTF-16.
                username = username.ToLower();
                domain = domain.ToLower();

                if (IsUserEnrolled(username, domain))
                {
                    throw new Exception("user already enrolled");
                }
           
                Byte[] pubData = Encoding.Unicode.GetBytes(username + "@" + domain);
                Byte[] key128bit = Utils.CreateKeyByte_16(passphrase);
                
                IPrebootRecord pbrec = iPBAapplet.PrebootRecord;
    			
                // The key is written before the identity, and IsUserEnrolled reports true only
                // once the identity is written.
                iPBAapplet.SetKey(key128bit);
                pbrec.SetPublicData(pubData);

                return true;
            }

            public bool DeleteUser(string username, string domain)
            {
                if (IsUserEnrolled(username, domain))
                {
                    IPrebootRecord pbrec = iPBAapplet.PrebootRecord;
                    // All three fields are cleared: the key, the identity and the stored Windows
                    // password.
                    iPBAapplet.SetKey ((Byte[])null);
                    pbrec.SetPublicData ((Byte[])null);
                    pbrec.SetPrivateData ((Byte[])null);
                    return true;
                }
                return false;
            }

            public bool ChangePassphrase(string username, string domain, string newPassphrase)
            {
                // user needs to be enrolled
                if ( IsUserEnrolled(username, domain) )
                {
                    Byte[] key128bit = Utils.CreateKeyByte_16(newPassphrase);
                    iPBAapplet.SetKey(key128bit);
                    return true;
                }
                return false;
            }

            public bool IsUserEnrolled(string username, string domain)
            {
                username = username.ToLower();
                domain = domain.ToLower();

                IPrebootRecord pbrec = iPBAapplet.PrebootRecord;
                Byte[] card_Data = (Byte[]) pbrec.GetPublicData ();
                
                // A card with no public data has no enrolled user.
                if (card_Data == null)
                    return false; 

                Byte[] data = Encoding.Unicode.GetBytes(username + "@" + domain);
				
                // This is an exact byte match. For example, "bob@corp" is 8 chars, so 16 UTF-16
                // bytes, and the lengths must agree before the loop runs.
                if (data.Length != card_Data.Length)
                    return false;
                for (int i=0; i<data.Length; ++i)
                {
                    if ( data[i] != card_Data[i] )
                        return false;
                }
                return true;
            }

            public bool VerifyPassphrase(string username, string domain, string passphrase)
            {
                //now it has to make sure the username is the same as in our store.
                if ( IsUserEnrolled(username, domain) )
                {
                    // The passphrase is turned into a key the same way as in EnrollUser and
                    // compared byte for byte with the card's key. A null card key fails.
                    Byte[] Key128bit = Utils.CreateKeyByte_16(passphrase);
                    Byte[] OEM_Supplied_Key = (Byte[]) iPBAapplet.GetKey();
    				
                    if ( OEM_Supplied_Key == null || Key128bit.Length != OEM_Supplied_Key.Length )
                    {
                        return false;
                    }
    				
                    for ( int i = 0; i < Key128bit.Length; ++i )
                    {
                        if ( Key128bit[i] != OEM_Supplied_Key[i] )
                        {
                            return false;
                        }
                    }
    				
                    return true;
                }

                return false;
            }

            /// <summary>
            /// this set's either the card user pin or the card admin pin
            /// will perform the neccessary steps to enroll the card.
            /// </summary>
            /// <param name="type"></param>
            /// <param name="pwd"></param>
            /// <returns></returns>
            public bool SetPassword (PasswordType type, string pwd)
            {
                // Each PIN can be set only once here; a PIN already set throws instead of being
                // overwritten. With a PKI applet the same value goes to both applets, PKI first,
                // and && stops at the first failure.
                switch ( type )
                {
                    case PasswordType.CardUserPin:
                        if ( isPKIAppletPresent() )
                        {
                            if ( isPasswordSet(PasswordType.CardUserPin) )
                                throw new Exception("card user pin already set");
                            return (iPKIapplet.SetUserPin(pwd) && iPBAapplet.SetUserPin("", pwd));
                        }
                        else
                        {
                            if ( isPasswordSet(PasswordType.CardUserPin) )
                                throw new Exception("card user pin already set");
                            return iPBAapplet.SetUserPin("", pwd);
                        }

                    case PasswordType.CardMaintenancePin:
                        if ( isPKIAppletPresent() )
                        {
                            if ( isPasswordSet (PasswordType.CardMaintenancePin) )
                                throw new Exception ("card admin password already set");

                            // The user must confirm first; answering No returns false and writes
                            // nothing.
                            return (NotifyUserAdminPIN() &&
                                        (iPKIapplet.SetUnblockPin(pwd) && iPBAapplet.SetAdminPin ("", pwd)));
                        }
                        else
                        {
                            if ( isPasswordSet (PasswordType.CardMaintenancePin) )
                                throw new Exception ("card admin password already set");

                            return (NotifyUserAdminPIN() &&
                                        iPBAapplet.SetAdminPin ("", pwd));
                        }

                    default:
                        throw new Exception("unsupported password type");
                }
            }

            public bool VerifyPassword (string pwd, PasswordType type)
            {
                
                byte[] data = (byte[])iPBAapplet.GetAppletStatus ();
                switch ( type )
                {
                    case PasswordType.CardUserPin:
                        if ( isPKIAppletPresent() )
                        {
                            // Only the user PIN result is remembered in user_verified.
                            return user_verified = VerifyPasswordPKIEnabled (pwd, PasswordType.CardUserPin);
                        }
                        else
                        {
                            return user_verified = iPBAapplet.VerifyUserPin (pwd);
                        }
                    case PasswordType.CardMaintenancePin:
                        if ( isPKIAppletPresent() )
                        {
                            return VerifyPasswordPKIEnabled (pwd, PasswordType.CardMaintenancePin);
                        }
                        else
                        {
                            // The maintenance PIN is checked by setting it from pwd to pwd. The
                            // PIN value stays the same, and the call's result is the answer.
                            return iPBAapplet.SetAdminPin (pwd, pwd);
                        }
                    default:
                        throw new Exception ("invalid password type");
                }
            }

            public bool ChangePassword (string old_pwd, string new_pwd, PasswordType type)
            {
                bool ret = true;
                switch (type)
                {
                    case PasswordType.CardUserPin:
                        if ( isPKIAppletPresent() )
                        {
                            // The PKI side is changed first; if it fails, && leaves the preboot
                            // PIN unchanged.
                            ret = (iPKIapplet.ChangeUserPin(old_pwd, new_pwd) && 
                                iPBAapplet.SetUserPin(old_pwd, new_pwd));
                        }
                        else
                            ret = iPBAapplet.SetUserPin(old_pwd, new_pwd);
                        break;

                    case PasswordType.CardMaintenancePin:
                        if ( isPKIAppletPresent() )
                        {
                            ret = (
                                iPKIapplet.ChangeUnblockPin(old_pwd, new_pwd) && 
                                iPBAapplet.SetAdminPin(old_pwd, new_pwd)
                                );
                        }
                        else
                            ret = iPBAapplet.SetAdminPin (old_pwd, new_pwd);
                        break;

                    default:
                        throw new Exception ("unsupported password type");
                }
                return ret;
            }

            public bool isPasswordSet(PasswordType type)
            {
                byte[] status = (byte[])iPBAapplet.GetAppletStatus();

                // A null status reads as not set for every type, so unsupported types do not throw
                // in that case.
                if ( status != null )
                {
                    switch ( type )
                    {
                        case PasswordType.CardUserPin:
                            if (isPKIAppletPresent())
                            {
                                // Bit 0x80 of the first status byte marks a set preboot user PIN;
                                // for example, 0x81 counts as set. With a PKI applet, a PIN on
                                // either applet counts.
                                return ( (Convert.ToInt32(status[0]) & 0x80) == 0x80 || iPKIapplet.isPinSet() );
                            }
                            else
                                return (Convert.ToInt32(status[0]) & 0x80) == 0x80;
                        case PasswordType.CardMaintenancePin:
                            if ( isPKIAppletPresent() )
                            {
                                return (iPBAapplet.IsAdminPIN() || iPKIapplet.isUnblockPinSet());
                            }
                            else
                                return iPBAapplet.IsAdminPIN();
                        default:
                            throw new Exception ("unsupported password type");
                    }
                }
                return false;
            }

            private bool VerifyPasswordPKIEnabled ( string pwd, PasswordType type )
            {
                byte[] status = (byte[]) iPBAapplet.GetAppletStatus();
                bool verified = false;
                bool prebootPinSet = false;

                // A null status fails at once without touching either applet.
                if ( status == null ) return false;
                
                switch ( type )
                {
                    case PasswordType.CardUserPin:
                        // The applets are kept in step. If only one has a user PIN, pwd is
                        // verified against that one and only then written to the other. If both or
                        // neither are set, both must verify.
                        prebootPinSet = ( (Convert.ToInt32(status[0]) & 0x80) == 0x80);
                        if ( prebootPinSet && !iPKIapplet.isPinSet() )
                        {
                            verified = (iPBAapplet.VerifyUserPin(pwd) && iPKIapplet.SetUserPin(pwd));
                        }
                        else if ( !prebootPinSet && iPKIapplet.isPinSet() )
                        {
                            verified = (iPKIapplet.VerifyUserPin(pwd) && iPBAapplet.SetUserPin("", pwd));
                        }
                        else
                            verified = (iPBAapplet.VerifyUserPin(pwd) && iPKIapplet.VerifyUserPin(pwd));
                        // On failure the user is told only when the PKI side reports the PIN
                        // blocked.
                        if ( !verified )
                        {
                            NotifyIfUserPINBlocked();
                        }
                        break;

                    case PasswordType.CardMaintenancePin:
                        prebootPinSet = iPBAapplet.IsAdminPIN();
                        // The same sync rule applies to the maintenance PIN. A preboot-only PIN is
                        // proven by SetAdminPin(pwd, pwd) before being copied to the PKI unblock
                        // PIN.
                        if ( prebootPinSet && !iPKIapplet.isUnblockPinSet() )
                        {
                            verified = (iPBAapplet.SetAdminPin(pwd, pwd) && iPKIapplet.SetUnblockPin(pwd));
                        }
                        else if ( !prebootPinSet && iPKIapplet.isUnblockPinSet() )
                        {
                            verified = (iPKIapplet.VerifyUnblockPin(pwd) && iPBAapplet.SetAdminPin("", pwd));
                        }
                        else
                            verified = (iPKIapplet.VerifyUnblockPin(pwd) && iPBAapplet.SetAdminPin(pwd, pwd));
                        if ( !verified )
                        {
                            NotifyIfAdminPINBlocked();
                        }
                        break;

                    default:
                        throw new Exception ("unsupported password type");
                }

                return verified;
            }

            private bool NotifyUserAdminPIN ()
            {
                DialogResult dresult = MessageBox.Show(Resource.strConfirmSetAdminPin + "\n\n", Resource.strConfirmSetAdminPinLabel, MessageBoxButtons.YesNo);
                return ( dresult == DialogResult.Yes);
            }

            private void NotifyIfAdminPINBlocked ()
            {
                if ( iPKIapplet.isUnblockPinBlocked() )
                {
                    MessageBox.Show(Resource.strAdminPinBlocked + "\n\n", Resource.strPinBlockedTitle);
                }
            }

            private void NotifyIfUserPINBlocked ()
            {
                if ( iPKIapplet.isUserPinBlocked() )
                {
                    MessageBox.Show(Resource.strUserPinBlocked + "\n\n", Resource.strPinBlockedTitle);
                }
            }

        } // PrebootApplet

        #endregion


    } // CardManager
} // Wave.Preboot
