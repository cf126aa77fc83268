/*
 * Describes one mountable volume, either a user's home or a project volume, and links it to the
 * client that mounts it and to the helper process. Mount stores the completion handler and passes
 * this object to the client's MountIt. The client is also asked whether a matching mount is live
 * and is told to refresh the volume space display. Assigning DokanDrv moves the start and stop
 * subscriptions to the new driver, and each start or stop is forwarded to the helper as DokanOn or
 * DokanOff. The other properties derive display names, share names, keys and quota figures from
 * the server's volume and user entries.
 */
using Mivoto.Interfaces;
using Libafp2fuse;
using Libms2.Model;
using NLog;
using System;
using System.Linq;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;

namespace Mivoto
{
    public class MivotoMount : IControlQuota, IQueryQuota
    {
        /// <summary>
        /// Starts unset. AbortMountInprogress sets it, and nothing in this class resets it.
        /// </summary>
        internal ManualResetEvent abortEvent = new ManualResetEvent(false);

        /// <summary>
        /// このマウントを担当する Mivoto へのアクセス
        /// </summary>
        public MivotoClient Mivoto { get; internal set; }

        /// <summary>
        /// ドライブの開始・停止を知らせる補助プロセス
        /// </summary>
        public IHelper4MacServer2 Helper { get; internal set; }

        /// <summary>
        /// 管理対象となるマウントポイントの名前
        /// </summary>
        public string Name { get; set; }

        public int LetterNum = 9;

        /// <summary>
        /// 使用量を加算し、ボリューム容量の表示を更新する。
        /// </summary>
        public void EatSpace(long size)
        {
            // SpaceUsed grows by size with no check against SpaceAmount, so a negative size lowers
            // it. The client then refreshes the volume space display.
            SpaceUsed += size;
            Mivoto.UpdateVolumeSpace();
        }

        /// <summary>
        /// ボリューム容量引き落とし・余裕判定用
        /// </summary>
        public long SpaceAmount { get; set; }

        /// <summary>
        /// 使用済みの量
        /// </summary>
        public long SpaceUsed { get; set; }

        /// <summary>
        /// A public field that every Mount call overwrites, so only the latest handler is kept, and
        /// null is accepted.
        /// </summary>
        public EventHandler<MountDoneEventArgs> MountDone;

        /// <summary>
        /// このマウントをマウントするメソッド。
        /// </summary>
        /// <param name="onMountDone">マウントの成功失敗を知るイベントリスナー</param>
        /// <returns></returns>
        public MountStatus Mount(EventHandler<MountDoneEventArgs> onMountDone)
        {
            this.MountDone = onMountDone;
            return Mivoto.MountIt(this);
        }

        /// <summary>
        /// エクスプローラーを起動する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void LaunchExplorer(object sender, MountDoneEventArgs e)
        {
            // Hands the mount point straight to the shell to open. Its signature lets it be passed
            // to Mount as the completion handler.
            Process.Start(e.Mount.DokanDrv.MountPoint);
        }

        /// <summary>
        /// マウントに用いるドライバ。
        /// 設定時に開始・停止イベントを付け替える。
        /// </summary>
        public DokanDriver DokanDrv
        {
            get
            {
                return dokan;
            }
            set
            {
                // Unsubscribing from the old driver first stops a replaced driver from still
                // reporting starts and stops for this mount. Assigning null only detaches.
                if (dokan != null)
                    dokan.OnStarted -= dokan_OnStarted;
                if (dokan != null)
                    dokan.OnStopped -= dokan_OnStopped;

                dokan = value;

                if (dokan != null)
                    dokan.OnStarted += dokan_OnStarted;
                if (dokan != null)
                    dokan.OnStopped += dokan_OnStopped;
            }
        }
        DokanDriver dokan;
        private void dokan_OnStopped(object sender, DokanMountEventArgs e)
        {
            Helper.DokanOff(e.MountPoint);
        }

        private void dokan_OnStarted(object sender, DokanMountEventArgs e)
        {
            Helper.DokanOn(e.MountPoint);
        }

        /// <summary>
        /// このマウントのアンマウントメソッド
        /// </summary>
        public void Unmount()
        {
            dokan.Stop();
        }

        /// <summary>
        /// このマウントへのエクスプローラ起動メソッド
        /// </summary>
        public void Explorer()
        {
            // The mount point is quoted so that a path containing spaces reaches Explorer as one
            // argument.
            Process.Start("explorer.exe", "\"" + dokan.MountPoint + "\"");
        }


