using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Libafp2fuse;
using Libms2;
using Libms2.Model;
using Mivoto.Interfaces;
using GroupEntry = Libms2.Model.GroupEntry;
using UserEntry = Libms2.Model.UserEntry;

namespace Mivoto
{
    /// <summary>
    /// The project window's calls (the user's projects, the team's users and groups, avatars) and
    /// the drives: a mount is an AFPDriver to the team's AFP server, logged in as the user, under a
    /// DokanDriver whose quota is the MivotoMount.
    /// </summary>
    public partial class MivotoClient : IGetAvatarApi
    {
        public class MountProgressEventArgs : EventArgs
        {
            /// <summary>
            /// The mount is still being made; false on the final report.
            /// </summary>
            public bool Wip { get; set; }

            /// <summary>
            /// Why the mount failed; null on success.
            /// </summary>
            public Exception Error { get; set; }
        }

        /// <summary>
        /// Raised on the synchronization context of the MountIt call.
        /// </summary>
        public event EventHandler<MountProgressEventArgs> MountProgress;
        public event EventHandler SpaceUpdated;

        private readonly List<MivotoMount> mounted = new List<MivotoMount>();
        private SynchronizationContext mountUi;

        /// <summary>
        /// The team's files are on block storage, which its AFP server serves as drives (object
        /// storage is reached through the sync engine instead).
        /// </summary>
        public bool mountAllowed => Enterprise?.IsBlockStorage == true;

        public Task<UserEntry[]> GetUsersAsync()
        {
            return CallAsync<UserEntry[]>(new BaseRequest("/users"));
        }

        /// <summary>
        /// The groups of the team (enterpriseId; null: the user's team).
        /// </summary>
        public Task<GroupEntry[]> GetGroupsAsync(object enterpriseId = null)
        {
            var want = new GetGroupsRequest { EnterpriseId = (string)enterpriseId ?? Enterprise?.id ?? "" };
            return CallAsync<GroupEntry[]>(new BaseRequest("/enterprises/{id}/groups").Path("id", Utenc.UrlEncode(want.EnterpriseId)));
        }

        /// <summary>
        /// The projects the user keeps at hand; each entry carries its volume.
        /// </summary>
        public Task<ChildrenResponse> GetQuickAccess()
        {
            return CallAsync<ChildrenResponse>(new BaseRequest("/folders/{id}/children").Path("id", "quick_access"));
        }

        /// <summary>
        /// Every project of the user; each entry carries its volume.
        /// </summary>
        public Task<ChildrenResponse> GetAllProjects()
        {
            return CallAsync<ChildrenResponse>(new BaseRequest("/folders/{id}/children").Path("id", ProjectListId));
        }

        public string GetGroupIconUrl(string groupId)
        {
            return new Uri(cliCnf.BaseUrl, "groups/" + Utenc.UrlEncode(groupId) + "/icon").ToString();
        }

        /// <summary>
        /// The picture of an avatar or group-icon URL; one the service does not have fails, so
        /// that AvatarResolver leaves the placeholder.
        /// </summary>
        public async Task<Bitmap> GetAvatarAsync(string url)
        {
            return await CallImageAsync(new BaseRequest(url)) ?? throw new FileNotFoundException("No picture", url);
        }

        /// <summary>
        /// The user's My folder, then a mount for each of the user's volumes.
        /// </summary>
        public IEnumerable<MivotoMount> GetMountListFrom(UserEntry user)
        {
            var home = new MivotoMount
            {
                Mivoto = this,
                Name = user.login,
                Disp = user.login,
                RootFFID = MyFolderId,
                UncHost = Host,
                UserEntry = user,
                MountInfo = new MountInfo { IsHome = true, Name = user.login },
            };
            return new[] { home }.Concat(MountsOf(user, user.volumes?.entries)).ToArray();
        }

        public IEnumerable<MivotoMount> GetMountListFrom(Volume[] volumes)
        {
            return MountsOf(Me, volumes);
        }

        public IEnumerable<MivotoMount> GetMountList()
        {
            return GetMountListFrom(Me);
        }

        private MivotoMount[] MountsOf(UserEntry user, Volume[] volumes)
        {
            return (volumes ?? new Volume[0]).Select(volume => new MivotoMount
            {
                Mivoto = this,
                Name = user.login,
                Project = volume.name,
                Disp = volume.name,
                RootFFID = volume.item_id,
                UncHost = Host,
                UserEntry = user,
                VolumeEntry = volume,
                MountInfo = new MountInfo
                {
                    IsProject = true,
                    Name = volume.name_without_prefix ?? volume.name,
                    hide_user_name = volume.hide_user_name,
                    Permissions = volume.my_permissions,
                },
            }).ToArray();
        }

        /// <summary>
        /// The mount of the same user and volume that is up, or null.
        /// </summary>
        public MivotoMount FindMountedMountOf(MivotoMount mount)
        {
            lock (mounted)
                return mounted.FirstOrDefault(one => one.MountKey == mount.MountKey);
        }

