/*
 * Holds the detected profile name, folder, save path and save folder.
 */
namespace TB_Client
{
    public class GameProfile
    {
        public string profile = "";
        public string profileHex;
        public string profilePath;
        public string savePath;
    }
}
