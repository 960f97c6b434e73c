/*
 * Holds a single status flag and nothing else.
 */
namespace TB_Client
{
    class ResponseLog
    {
        public bool status;
    }
}
