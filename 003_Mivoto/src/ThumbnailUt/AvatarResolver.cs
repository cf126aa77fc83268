using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Mivoto.Interfaces;

// In namespace Mivoto, where MountForm, which takes it, finds it.
namespace Mivoto
{
    /// <summary>
    /// Avatars and group icons by URL, as ThumbnailResolver does for thumbnails: a picture fetched
    /// once is kept and given from the cache; requests for a URL still loading wait for that load.
    /// A load that fails answers nobody, so the caller's placeholder stays.
    /// </summary>
    public class AvatarResolver
    {
        SortedDictionary<string, Bitmap> pics = new SortedDictionary<string, Bitmap>();
        List<Want> wants = new List<Want>();

        class Want
        {
            public string url { get; set; }
            public Action<object, AvatarAvailEventArgs> success { get; set; }
            public IGetAvatarApi jc { get; set; }
        }

        public Bitmap GetAvatar(string url)
        {
            lock (pics)
            {
                pics.TryGetValue(url, out var bm);
                return bm;
            }
        }

        public void SetAvatar(string url, Bitmap pic)
        {
            lock (pics)
            {
                pics[url] = pic;
            }
        }

        /// <summary>
        /// success is called with the picture, at once from the cache, else once it is loaded (on
        /// the synchronization context of this call, if there is one).
        /// </summary>
        public void Resolve(IGetAvatarApi jc, string url, Action<object, AvatarAvailEventArgs> success)
        {
            Bitmap pic = GetAvatar(url);
            if (pic != null)
            {
                success?.Invoke(this, new AvatarAvailEventArgs { Url = url, Pic = pic });
                return;
            }

            var want = new Want { url = url, success = success, jc = jc };
            if (!(from p in wants where p.url.Equals(url) select p).Any())
            {
                BackgroundWorker bwLoader = new BackgroundWorker();
                bwLoader.DoWork += this.bwLoader_DoWork;
                bwLoader.RunWorkerCompleted += this.bwLoader_RunWorkerCompleted;
                bwLoader.RunWorkerAsync(want);
            }
            wants.Add(want);
        }

        private void bwLoader_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var url = e.Error == null ? (string)e.Result : ((GetAvatarException)e.Error).Url;
            foreach (var want in wants.Where(one => one.url.Equals(url)).ToArray())
            {
                wants.Remove(want);
                if (e.Error == null)
                {
                    want.success?.Invoke(this, new AvatarAvailEventArgs { Url = url, Pic = GetAvatar(url) });
                }
            }
        }

        private void bwLoader_DoWork(object sender, DoWorkEventArgs e)
        {
            var want = (Want)e.Argument;
            try
            {
                SetAvatar(want.url, want.jc.GetAvatarAsync(want.url).GetAwaiter().GetResult());
                e.Result = want.url;
            }
            catch (Exception ex)
            {
                throw new GetAvatarException(ex) { Url = want.url };
            }
        }
    }

    public class AvatarAvailEventArgs : EventArgs
    {
        public string Url { get; set; }
        public Bitmap Pic { get; set; }
    }

    public class GetAvatarException : Exception
    {
        public GetAvatarException(Exception inner) : base(inner.Message, inner) { }
        public string Url { get; set; }
    }
}
