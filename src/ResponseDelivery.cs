/*
 * Holds a result with status, duplicate flag, message and delivery ids; msg starts empty.
 */
namespace TB_Client
{
    class ResponseDelivery
    {
        public bool status;
        public int game;
        public bool duplicity;
        public string msg = "";
        public bool accept;
        public float drivenAccept;
        public int deliveryId;
        public int deliveryIdLocal;
    }
}
