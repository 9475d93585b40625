// Stand-in for the smart card manager library (namespace SmartcardManager): card manager, reader,
// preboot card with its preboot applet (user and admin PIN, record, key) and PKI applet, PKI manager.
// State: stand-in device "card" ("card.txt"), keys (a missing key takes the default):
//   reader=1 a reader is connected; inserted=0 a card is in it; formatted=1 the card carries the
//   preboot applet; pki=0 the card carries the PKI applet;
//   userpin, adminpin (preboot applet), pkipin, unblockpin (PKI applet): PIN values, empty = not set;
//   <pin>.tries: tries left (default 3; 0 = blocked; a right PIN gives 3 again);
//   public, private, key: the preboot record's public and private data and the key, base64;
//   csp: the card's CSP name; ca: the domain's default CA name (empty = none); agent=0: this machine
//   holds an enrollment agent certificate; cert: the PKI enrollment made onto the card (written).
using System;
using System.Runtime.InteropServices;
using Stubs;

namespace SmartcardManager
{
    /// <summary>
    /// The card state, shared with the credential service stand-in.
    /// </summary>
    public static class CardState
    {
        public const string Device = "card";
        const int MaxTries = 3;

        // bits: 1 reader, 2 card inserted, 4 formatted card
        public static int Status
        {
            get
            {
                if (!StubState.GetBool(Device, "reader", true))
                    return 0;
                if (!StubState.GetBool(Device, "inserted", false))
                    return 1;
                return StubState.GetBool(Device, "formatted", true) ? 7 : 3;
            }
        }

        // card contents: only with a formatted card in the reader
        public static string Read(string key)
        {
            RequireFormattedCard();
            return StubState.Get(Device, key, "");
        }

        public static void Write(string key, string value)
        {
            RequireFormattedCard();
            StubState.Set(Device, key, value);
        }

        static void RequireFormattedCard()
        {
            if (Status != 7)
                throw new COMException("no formatted card in the reader");
        }

        public static byte[] ReadBytes(string key)
        {
            string value = Read(key);
            return value == "" ? null : Convert.FromBase64String(value);
        }

        public static void WriteBytes(string key, byte[] data)
        {
            Write(key, data == null ? "" : Convert.ToBase64String(data));
        }

        public static bool IsSet(string pin)
        {
            return Read(pin) != "";
        }

        public static bool IsBlocked(string pin)
        {
            return StubState.GetInt(Device, pin + ".tries", MaxTries) <= 0;
        }

        // a wrong PIN takes one try, a right one gives them all back; a blocked PIN never matches
        public static bool CheckPin(string pin, string value)
        {
            if (!IsSet(pin) || IsBlocked(pin))
                return false;
            bool right = Read(pin) == value;
            Write(pin + ".tries", right ? null : (StubState.GetInt(Device, pin + ".tries", MaxTries) - 1).ToString());
            return right;
        }

        // sets a PIN from the old one ("" while none is set); an empty new PIN clears it
        public static bool ChangePin(string pin, string oldValue, string newValue)
        {
            if (IsSet(pin) ? !CheckPin(pin, oldValue) : oldValue != "")
                return false;
            Write(pin, newValue ?? "");
            return true;
        }

        // with the right PIN, empties the given keys (a PIN also gets its tries back)
        public static bool Reset(string pin, string value, params string[] keys)
        {
            if (!CheckPin(pin, value))
                return false;
            foreach (string key in keys)
            {
                Write(key, "");
                Write(key + ".tries", null);
            }
            return true;
        }
    }

    public delegate void CardEventHandler();

    public interface ICardManager
    {
        ICardReader CardReader { get; }
    }

    public interface CCardManager : ICardManager
    {
    }

    public class CCardManagerClass : CCardManager
    {
        private CCardReaderClass reader;

        // null while no reader is connected
        public ICardReader CardReader
        {
            get
            {
                if (CardState.Status == 0)
                    return null;
                return reader ?? (reader = new CCardReaderClass());
            }
        }
    }

    public interface ICardReader
    {
        bool IsCardInserted { get; }
        bool IsTorritixCard { get; }
        IPrebootCard PrebootCard { get; }
        bool Reconnect();
        bool Disconnect();
        string CardCspName();
    }

    public class CCardReaderClass : ICardReader
    {
        private bool connected = true;
        private bool wasInserted;

        // raised when a read of IsCardInserted finds the card put in or taken out
        public event CardEventHandler CardInserted;
        public event CardEventHandler CardRemoved;

        public bool IsCardInserted
        {
            get
            {
                bool inserted = (CardState.Status & 2) != 0;
                if (inserted != wasInserted)
                {
                    wasInserted = inserted;
                    CardEventHandler handler = inserted ? CardInserted : CardRemoved;
                    if (handler != null)
                        handler();
                }
                return inserted;
            }
        }

        public bool IsTorritixCard
        {
            get { return CardState.Status == 7; }
        }

        // null while no card is in or the card is disconnected
        public IPrebootCard PrebootCard
        {
            get { return connected && IsCardInserted ? new PrebootCard() : null; }
        }

        public bool Reconnect()
        {
            return connected = IsCardInserted;
        }

        public bool Disconnect()
        {
            bool was = connected && IsCardInserted;
            connected = false;
            return was;
        }

        public string CardCspName()
        {
            return IsCardInserted ? StubState.Get(CardState.Device, "csp", "") : null;
        }
    }

    public interface IPrebootCard
    {
        IPrebootApplet PrebootApplet { get; }
        IPKIApplet PKIApplet { get; }
    }

