using LiteDB;

namespace Mivoto.Util.Resume2
{
    /// <summary>
    /// The upload queue. There is one, saved under one id; its roots are saved by reference, each
    /// on its own.
    /// </summary>
    public class UpGround
    {
        public int Id { get; set; } = 1;

        [BsonRef(nameof(UpRoot))]
        public UpRoot[] Roots { get; set; } = new UpRoot[0];
    }
}
