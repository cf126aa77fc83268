using Mivoto.Util.Resume2.DL;
using LiteDB;

namespace Mivoto.Util.Resume2
{
    /// <summary>
    /// Stores resume state for uploads and downloads. Each call inserts the document or replaces
    /// the one with the same id in the collection for that type. A ground, root or file refers to
    /// the documents one level down by id, so each level is saved on its own and a load finds the
    /// latest of each.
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

        /// <summary>
        /// The saved upload queue with its roots, files and parts as last saved; an empty queue
        /// when none was saved.
        /// </summary>
        public UpGround LoadUpGround()
        {
            return db.GetCollection<UpGround>()
                .Include(BsonExpression.Create("$.Roots[*]"))
                .Include(BsonExpression.Create("$.Roots[*].Files[*]"))
                .Include(BsonExpression.Create("$.Roots[*].Files[*].Parts[*]"))
                .FindById(new UpGround().Id) ?? new UpGround();
        }

        /// <summary>
        /// The saved download queue with its roots and files as last saved; an empty queue when
        /// none was saved.
        /// </summary>
        public DownGround LoadDownGround()
        {
            return db.GetCollection<DownGround>()
                .Include(BsonExpression.Create("$.Roots[*]"))
                .Include(BsonExpression.Create("$.Roots[*].Files[*]"))
                .FindById(new DownGround().Id) ?? new DownGround();
        }
    }
}