    class PrebootCard : IPrebootCard
    {
        // an unformatted card has no preboot applet
        public IPrebootApplet PrebootApplet
        {
            get
            {
                if (CardState.Status != 7)
                    throw new COMException("the card carries no preboot applet");
                return new PrebootApplet();
            }
        }

        public IPKIApplet PKIApplet
        {
            get { return new PKIApplet(); }
        }
    }

    public interface IPrebootApplet
    {
        IPrebootRecord PrebootRecord { get; }
        object GetKey();
        void SetKey(byte[] key);
        object GetAppletStatus();
        bool IsAdminPIN();
        bool SetUserPin(string oldPin, string newPin);
        bool VerifyUserPin(string pin);
        bool SetAdminPin(string oldPin, string newPin);
        bool ResetAppletData(string adminPin);
    }

    class PrebootApplet : IPrebootApplet
    {
        public IPrebootRecord PrebootRecord
        {
            get { return new PrebootRecord(); }
        }

        public object GetKey()
        {
            return CardState.ReadBytes("key");
        }

        public void SetKey(byte[] key)
        {
            CardState.WriteBytes("key", key);
        }

        // byte 0, bit 0x80: the user PIN is set
        public object GetAppletStatus()
        {
            return new byte[] { (byte)(CardState.IsSet("userpin") ? 0x80 : 0) };
        }

        public bool IsAdminPIN()
        {
            return CardState.IsSet("adminpin");
        }

        public bool SetUserPin(string oldPin, string newPin)
        {
            return CardState.ChangePin("userpin", oldPin, newPin);
        }

        public bool VerifyUserPin(string pin)
        {
            return CardState.CheckPin("userpin", pin);
        }

        public bool SetAdminPin(string oldPin, string newPin)
        {
            return CardState.ChangePin("adminpin", oldPin, newPin);
        }

        public bool ResetAppletData(string adminPin)
        {
            return CardState.Reset("adminpin", adminPin, "userpin", "public", "private", "key");
        }
    }

    public interface IPrebootRecord
    {
        object GetPublicData();
        void SetPublicData(byte[] data);
        void SetPrivateData(byte[] data);
    }

    class PrebootRecord : IPrebootRecord
    {
        public object GetPublicData()
        {
            return CardState.ReadBytes("public");
        }

        public void SetPublicData(byte[] data)
        {
            CardState.WriteBytes("public", data);
        }

        public void SetPrivateData(byte[] data)
        {
            CardState.WriteBytes("private", data);
        }
    }

    public interface IPKIApplet
    {
        bool isPKICard();
        bool isPinSet();
        bool isUnblockPinSet();
        bool isUserPinBlocked();
        bool isUnblockPinBlocked();
        bool SetUserPin(string pin);
        bool SetUnblockPin(string pin);
        bool ChangeUserPin(string oldPin, string newPin);
        bool ChangeUnblockPin(string oldPin, string newPin);
        bool VerifyUserPin(string pin);
        bool VerifyUnblockPin(string pin);
        bool ResetUserPin(string unblockPin);
    }

    class PKIApplet : IPKIApplet
    {
        public bool isPKICard()
        {
            return CardState.Status == 7 && StubState.GetBool(CardState.Device, "pki", false);
        }

        public bool isPinSet()
        {
            return CardState.IsSet("pkipin");
        }

        public bool isUnblockPinSet()
        {
            return CardState.IsSet("unblockpin");
        }

        public bool isUserPinBlocked()
        {
            return CardState.IsBlocked("pkipin");
        }

        public bool isUnblockPinBlocked()
        {
            return CardState.IsBlocked("unblockpin");
        }

        // the first PIN only; a set PIN changes with its old value
        public bool SetUserPin(string pin)
        {
            return !isPinSet() && CardState.ChangePin("pkipin", "", pin);
        }

        public bool SetUnblockPin(string pin)
        {
            return !isUnblockPinSet() && CardState.ChangePin("unblockpin", "", pin);
        }

        public bool ChangeUserPin(string oldPin, string newPin)
        {
            return CardState.ChangePin("pkipin", oldPin, newPin);
        }

        public bool ChangeUnblockPin(string oldPin, string newPin)
        {
            return CardState.ChangePin("unblockpin", oldPin, newPin);
        }

        public bool VerifyUserPin(string pin)
        {
            return CardState.CheckPin("pkipin", pin);
        }

        public bool VerifyUnblockPin(string pin)
        {
            return CardState.CheckPin("unblockpin", pin);
        }

        public bool ResetUserPin(string unblockPin)
        {
            return CardState.Reset("unblockpin", unblockPin, "pkipin");
        }
    }

    public interface CPKIManager
    {
        bool CheckAgentCert();
        string GetDefaultCAName();
        bool EnrollSCForPKI(string user, string domainDns, string domainFlat, string cspName, string caName);
    }

    public class CPKIManagerClass : CPKIManager
    {
        public bool CheckAgentCert()
        {
            return StubState.GetBool(CardState.Device, "agent", false);
        }

        // null when the domain has no CA
        public string GetDefaultCAName()
        {
            string ca = StubState.Get(CardState.Device, "ca", "");
            return ca == "" ? null : ca;
        }

        // a certificate from the domain's CA onto the PKI card, requested with the agent certificate
        public bool EnrollSCForPKI(string user, string domainDns, string domainFlat, string cspName, string caName)
        {
            if (!CheckAgentCert() || caName == null || caName != GetDefaultCAName() || !new PKIApplet().isPKICard())
                return false;
            CardState.Write("cert", domainFlat + "\\" + user + "|" + user + "@" + domainDns + "|" + cspName + "|" + caName);
            return true;
        }
    }
}
