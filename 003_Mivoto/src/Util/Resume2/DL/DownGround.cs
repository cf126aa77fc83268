using LiteDB;

namespace Mivoto.Util.Resume2.DL
{
    /// <summary>
    /// The download queue. There is one, saved under one id; its roots are saved by reference,
    /// each on its own.
    /// </summary>
    public class DownGround
    {
        public int Id { get; set; } = 1;

        [BsonRef(nameof(DownRoot))]
        public DownRoot[] Roots { get; set; } = new DownRoot[0];
    }
}
