// Stand-in for the fingerprint sensor library (namespace Upek). State: stand-in device "sensor"
// ("sensor.txt"), keys:
//   user.<user@domain>=<key, base64>: a user enrolled on the sensor (lower case) with the key;
//   finger=<user@domain>: whose finger is on the sensor, empty = no finger. Enroll, verify, get and
//   replace the passphrase need that user's own finger; no finger at enrollment is a timeout;
//   fingers=1: fingers the person enrolls at the sensor; 0 removes an enrolled user instead;
//   tx, tx.user.*: an open transaction and the users saved when it began (written).
using System;
using System.Linq;
using Stubs;

namespace Upek
{
    public enum EnrollStatus
    {
        EnrollStatusNoAction,
        ES_FAIL,
        ES_TIMEOUT,
        ES_REMOVED_USER,
        ES_OTHER
    }

    public interface IUser
    {
        string UserName { get; }
        string DomainName { get; }
    }

    public interface IVTApiWrapper
    {
        bool EnrollUser(int window, string user, string domain, byte[] key, ref int status);
        bool DeleteUser(int window, string user, string domain);
        bool IsUserEnabled(string user, string domain);
        bool VerifyPassphrase(string user, string domain, byte[] key, out bool matchedFinger);
        bool GetPassphrase(string user, string domain, out Array key);
        bool ReplacePassphrase(int window, string user, string domain, byte[] key);
        int BeginTransaction();
        int CommitTransaction();
        int AbortTransaction();
        IUser GetUser(int index);
    }

    class User : IUser
    {
        public string UserName { get; set; }
        public string DomainName { get; set; }
    }

    public class CVTApiWrapperClass : IVTApiWrapper
    {
        const string Device = "sensor";

        static string Finger()
        {
            return StubState.Get(Device, "finger", "").Trim().ToLower();
        }

        static byte[] Key(string user, string domain)
        {
            string key = StubState.Get(Device, "user." + user + "@" + domain, null);
            return key == null ? null : Convert.FromBase64String(key);
        }

        // the enrolled user's key, when that user's finger is on the sensor
        static byte[] Matched(string user, string domain)
        {
            return Finger() == user + "@" + domain ? Key(user, domain) : null;
        }

        public bool EnrollUser(int window, string user, string domain, byte[] key, ref int status)
        {
            string finger = Finger();
            if (finger == "")
                status = (int)EnrollStatus.ES_TIMEOUT;
            else if (finger != user + "@" + domain)
                status = (int)EnrollStatus.ES_FAIL;
            else if (StubState.GetInt(Device, "fingers", 1) == 0)
                status = (int)(DeleteUser(window, user, domain) ? EnrollStatus.ES_REMOVED_USER : EnrollStatus.ES_FAIL);
            else
            {
                StubState.Set(Device, "user." + finger, Convert.ToBase64String(key));
                status = (int)EnrollStatus.EnrollStatusNoAction;
                return true;
            }
            return false;
        }

        public bool DeleteUser(int window, string user, string domain)
        {
            if (!IsUserEnabled(user, domain))
                return false;
            StubState.Set(Device, "user." + user + "@" + domain, null);
            return true;
        }

        public bool IsUserEnabled(string user, string domain)
        {
            return Key(user, domain) != null;
        }

        public bool VerifyPassphrase(string user, string domain, byte[] key, out bool matchedFinger)
        {
            byte[] stored = Matched(user, domain);
            matchedFinger = stored != null;
            return matchedFinger && key != null && stored.SequenceEqual(key);
        }

        public bool GetPassphrase(string user, string domain, out Array key)
        {
            key = Matched(user, domain);
            return key != null;
        }

        public bool ReplacePassphrase(int window, string user, string domain, byte[] key)
        {
            if (Matched(user, domain) == null)
                return false;
            StubState.Set(Device, "user." + user + "@" + domain, Convert.ToBase64String(key));
            return true;
        }

        // 0 on success, 1 when a transaction is already open (begin) or none is (commit, abort)
        public int BeginTransaction()
        {
            var state = StubState.Load(Device);
            if (state.ContainsKey("tx"))
                return 1;
            foreach (string name in state.Keys.Where(k => k.StartsWith("user.")).ToList())
                state["tx." + name] = state[name];
            state["tx"] = "1";
            StubState.Save(Device, state);
            return 0;
        }

        public int CommitTransaction()
        {
            return EndTransaction(false);
        }

        public int AbortTransaction()
        {
            return EndTransaction(true);
        }

        static int EndTransaction(bool restore)
        {
            var state = StubState.Load(Device);
            if (!state.Remove("tx"))
                return 1;
            var saved = state.Keys.Where(k => k.StartsWith("tx.")).ToList();
            if (restore)
                foreach (string name in state.Keys.Where(k => k.StartsWith("user.")).ToList())
                    state.Remove(name);
            foreach (string name in saved)
            {
                if (restore)
                    state[name.Substring(3)] = state[name];
                state.Remove(name);
            }
            StubState.Save(Device, state);
            return 0;
        }

        // the index-th enrolled user, counted from 1; null past the last
        public IUser GetUser(int index)
        {
            string name = StubState.Load(Device).Keys.Where(k => k.StartsWith("user.")).Skip(index - 1).FirstOrDefault();
            if (index < 1 || name == null)
                return null;
            int at = name.LastIndexOf('@');
            return new User { UserName = name.Substring(5, at - 5), DomainName = name.Substring(at + 1) };
        }
    }
}
