namespace Pritenex.Softphone
{
    public static class LineId
    {
        public static int TOK_LINE_NONE;
        public static int TOK_LINE_LINE1;
        public static int TOK_LINE_LINE2;

        /// <summary>
        /// Static constructor runs once, before first use of any field; NONE is -1 so it never
        /// equals line 1 or 2.
        /// </summary>
        static LineId()
        {
            TOK_LINE_LINE2 = 2;
            TOK_LINE_LINE1 = 1;
            TOK_LINE_NONE = -1;
        }
    }
}
