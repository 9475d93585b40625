using PBMCredentialManager;
using SmartcardManager;

namespace Wave.Preboot
{
	/// <summary>
	/// the card manager as the credentials WaitCardForm polls while CheckAndPromptForCard waits
	/// (ResetPinForm polls CcredentialsClass): card status and admin pin check through its own
	/// reader and preboot applet
	/// </summary>
	partial class CardManager : Icredentials
	{
        // bits: 1 reader, 2 card inserted, 4 formatted card
        public int GetCurrentSCStatus ()
        {
            ICardReader reader = cardmgr.CardReader;
            if (reader == null)
                return 0;
            if (!reader.IsCardInserted)
                return 1;
            return reader.IsTorritixCard ? 7 : 3;
        }

        public bool VerifyAdminPin (string pin)
        {
            GetPrebootApplet();
            return pbapplet != null && pbapplet.VerifyPassword(pin, PasswordType.CardMaintenancePin);
        }

        // called by CheckForReader once a reader is found: its card events go to OnCardInserted/OnCardRemoved
        private void HookupEvents ()
        {
            cardReaderclass = cardrdr as CCardReaderClass;
            if (cardReaderclass != null)
            {
                cardReaderclass.CardInserted += OnCardInserted;
                cardReaderclass.CardRemoved += OnCardRemoved;
            }
        }
	}
}
