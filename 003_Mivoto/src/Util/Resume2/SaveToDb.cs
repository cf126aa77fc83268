using Mivoto.Util.Resume2.DL;
using LiteDB;

namespace Mivoto.Util.Resume2
{
    /// <summary>
    /// Stores resume state for uploads and downloads. Each call inserts the document or replaces
    /// the one with the same id in the collection for that type.
    /// </summary>
    public class SaveToDb : Uploader.ISave, Downloader.ISave
    {
        private readonly ILiteDatabase db;

        public SaveToDb(ILiteDatabase db)
        {
            this.db = db;
        }

        public void SaveFile(UpFile upFile)
        {
            var c = db.GetCollection<UpFile>();
            c.Upsert(upFile);
        }

        public void SavePart(UpPart upPart)
        {
            var x = db.GetCollection<UpPart>();
            x.Upsert(upPart);
        }

        public void SaveRoot(UpRoot upRoot)
        {
            var x = db.GetCollection<UpRoot>();
            x.Upsert(upRoot);
        }

        public void SaveGround(UpGround upGround)
        {
            var x = db.GetCollection<UpGround>();
            x.Upsert(upGround);
        }

        /// <summary>
        /// The overloads are chosen by parameter type, so an up and a down object of the same role
        /// go to different collections.
        /// </summary>
        public void SaveGround(DownGround downGround)
        {
            var x = db.GetCollection<DownGround>();
            x.Upsert(downGround);
        }

        public void SaveRoot(DownRoot downRoot)
        {
            var x = db.GetCollection<DownRoot>();
            x.Upsert(downRoot);
        }

        public void SaveFile(DownFile downFile)
        {
            var x = db.GetCollection<DownFile>();
            x.Upsert(downFile);
        }
    }
}
