/*
 * Keeps downloaded thumbnails in an id-keyed cache and hands them to callers through callbacks.
 * Resolve answers at once from the cache when it can. Otherwise it records a Want and starts a
 * BackgroundWorker, but only when no other Want for that id is waiting. The worker fetches the
 * bitmap through the caller's client and stores it in the cache. The completion handler then
 * removes every Want for that id and calls its success callback with the cached bitmap, or its
 * failure callback if the fetch threw.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

using Mivoto.Util;

namespace Mivoto.ThumbnailUt
{
    /// <summary>
    /// サムネイルを取得し、これを取得し終わっていたらキャッシュから返し、取っていなかったら取得してから返す
    /// </summary>
    public class ThumbnailResolver
    {
        /// <summary>
        /// Cache of finished thumbnails; every read, write and clear of it happens inside
        /// lock(pics).
        /// </summary>
        SortedDictionary<string, Bitmap> pics = new SortedDictionary<string, Bitmap>();
        /// <summary>
        /// Requests still waiting for a load; a Want for an id here means a worker for that id has
        /// been started and has not finished.
        /// </summary>
        List<Want> wants = new List<Want>();

        /// <summary>
        /// One caller's pending request, holding the client that the worker fetches through.
        /// </summary>
        class Want
        {
            public string id { get; set; }
            public Action<object, ThumbnailAvailEventArgs> success { get; set; }
            public Action<object> failure { get; set; }
            public MivotoClient jc { get; set; }
        }

        /// <summary>
        /// 同期。
        /// あれば返す。
        /// なければnullを返す。
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Bitmap GetThumbnail(string id)
        {
            lock (pics)
            {
                Bitmap bm;
                pics.TryGetValue(id, out bm);
                return bm;
            }
        }

        /// <summary>
        /// 同期。
        /// 設定する。
        /// </summary>
        public void SetThumbnail(string id, Bitmap pic)
        {
            lock (pics)
            {
                pics[id] = pic;
            }
        }

        /// <summary>
        /// 非同期。
        /// 値を設定したら必ず呼ばれる。
        /// </summary>
        public void Resolve(MivotoClient jc, string id, Action<object, ThumbnailAvailEventArgs> success, Action<object> failure)
        {
            Bitmap pic = GetThumbnail(id);
            if (pic != null)
            {
                if (success != null)
                {
                    success(this, new ThumbnailAvailEventArgs { Id = id, Pic = pic });
                }
                return;
            }

            var want = new Want
            {
                id = id,
                success = success,
                failure = failure,
                jc = jc,
            };
            // The check runs before Add, so only the first Resolve for an id starts a worker; e.g.
            // two calls for "a" before it loads start one worker, and both Wants are answered when
            // it completes.
            if (!(from p in wants where p.id.Equals(id) select p).Any())
            {
                BackgroundWorker bwLoader = new BackgroundWorker();
                bwLoader.DoWork += new DoWorkEventHandler(this.bwLoader_DoWork);
                bwLoader.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.bwLoader_RunWorkerCompleted);
                bwLoader.RunWorkerAsync(want);
            }
            wants.Add(want);
        }

        private void bwLoader_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                // DoWork sets Result to the id it loaded, which selects the Wants to answer.
                var s = e.Result as string;

                // 作り終わり
                foreach (var want in wants.ToArray())
                {
                    // The loop walks a ToArray snapshot so Remove can run inside it; each matching
                    // Want gets the bitmap read back from the cache.
                    if (want.id.Equals(s))
                    {
                        wants.Remove(want);
                        if (want.success != null)
                        {
                            want.success(this, new ThumbnailAvailEventArgs { Id = s, Pic = GetThumbnail(s) });
                        }
                    }
                }
                return;
            }

            // DoWork wraps any fetch error in GetThumbnailException, whose Id selects the Wants
            // that receive failure.
            var err = e.Error as GetThumbnailException;

            // 失敗
            foreach (var want in wants.ToArray())
            {
                if (want.id.Equals(err.Id))
                {
                    wants.Remove(want);
                    if (want.failure != null)
                    {
                        want.failure(this);
                    }
                }
            }
            return;
        }

        private void bwLoader_DoWork(object sender, DoWorkEventArgs e)
        {
            var want = e.Argument as Want;
            try
            {
                // The bitmap is stored in the cache before the id is set as Result, so the
                // completion handler can find it with GetThumbnail.
                SetThumbnail(want.id, want.jc.GetThumbnailAsync(want.id).AwaitAndReturn());
                e.Result = want.id;
            }
            catch (Exception)
            {
                throw new GetThumbnailException { Id = want.id };
            }
        }

        /// <summary>
        /// Only the cache is emptied; Wants already waiting stay, and their workers still store
        /// their results when they finish.
        /// </summary>
        public void Clear()
        {
            lock (pics)
            {
                pics.Clear();
            }
        }

    }

    public class ThumbnailAvailEventArgs : EventArgs
    {
        public string Id { get; set; }
        public Bitmap Pic { get; set; }
    }

    public class GetThumbnailException : Exception
    {
        public string Id { get; set; }
    }
}
