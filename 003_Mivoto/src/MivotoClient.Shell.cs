using System;
using System.Diagnostics;
using Autofac;
using LibShellActionShared;
using Mivoto.Forms;
using Mivoto.Storm;
using Mivoto.ThumbnailUt;
using Mivoto.Util.ShellSpec;
using MivotoShlExt;
using NLog;

namespace Mivoto
{
    /// <summary>
    /// The shell menu's verbs on the selected paths, named as 008's features name them (WCF,
    /// LocalService) or as the shell extension's rows do (MivotoEndPointServer): each opens its
    /// screen. Called on the UI thread.
    /// </summary>
    public partial class MivotoClient
    {
        private static readonly Logger ShellLog = LogManager.GetLogger("ShellMenu");

        public void InvokeShellMenu(ShellMenuEventArgs e)
        {
            var files = e.Files ?? new string[0];
            ShellLog.Info("{0}: {1}", e.What, string.Join(" | ", files));
            if (Is(e, MivotoFeatures.FileBin, MivotoFeatureVerbs.FileSend))
            {
                var form = container.Resolve<FileSendForm>();
                form.SetRemoteFiles(files);
                form.UpdateFiles(false);
                form.Show();
            }
            else if (Is(e, MivotoFeatures.DirectFileBin, MivotoFeatureVerbs.FileLocalSend))
            {
                // The team may ban its visitors from sending (the drives offer them no sending either).
                if (IsVisitor && Enterprise.settings?.visitor?.ban_item_mail == true)
                {
                    container.Resolve<NoDirectFileBinForm>().Show();
                    return;
                }
                var form = container.Resolve<FileSendForm>();
                form.SetLocalFiles(files);
                form.UpdateFiles(true);
                form.Show();
            }
            else if (Is(e, MivotoFeatures.FileLink, MivotoFeatureVerbs.FileLink))
            {
                var form = container.Resolve<FileLinkForm>();
                form.Files = files;
                form.ThumbnailCache = container.Resolve<ThumbnailResolver>();
                form.Show();
            }
            else if (Is(e, MivotoFeatures.Metadata, MivotoFeatureVerbs.Metadata))
            {
                var form = container.Resolve<MetadataForm>();
                form.Files = files;
                form.Show();
            }
            else if (Is(e, MivotoFeatures.Upload, MivotoFeatureVerbs.ResumeUpload) || e.What == MivotoFeatureVerbs.StormUpload)
            {
                // The user picks the folder to upload to; the uploader takes them there.
                new StormLocalUploaderForm(container, this, files, airbrake,
                    folderId => _ = container.Resolve<StormUiAction>().ResumeUploadAsync(files, folderId)).Show();
            }
            else if (Is(e, MivotoFeatures.Web, MivotoFeatureVerbs.FileWeb) && files.Length == 1)
            {
                var id = container.Resolve<IGetMivotoObjectInfo>().GetMivotoObjectInfo(files[0])?.Id;
                if (id == null)
                    return;
                try
                {
                    Process.Start(WebUrl("/f/" + id));
                }
                catch (Exception ex)
                {
                    ShellLog.Warn(ex, "Open browser failure");
                }
            }
        }

        private static bool Is(ShellMenuEventArgs e, MivotoFeature feature, string verb) => e.What == feature.Method || e.What == verb;
    }
}
