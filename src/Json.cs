/*
 * Plain data holders with public fields. Json nests a User with Steam data, a Version, a Ban and
 * Tester entries, and UserStatus pairs a Version with a Ban.
 */
using System.Collections.Generic;

namespace TB_Client
{
    public class Json
    {
        public User user;
        public int time;
        public bool admin;
        public bool console;
        public bool premium;
        public bool company;
        /// <summary>
        /// Nested objects and lists start non-null, so callers can read them without null checks
        /// unless they are replaced.
        /// </summary>
        public Version version = new Version();
        public Ban ban = new Ban();
        public List<string> processes = new List<string>();
        public float unit_ets = 1.0f;
        public float unit_ats = 1.609344f;
        public List<int> dlcs_ets = new List<int>();
        public List<int> dlcs_ats = new List<int>();
        public List<Tester> testers = new List<Tester>();
    }

    public class User
    {
        public string name;
        public string profile_image;
        public string versionCL;
        public Steam steam;
        public int id;
        public List<int> dlc_ets = new List<int>();
        public List<int> dlc_ats = new List<int>();
    }

    public class Version
    {
        /// <summary>
        /// Built when the object is created, for example verze "1" and verzeBuild "5" give "1.5".
        /// </summary>
        public string actual = Nastaveni.verze + "." + Nastaveni.verzeBuild;
        public string web;
        public string title;
        public int time = 60000;
        public string url;
        public string topic;
        public bool logout;
    }

    public class Steam
    {
        public long steam_id;
        /// <summary>
        /// Unlike the lists in User, these have no initializer and stay null unless assigned.
        /// </summary>
        public List<int> dlc_ets;
        public List<int> dlc_ats;
    }

    public class UserStatus
    {
        public Version version = new Version();
        public Ban ban = new Ban();
    }

    public class Ban
    {
        public bool active;
        public int type;
        /// <summary>
        /// Text fields default to empty strings rather than null.
        /// </summary>
        public string title = "";
        public string reason = "";
        public string text = "";
        public string time = "";
    }

    public class Tester
    {
        public int id;
        public string name;
    }
}
