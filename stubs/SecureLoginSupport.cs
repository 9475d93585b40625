// Stand-in for the login manager service (namespace Wave.SecureLoginSupport). Its state is
// "state=<n>" in the stand-in state file "loginmanager.txt": 0 disabled (the default), 1 enabled.
using Stubs;

namespace Wave.SecureLoginSupport
{
    public enum LoginManagerState
    {
        LOGIN_MANAGER_STATE_DISABLED = 0,
        LOGIN_MANAGER_STATE_ENABLED = 1
    }

    public class LoginManagerClass
    {
        public int GetState()
        {
            return StubState.GetInt("loginmanager", "state", (int)LoginManagerState.LOGIN_MANAGER_STATE_DISABLED);
        }

        public void Enable()
        {
            StubState.Set("loginmanager", "state", ((int)LoginManagerState.LOGIN_MANAGER_STATE_ENABLED).ToString());
        }
    }
}
