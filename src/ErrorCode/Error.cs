/*
 * Result codes: OK and HE_OK share zero, and each nonzero code is named for one dialog parameter.
 */
namespace ErrorCode
{
    public static class Error
    {
        public enum CodePage
        {
            OK = 0,
            HE_OK = 0,
            SEGLEN_MORETHAN = 1001,
            YUANDU_MORETHAN = 1002,
            MINDISTFROMHOLETOEND_MORETHAN = 1003,
            SECTOL_MORETHAN = 1004,
            MAXSLOT_MORETHAN = 1005,
        }
    }
}