        /// <summary>
        /// The space the drives used is the volumes' size now; SpaceUpdated tells the windows.
        /// </summary>
        public void UpdateVolumeSpace()
        {
            lock (mounted)
                foreach (var mount in mounted.Where(one => one.VolumeEntry != null))
                    mount.VolumeEntry.vol_size = mount.SpaceUsed;
            Raise(mountUi, () => SpaceUpdated?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>
        /// Mounts in the background: the AFP login to the team's AFP server (afps_url) with the
        /// user's password, the volume (the project's, or the user's own under the login), then the
        /// drive on the first free letter from the mount's LetterNum on, and its shell entry
        /// (Dokannp3Remote). MountProgress tells the start and the end (with the error, if any);
        /// mount.MountDone is raised once the drive is up. A mount already up is only reported done.
        /// </summary>
        public MountStatus MountIt(MivotoMount mount)
        {
            var ui = mountUi = SynchronizationContext.Current;
            if (FindMountedMountOf(mount) is MivotoMount up)
            {
                Raise(ui, () => MountDone(mount.MountDone, up));
                return MountStatus.Done;
            }
            Raise(ui, () => MountProgress?.Invoke(this, new MountProgressEventArgs { Wip = true }));
            mount.abortEvent.Reset();
            Task.Run(() =>
            {
                AFPDriver afp = null;
                try
                {
                    var at = new Uri(Enterprise.afps_url);
                    afp = new AFPDriver(airbrake).WithUrl(at).WithU(Login).WithP(connPassword).WithRoot("/" + mount.Disp);
                    afp.Secure = at.Scheme == "afps";
                    afp.Connect();
                    // A volume without a limit (or size) has its AFP volume's.
                    var limit = mount.VolumeEntry != null ? mount.VolumeEntry.vol_size_limit : mount.UserEntry.space_amount;
                    var used = mount.VolumeEntry != null ? mount.VolumeEntry.vol_size : mount.UserEntry.space_used;
                    var stat = limit == null || used == null ? afp.QueryVolStat() : null;
                    mount.SpaceAmount = limit ?? (long)stat.BytesTotal;
                    mount.SpaceUsed = used ?? (long)(stat.BytesTotal - stat.BytesFree);

                    var settings = Enterprise.settings;
                    var noShareLink = !(settings?.share_link?.enabled == true && settings.share_link.create_share_link);
                    var dokan = new DokanDriver(airbrake)
                    {
                        FS = afp,
                        QQ = mount,
                        CQ = mount,
                        LetterNum = FreeLetterFrom(mount.LetterNum),
                        IsReadOnly = !mount.MountInfo.GetPermissionsOrDefault().canUpload,
                        UncPath = @"\" + mount.UncHost + @"\" + mount.UncShare,
                    };
                    dokan.OnStopped += (s, e) =>
                    {
                        lock (mounted)
                            mounted.Remove(mount);
                        afp.Disconnect();
                    };
                    var endPoint = endPointServer.EndPoint;
                    mount.Helper = dokannp3Remote.helper ?? Helper4MacServer2.Dummy.instance;
                    mount.DokanDrv = dokan;
                    dokan.Start(mount.abortEvent);
                    lock (mounted)
                        mounted.Add(mount);
                    dokannp3Remote.Add(dokan.MountPoint, endPoint, mount.UncHost, mount.UncShare,
                        IsVisitor && settings?.visitor?.ban_item_mail == true, noShareLink, noShareLink);
                    Raise(ui, () => MountDone(mount.MountDone, mount));
                }
                catch (Exception e)
                {
                    Log.Warn(e, "Mount failure");
                    afp?.Disconnect();
                    Raise(ui, () => MountProgress?.Invoke(this, new MountProgressEventArgs { Error = e }));
                }
            });
            return MountStatus.Inprogress;
        }

        /// <summary>
        /// The first letter from letterNum on that none of this client's drives holds (Windows
        /// lists them as drives in use; Mono lists no drive letters).
        /// </summary>
        private int FreeLetterFrom(int letterNum)
        {
            lock (mounted)
                while (mounted.Any(one => one.DokanDrv.MountPoint[0] - 'A' == letterNum))
                    letterNum++;
            return letterNum;
        }

        /// <summary>
        /// The drive is up: the caller's done handler (opening Explorer, which a system without it
        /// cannot: that is only logged), then the final report.
        /// </summary>
        private void MountDone(EventHandler<MountDoneEventArgs> onMountDone, MivotoMount mount)
        {
            try
            {
                onMountDone?.Invoke(this, new MountDoneEventArgs { Mount = mount });
            }
            catch (Exception e)
            {
                Log.Warn(e, "MountDone handler failure");
            }
            MountProgress?.Invoke(this, new MountProgressEventArgs());
        }
    }
}
