// Stand-in for the credential service's smart card part (namespace PBMCredentialManager): the card
// status and admin PIN check (Icredentials) and ResetCard (Ccredentials2), over the card state of
// the smart card stand-in (SmartcardManager.CardState, device "card").
using SmartcardManager;

namespace PBMCredentialManager
{
    public interface Icredentials
    {
        // bits: 1 reader, 2 card inserted, 4 formatted card
        int GetCurrentSCStatus();
        bool VerifyAdminPin(string pin);
    }

    public class CcredentialsClass : Icredentials
    {
        public int GetCurrentSCStatus()
        {
            return CardState.Status;
        }

        public bool VerifyAdminPin(string pin)
        {
            return CardState.Status == 7 && CardState.CheckPin("adminpin", pin);
        }
    }

    public partial interface Ccredentials2
    {
        bool ResetCard(string pin);
    }

    public partial class Ccredentials2Class : Ccredentials2
    {
        // with the admin PIN: user PINs, preboot record, key and PKI enrollment are cleared
        public bool ResetCard(string pin)
        {
            return CardState.Status == 7 && CardState.Reset("adminpin", pin, "userpin", "pkipin", "public", "private", "key", "cert");
        }
    }
}
