/*
 * Plain property bags. One is a user with a password and two integer rate fields, another a server
 * endpoint with primary and alternate port and protocol plus an IP version. Two are path holders,
 * one of them also carrying a name.
 */
namespace Libms2.Model
{
    public class StormUser
    {
        public string user { set; get; }
        public string password { set; get; }
        public int bandrate { set; get; }
        public int bandwidth { set; get; }
    }

    public class StormServer
    {
        public string addr { set; get; }
        public int port { set; get; }
        public string proto { set; get; }
        public int ipver { set; get; }
        public int alt_port { set; get; }
        public string alt_proto { set; get; }
    }

    public class StormDownloadPath
    {
        public string path { set; get; }
        public string name { set; get; }
    }

    public class StormMoveDirPath
    {
        public string path { set; get; }
    }
}
