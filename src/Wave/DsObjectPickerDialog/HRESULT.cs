/*
 * Named integer COM result values; unchecked keeps 0x80004001 a negative int.
 */
namespace Wave.DsObjectPickerDialog
{
    // common COM result codes
    public class HRESULT
    {
        public const int S_OK = 0;
        public const int S_FALSE = 1;
        public const int E_NOTIMPL = unchecked((int)0x80004001);
    }
}
