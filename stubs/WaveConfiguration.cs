// Stand-in for the policy store library (namespace Wave.Configuration). Policies live in the
// stand-in state file "policy.txt", one line per policy "<collection>/<policy key>=<value>", e.g.
// "Torritix Preboot Manager/Enable PKI Enrollment=1" (1 or true is on). An absent policy is off.
// There is one store: the machine scope and the user-then-machine scope both read it.
using System.Collections;
using System.Collections.Generic;
using Stubs;

namespace Wave.Configuration
{
    public class Policy
    {
        public string Key { get; internal set; }
    }

    public class BooleanPolicy : Policy
    {
        public bool Value { get; internal set; }
    }

    public class PolicyCollection : IEnumerable
    {
        internal readonly List<Policy> policies = new List<Policy>();

        public IEnumerator GetEnumerator()
        {
            return policies.GetEnumerator();
        }
    }

    public class PolicyManager
    {
        public enum Scope { MC, UserMachine }

        public PolicyCollection GetPolicyCollection(string name, Scope scope)
        {
            var collection = new PolicyCollection();
            foreach (var pair in StubState.Load("policy"))
            {
                if (!pair.Key.StartsWith(name + "/"))
                    continue;
                string value = pair.Value.Trim().ToLower();
                collection.policies.Add(new BooleanPolicy { Key = pair.Key.Substring(name.Length + 1), Value = value == "1" || value == "true" });
            }
            return collection;
        }
    }
}
