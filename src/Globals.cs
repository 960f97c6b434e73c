/*
 * Keeps one static reference to the main form, shared application-wide.
 */
namespace TB_Client
{
    class Globals
    {
        public static Form1 form;
    }
}
