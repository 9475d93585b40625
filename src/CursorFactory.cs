using System.Windows.Forms;

namespace Wave.Preboot
{
    /// <summary>
    /// Cursors the forms show while they wait.
    /// </summary>
    static class CursorFactory
    {
        public static Cursor GetWaitCursor()
        {
            return Cursors.WaitCursor;
        }
    }
}