        #region サーバからの情報から生じる、UserEntry、プロジェクト付け
        /// <summary>
        /// プロジェクトならその情報。ホームならnull
        /// </summary>
        public string Project { get; set; }
        /// <summary>
        /// ボリューム名
        /// </summary>
        public string Disp { get; set; }
        /// <summary>
        /// マウントポイント1つ1つに紐付けられる
        /// </summary>
        public string RootFFID { get; set; }

        public string UncHost { get; set; }
        public string UncShare
        {
            get
            {
                // A project adds its name: Name "vol" with Project "p1" gives the share "vol-p1",
                // while a null or empty Project gives just "vol".
                if (!string.IsNullOrEmpty(Project))
                {
                    return Name + "-" + Project;
                }
                return Name;
            }
        }

        /// <summary>
        /// 接続情報
        /// </summary>
        public MountInfo MountInfo { get; set; }

        #endregion

        /// <summary>
        /// アーカイブボリュームなら true
        /// </summary>
        public bool IsArchive
        {
            get
            {
                // Without a volume entry the comparison gives false.
                return this.VolumeEntry?.volume_type == "2";
            }
        }

        /// <summary>
        /// 接続できるか。
        /// ボリューム情報が無ければ許可し、あればダウンロード権限で判定する。
        /// </summary>
        public bool ConnectAllowed
        {
            get
            {
                // 自分用
                if (VolumeEntry == null)
                    return true;
                return VolumeEntry.my_permissions.canDownload;
            }
        }

        /// <summary>
        /// マウント準備できたとき用
        /// </summary>
        public Libms2.Model.Volume VolumeEntry { get; set; }

        /// <summary>
        /// マウント準備できたとき用
        /// </summary>
        public UserEntry UserEntry { get; set; }

        #region 容量制限に関する情報

        public bool HasVolumeSize
        {
            get { return VolumeEntry != null && VolumeEntry.vol_size.HasValue && VolumeEntry.vol_size_limit.HasValue; }
        }

        public long? VolSizeLimit
        {
            get
            {
                return this.VolumeEntry?.vol_size_limit;
            }
        }

        public double UsedRate
        {
            get
            {
                if (VolumeEntry == null || !VolumeEntry.vol_size.HasValue || !VolumeEntry.vol_size_limit.HasValue)
                    return 0.0;
                if (VolumeEntry.vol_size_limit.Value == 0L)
                    return 0.0;
                // For example, 30 used of a 120 limit gives 0.25. Use above the limit is capped at
                // 1, and a missing size or a zero limit gives 0 instead of dividing.
                return Math.Min(1, VolumeEntry.vol_size.Value / (double)VolumeEntry.vol_size_limit.Value);
            }
        }

        /// <summary>
        /// ボリュームの利用者数。
        /// 該当するボリュームが無ければ 0.
        /// </summary>
        public int VolumeUsersCount
        {
            get
            {
                // The volume is looked up by id in the user's own volume list, and no match gives
                // 0.
                return (UserEntry.volumes.entries.FirstOrDefault(it => it.id == this.VolumeEntry?.id))?.GetVolumeUsersCount() ?? 0;
            }
        }

        #endregion
        public string ProjectDisp
        {
            get
            {
                // Returns an empty string, never null, when there is no volume entry.
                return VolumeEntry?.name_without_prefix ?? "";
            }
        }

        /// <summary>
        /// マウント済みかを判定する。呼び出しごとに計算する。
        /// </summary>
        public bool IsMounted
        {
            // Asks the client on every read, so the result follows the client's current list of
            // mounted volumes.
            get { return Mivoto.FindMountedMountOf(this) != null; }
        }

        public MivotoMount FindMountedMount()
        {
            return Mivoto.FindMountedMountOf(this);
        }


        /// <summary>
        /// マウント準備中の物を中断する。
        /// マウント実行中のアンマウントはしない
        /// </summary>
        internal void AbortMountInprogress()
        {
            this.abortEvent.Set();
        }

        /// <summary>
        /// 同じものかを判断する時の便宜として用いる。
        /// </summary>
        public string MountKey
        {
            // Missing ids become empty strings, so a mount without a volume entry gives "userid:".
            // This matches what NameUtil.GetUnique returns for the same pair.
            get { return (UserEntry?.id ?? "") + ":" + (VolumeEntry?.id ?? ""); }
        }

        public string UserDisp
        {
            get
            {
                // MountInfo must be set before this is read. A home mount shows the localized
                // MyFolder text, trimmed, and any other mount shows its project display name.
                if (!MountInfo.IsHome)
                {
                    return ProjectDisp;
                }
                return strings.MyFolder.Trim();
            }
        }
    }
}
