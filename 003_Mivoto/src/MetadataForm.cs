/*
 * Loads, shows and saves the tags and typed properties of one item, named either by the single
 * local path in Files or by the search entry in Result. Load starts bwFetch, which fetches the
 * item, fills in a missing uploader name and works out viewer and read-only status on a worker
 * thread. Its completion handler builds tag buttons and, for each property, a label and editor
 * backed by a PropReference holding validate and diff closures. Save validates on the UI thread,
 * captures the tags, then bwSave sends the changes and reruns bwFetch to rebuild the form.
 * SetUIMode swaps between spinner and editor while either worker runs.
 */
using Autofac;
using Mivoto.Components;
using Mivoto.Extensions;
using Mivoto.Interfaces;
using Mivoto.ThumbnailUt;
using Mivoto.Util;
using Mivoto.Util.ShellSpec;
using Libms2;
using Libms2.Model;
using LibSync.Res;
using LiteDB;
using Newtonsoft.Json;
using Reactive.Bindings.Extensions;
using Sharpbrake.Client;
using Sharpbrake.Client.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Forms;
using UIParts;

namespace Mivoto
{
    public partial class MetadataForm : Form
    {
        /// <summary>
        /// Receives exceptions from save-time validation (Info) and from the initial save call
        /// (Warning).
        /// </summary>
        private readonly AirbrakeNotifier airbrake;
        private readonly InlineDateTimeUtils inlineDateTimeUtils;
        /// <summary>
        /// Resolves a thumbnail for search results that are files, with a success and a fallback
        /// callback.
        /// </summary>
        private readonly ThumbnailResolver thumbnailCache;
        private readonly MivotoClient client;
        private readonly IGetMivotoObjectInfo _getMivotoObjectInfo;
        private readonly IQueryProjectPermissionsApi _queryProjectPermissionsApi;

        public MetadataForm(AirbrakeNotifier airbrake, InlineDateTimeUtils inlineDateTimeUtils, MivotoClient client, ThumbnailResolver thumbnailCache, IGetMivotoObjectInfo getMivotoObjectInfo, IQueryProjectPermissionsApi queryProjectPermissionsApi)
        {
            // Order is not significant here, since InitializeComponent reads none of the injected
            // services.
            _queryProjectPermissionsApi = queryProjectPermissionsApi;
            InitializeComponent();
            this.airbrake = airbrake;
            this.inlineDateTimeUtils = inlineDateTimeUtils;
            this.thumbnailCache = thumbnailCache;
            this.client = client;
            this._getMivotoObjectInfo = getMivotoObjectInfo;
            Icon = Properties.Resources.FormIco;
            // Closes the form when the client raises MivotoDisconn or RunNativeAppAuth, so the
            // editor does not stay open after either event; the subscription handles are passed to
            // autoDisposer.
            autoDisposer.Add(Observable.FromEventPattern(h => client.MivotoDisconn += h, h => client.MivotoDisconn -= h).Subscribe(_ => Close()));
            // RunNativeAppAuth is not hooked up with the EventHandler that FromEventPattern
            // supplies, so the handler's Invoke method group is converted to the event's own
            // delegate type when adding and removing.
            autoDisposer.Add(Observable.FromEventPattern(h => client.RunNativeAppAuth += h.Invoke, h => client.RunNativeAppAuth -= h.Invoke).Subscribe(_ => Close()));
        }

        /// <summary>
        /// Closes the form, with the same effect as the MivotoDisconn subscription made in the
        /// constructor.
        /// </summary>
        private void jc_MivotoDisconn(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// One entry per property editor, rebuilt on every fetch completion; bSave_Click validates
        /// through it and bwSave_DoWork diffs through it, so both must see the same list.
        /// </summary>
        private List<PropReference> propRefs = new List<PropReference>();
        /// <summary>
        /// Tag snapshot taken right after the buttons are rebuilt; bwSave compares it with
        /// tagsAfterChanges to decide whether to patch.
        /// </summary>
        private string[] tagsBeforeChanges = new string[0];
        private string[] tagsAfterChanges = new string[0];
        /// <summary>
        /// Label/editor pairs in display order, repositioned by ArrangeLines on fetch and on
        /// resize.
        /// </summary>
        private List<Line> lines = new List<Line>();

        /// <summary>
        /// Carries bwFetch's output from DoWork to RunWorkerCompleted through e.Result. ReadOnly is
        /// true whenever IsViewer is, and may also be true for a viewer-independent reason such as
        /// the home folder.
        /// </summary>
        public class FetchResult
        {
            public Item Item { get; internal set; }

            public bool IsViewer { get; internal set; }

            public bool ReadOnly { get; internal set; }

            public FetchResult()
            {
            }
        }

        /// <summary>
        /// curVal is null when the item had no value for the property. newVal starts with only
        /// property_id and is filled by validateAndSetNewVal, which must run before
        /// compareCurAndNew, or the diff sees an empty new value.
        /// </summary>
        private class PropReference
        {
            public Property prop;
            public PropertyValue curVal;
            public PropertyValue newVal;
            public Control editor;
            public Action validateAndSetNewVal;
            public Func<PropAction> compareCurAndNew;
        }

        /// <summary>
        /// One row of the property panel: the name label on the left and the editor on the right.
        /// </summary>
        private class Line
        {
            public Control left;
            public Control right;
        }

        /// <summary>
        /// Result of a property diff, mapped in bwSave_DoWork to AddProp, UpdateProp, DeleteProp or
        /// no call.
        /// </summary>
        private enum PropAction
        {
            None,
            Add,
            Update,
            Delete
        }

        /// <summary>
        /// Editor shows pMetadata; Working hides it and shows the pbWorking spinner.
        /// </summary>
        private enum UIMode
        {
            Editor,
            Working
        }

        /// <summary>フォームが対象とするファイルまたはフォルダのパス。</summary>
        public string[] Files { get; set; }

        /// <summary>アイテムの検索結果。</summary>
        public Libms2.Model.Search.ResultEntry Result { get; set; }

        /// <summary>
        /// Non-null only when Files has exactly one entry. With two paths or none, the form falls
        /// back to Result; if Result is also null, Load returns early and both workers throw.
        /// </summary>
        private string targetFileOrFolderPath { get => Files != null && Files.Length == 1 ? Files[0] : null; }

        /// <summary>
        /// Each limit serves both as the TextBox MaxLength and as the bound checked again at save
        /// time.
        /// </summary>
        private const int STR_MAXLEN = 50;
        private const int TEXT_MAXLEN = 500;

        private void MetadataForm_Load(object sender, EventArgs e)
        {
            // With no target, nothing is fetched and the form stays in its designer state.
            if (targetFileOrFolderPath == null && Result == null)
            {
                return;
            }
            AnalyticsShim.TrackEvent("Open metadata");

            // The fetch starts before the header is set up, so the network work overlaps the icon
            // and title setup below.
            bwFetch.RunWorkerAsync();
            SetUIMode(UIMode.Working);

            #region 見栄えを初期化

            if (targetFileOrFolderPath != null)
            {
                pbFileicon.Image = UtSHIL.GetImage(targetFileOrFolderPath, UtSHIL.SHIL.ExtraLarge);
                lFilename.Text = Path.GetFileName(targetFileOrFolderPath ?? "");
            }
            else
            {
                lFilename.Text = Result.name;
                if (Result.IsFolder)
                {
                    pbFileicon.Image = Properties.Resources.folder_large;
                }
                else
                {
                    // On success the resolved picture is shown; on failure the generic large file
                    // icon stays.
                    thumbnailCache.Resolve(client, Result.id, (state, ex) =>
                    {
                        pbFileicon.Image = ex.Pic;
                    }, state =>
                    {
                        pbFileicon.Image = Properties.Resources.file_large;
                    });
                }
            }
            // Enlarges the title font by 5 points; bTagTemplate's bold font is copied later into
            // each tag button.
            lFilename.Font = new Font(lFilename.Font.FontFamily, lFilename.Font.Size + 5F);
            bTagTemplate.Font = new Font(bTagTemplate.Font, FontStyle.Bold);

            if (targetFileOrFolderPath != null)
            {
                var target = _getMivotoObjectInfo.GetMivotoObjectInfo(targetFileOrFolderPath);
                // Home and project items have no editable properties: the property section is
                // hidden and the form is shortened to end just below the lProp position.
                if (target.IsHome || target.IsProject)
                {
                    lProp.Hide();
                    panelProps.Hide();
                    // Window height equals the frame overhead (Height - ClientSize.Height) plus
                    // lProp.Top plus one button height. For example, Height 600, ClientSize.Height
                    // 561, lProp.Top 200 and bSave.Height 30 give 39 + 200 + 30 = 269.
                    MinimumSize = new Size(MinimumSize.Width, Height - ClientSize.Height + lProp.Top + bSave.Height);
                    Height = MinimumSize.Height;

                    if (target.IsProject)
                    {
                        // A home folder is also a project here and shows the home icon with the
                        // localized My Folder title; other projects show the project icon and
                        // folder name.
                        if (target.IsHome)
                        {
                            pbFileicon.Image = Properties.Resources.home;
                            lFilename.Text = strings.MyFolder.Trim();
                        }
                        else
                        {
                            pbFileicon.Image = Properties.Resources.project;
                            lFilename.Text = Path.GetFileName(target.FilePath);
                        }
                    }
                }
            }
            else if (Result.IsBelongsToMyFolderOrDescendant)
            {
                if (Result.IsMyFolder)
                {
                    pbFileicon.Image = Properties.Resources.home;
                    lFilename.Text = strings.MyFolder.Trim();
                }
                lProp.Hide();
                panelProps.Hide();
                MinimumSize = new Size(MinimumSize.Width, Height - ClientSize.Height + lProp.Top + bSave.Height);
                Height = MinimumSize.Height;
            }
            else if (Result.IsProjectFolder)
            {
                pbFileicon.Image = Properties.Resources.project;
                lFilename.Text = Result.name;
            }

            // Fills the {fileName} placeholder in the caption with whatever title the branches
            // above settled on.
            Text = Text.Replace("{fileName}", lFilename.Text);

            #endregion
        }

        private void SetUIMode(UIMode uiMode)
        {
            switch (uiMode)
            {
                case UIMode.Editor:
                    pbWorking.Hide();
                    pMetadata.Show();
                    break;

                case UIMode.Working:
                    pMetadata.Hide();
                    pbWorking.Show();
                    break;
            }
        }

        /// <summary>
        /// Runs on a worker thread, and any exception thrown here reaches RunWorkerCompleted as
        /// e.Error. For a local path it requires the file or folder to exist on disk and takes the
        /// id from the object info; for a search result it takes the id and folder flag from
        /// Result.
        /// </summary>
        private void bwFetch_DoWork(object sender, DoWorkEventArgs e)
        {
            if (targetFileOrFolderPath == null && Result == null)
            {
                throw new ArgumentException();
            }

            if (targetFileOrFolderPath != null)
            {
                // These fields are shared with bwSave_DoWork, which sets them again before using
                // them.
                isAFile = File.Exists(targetFileOrFolderPath);
                isADir = Directory.Exists(targetFileOrFolderPath);
                if (!isAFile && !isADir)
                {
                    throw new FileNotFoundException();
                }

                // アイテム情報取得
                var item = client.GetFileInfo2(isADir, _getMivotoObjectInfo.GetMivotoObjectInfo(targetFileOrFolderPath)?.Id);
                // When the item names an uploader id but no name, one extra GetUser2 call fills in
                // the name fields, so the creator label and details text have a name to show.
                if (item.getUploaderId() != null && item.getUploaderName() == null)
                {
                    var user = client.GetUser2(item.getUploaderId());
                    item.uploader.name = user.name;
                    item.uploader.first_name = user.first_name;
                    item.uploader.family_name = user.family_name;
                }

                // 閲覧権限
                var target = _getMivotoObjectInfo.GetMivotoObjectInfo(targetFileOrFolderPath);
                // Blocks this worker thread on the async permission query; the user counts as a
                // viewer when canEditMetadata is false.
                var isViewer = !_queryProjectPermissionsApi.QueryProjectPermissionsAsync(target.IsDir, target.Id).Result.canEditMetadata;

                // Home and project folders are read-only even for users who can edit metadata.
                e.Result = new FetchResult
                {
                    Item = item,
                    IsViewer = isViewer,
                    ReadOnly = isViewer || target.IsHome || target.IsProject,
                };
            }
            else
            {
                isAFile = !Result.IsFolder;
                isADir = Result.IsFolder;
                if (!isAFile && !isADir)
                {
                    throw new FileNotFoundException();
                }

                // アイテム情報取得
                var item = client.GetFileInfo2(isADir, Result.id);
                if (item.getUploaderId() != null && item.getUploaderName() == null)
                {
                    var user = client.GetUser2(item.getUploaderId());
                    item.uploader.name = user.name;
                    item.uploader.first_name = user.first_name;
                    item.uploader.family_name = user.family_name;
                }

                // 閲覧権限
                var isViewer = !Result.GetFirstVolumePermissionsOrDefault().canEditMetadata;

                e.Result = new FetchResult
                {
                    Item = item,
                    IsViewer = isViewer,
                    ReadOnly = isViewer || Result.IsMyFolder
                };
            }
        }

        /// <summary>
        /// Runs on the UI thread. The spinner is removed first, so the editor is shown even when
        /// the fetch failed.
        /// </summary>
        private void bwFetch_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            SetUIMode(UIMode.Editor);

            if (e.Error == null)
            {
                var result = (FetchResult)e.Result;
                var item = result.Item;

                #region 詳細

                // Keys are localized row titles and values are display objects; rows exist only
                // when item.extra is present, so bDetail is disabled when extra is null.
                var details = new Dictionary<string, object>();
                var extra = item.extra;
                if (extra != null)
                {
                    details[strings.item_info_cell_title_uploader] = item.getUploaderName();
                    // Combines relative text with an absolute date, e.g. "3 days ago (2020-01-02)"
                    // style output.
                    details[strings.item_info_cell_title_modifiedAt] = String.Format("{0} ({1:yyyy-MM-dd})",
                        RelativeDateTimeFormatter.format(item.modified_at ?? ""),
                        inlineDateTimeUtils.ParseDateTime(item.modified_at)
                    );
                    details[strings.item_info_cell_title_size] = GoodNumber.Format(item.size);
                    if (extra.page_count != null) details[strings.item_info_cell_title_page_count] = extra.page_count;
                    if (extra.pdf_version != null) details[strings.item_info_cell_title_pdf_version] = extra.pdf_version;
                    if (extra.width != null && extra.height != null) details[strings.item_info_cell_title_resolution] = String.Format("{0} x {1}", extra.width, extra.height);
                    if (extra.duration != null)
                    {
                        // Minutes are not wrapped into hours: 125 seconds gives "2:05", and 3725
                        // seconds gives "62:05".
                        var dur = TimeSpan.FromSeconds((double)extra.duration);
                        details[strings.item_info_cell_title_duration] = String.Format("{0:0}:{1:00}", (int)dur.TotalMinutes, dur.Seconds);
                    }
                }
                bDetail.Enabled = details.Count > 0;
                // The joined text is stored in the button's Tag and shown by bDetail_Click, one
                // "title：value" line per entry.
                bDetail.Tag = String.Join("\r\n", details.Select(kv => kv.Key + "：" + kv.Value?.ToString()));

                #endregion

                #region タグ

                ClearUITags();
                // AddToUITags drops tags equal to an earlier one ignoring case, so server tags
                // differing only by case appear once.
                AddToUITags(item.tags.Select(tag => tag.word).ToArray());
                var isViewer = result.IsViewer;
                var readOnly = result.ReadOnly;
                tbNewTag.Visible = !readOnly;
                // Read by bTag_Click so that clicking a tag cannot remove it in read-only mode.
                tagsReadonly = readOnly;
                lAsViewer.Visible = isViewer;
                // In read-only mode bClose takes bSave's place and lTagsReadOnly takes lTags'
                // place, since the visibility flags below show exactly one of each pair.
                bClose.Location = bSave.Location;
                lTagsReadOnly.Location = lTags.Location;
                lTags.Visible = !readOnly;
                lTagsReadOnly.Visible = readOnly;
                bCancel.Visible = !readOnly;
                bSave.Visible = !readOnly;
                bClose.Visible = readOnly;
                // Taken from the rebuilt buttons rather than item.tags, so the comparison in
                // bwSave uses the same case-deduplicated list the user edits.
                tagsBeforeChanges = GetTags();

                #endregion

                #region プロパティ

                // Copied with ToArray first, because disposing a child removes it from
                // panelProps.Controls during the loop; this clears editors left from an earlier
                // fetch, such as the one rerun after a save.
                foreach (var ctl in panelProps.Controls.OfType<Control>().ToArray())
                {
                    ctl.Dispose();
                }
                lines.Clear();
                propRefs.Clear();

                foreach (var prop in item.properties)
                {
                    var line = new Line();

                    // 項目名

                    var left = new Label();
                    left.Text = prop.name;
                    left.Margin = new System.Windows.Forms.Padding(5, 5, 5, 5);
                    left.Dock = System.Windows.Forms.DockStyle.None;
                    left.AutoEllipsis = true;
                    left.TextAlign = ContentAlignment.MiddleRight;
                    line.left = left;

                    // 値

                    // 現在の値
                    var curPropVal = item.property_values.Where(onePropVal => onePropVal.property_id == prop.id).FirstOrDefault();
                    // Holds only property_id until the PropReference's validate closure writes the
                    // typed value.
                    var newPropVal = new PropertyValue()
                    {
                        property_id = prop.id
                    };

                    if (prop.isString())
                    {
                        var rt = new TextBox();
                        // Values are stored with LF and shown with CRLF, so a multi-line TextBox
                        // renders line breaks; ToLf reverses this on save.
                        if (curPropVal != null) rt.Text = ToCrlf(curPropVal.string_value);
                        rt.MaxLength = STR_MAXLEN;
                        rt.Width = bTagTemplate.Width;
                        rt.Enabled = !readOnly;
                        line.right = rt;
                        propRefs.Add(new PropReference()
                        {
                            prop = prop,
                            curVal = curPropVal,
                            newVal = newPropVal,
                            editor = rt,
                            validateAndSetNewVal = () =>
                            {
                                // MaxLength limits typing only, not text assigned from the server,
                                // so the length is checked again here; the check counts each CRLF
                                // as two characters.
                                if (rt.TextLength > STR_MAXLEN)
                                {
                                    throw new ArgumentOutOfRangeException(strings.ErrTooLong);
                                }

                                // Rejected input throws, and bSave_Click turns the message into an
                                // errorProvider error on this editor.
                                if (UnicodeChecker.Has4BytesCode(rt.Text))
                                {
                                    throw new ArgumentException(strings.ErrNo4BytesCode);
                                }

                                newPropVal.string_value = ToLf(rt.Text);
                            },
                            compareCurAndNew = () =>
                            {
                                // Null and empty are treated alike: no old value and "" gives
                                // None, "x" to "" gives Delete, "x" to "y" gives Update, and no
                                // old value to "y" gives Add.
                                if (curPropVal == null)
                                {
                                    return (newPropVal.string_value ?? "").Length > 0 ? PropAction.Add : PropAction.None;
                                }
                                else if ((curPropVal.string_value ?? "") == (newPropVal.string_value ?? ""))
                                {
                                    return PropAction.None;
                                }
                                else
                                {
                                    return (newPropVal.string_value ?? "").Length == 0 ? PropAction.Delete : PropAction.Update;
                                }
                            }
                        });
                    }
                    else if (prop.isText())
                    {
                        var rt = new TextBox();
                        rt.Multiline = true;
                        rt.AcceptsReturn = true;
                        rt.ScrollBars = ScrollBars.Vertical;
                        rt.WordWrap = true;
                        rt.MaxLength = TEXT_MAXLEN;
                        if (curPropVal != null) rt.Text = ToCrlf(curPropVal.text_value);
                        // Five times the default single-line height of the text box.
                        rt.Height = rt.Height * 5;
                        rt.Width = bTagTemplate.Width;
                        rt.Enabled = !readOnly;
                        line.right = rt;
                        propRefs.Add(new PropReference()
                        {
                            prop = prop,
                            curVal = curPropVal,
                            newVal = newPropVal,
                            editor = rt,
                            validateAndSetNewVal = () =>
                            {
                                if (rt.TextLength > TEXT_MAXLEN)
                                {
                                    throw new ArgumentOutOfRangeException(strings.ErrTooLong);
                                }

                                if (UnicodeChecker.Has4BytesCode(rt.Text))
                                {
                                    throw new ArgumentException(strings.ErrNo4BytesCode);
                                }

                                // Same rules as the string editor, with the larger TEXT_MAXLEN
                                // limit and text_value in place of string_value.
                                newPropVal.text_value = ToLf(rt.Text);
                            },
                            compareCurAndNew = () =>
                            {
                                if (curPropVal == null)
                                {
                                    return (newPropVal.text_value ?? "").Length > 0 ? PropAction.Add : PropAction.None;
                                }
                                else if ((curPropVal.text_value ?? "") == (newPropVal.text_value ?? ""))
                                {
                                    return PropAction.None;
                                }
                                else
                                {
                                    return (newPropVal.text_value ?? "").Length == 0 ? PropAction.Delete : PropAction.Update;
                                }
                            }
                        });
                    }
                    else if (prop.isInteger())
                    {
                        var rt = new TextBox();
                        if (curPropVal != null)
                        {
                            if (curPropVal.integer_value.HasValue)
                            {
                                rt.Text = curPropVal.integer_value.Value.ToString();
                            }
                            else
                            {
                                rt.Text = "";
                            }
                        }
                        rt.Width = bTagTemplate.Width;
                        rt.Enabled = !readOnly;
                        line.right = rt;
                        propRefs.Add(new PropReference()
                        {
                            prop = prop,
                            curVal = curPropVal,
                            newVal = newPropVal,
                            editor = rt,
                            validateAndSetNewVal = () =>
                            {
                                // An empty box means no value, which diffs to Delete or None,
                                // never to an error.
                                if (rt.Text.Length == 0)
                                {
                                    newPropVal.integer_value = null;
                                }
                                else
                                {
                                    int parsed;
                                    if (int.TryParse(rt.Text, out parsed))
                                    {
                                        // Allows at most nine digits either way: "1000000000"
                                        // parses as an int but is out of range, and "abc" does not
                                        // parse, so both throw Enter9DigitsOrLess.
                                        if (-999999999 <= parsed && parsed <= 999999999)
                                        {
                                            newPropVal.integer_value = parsed;
                                            return;
                                        }
                                    }
                                    throw new ArgumentException(strings.Enter9DigitsOrLess);
                                }
                            },
                            compareCurAndNew = () =>
                            {
                                if (curPropVal == null)
                                {
                                    return newPropVal.integer_value.HasValue ? PropAction.Add : PropAction.None;
                                }
                                else
                                {
                                    // Any difference gives Update if a new value exists, else
                                    // Delete; for example 5 to empty compares as 1 and yields
                                    // Delete.
                                    return CompareNullableValue(curPropVal.integer_value, newPropVal.integer_value) != 0 ? (newPropVal.integer_value.HasValue ? PropAction.Update : PropAction.Delete) : PropAction.None;
                                }
                            }
                        });
                    }
                    else if (prop.isDate())
                    {
                        var rt = new DateTextBox();
                        if (curPropVal != null)
                        {
                            var date_value = curPropVal.date_value;
                            if (date_value.HasValue)
                            {
                                // Shown as yyyy-MM-dd and parsed back with DateTime.TryParse when
                                // saving.
                                rt.Text = date_value.Value.ToString("yyyy-MM-dd");
                            }
                        }
                        rt.Width = bTagTemplate.Width;
                        rt.Enabled = !readOnly;
                        // ReadOnly blocks typing into the box, while Enabled still follows the
                        // form's read-only state.
                        rt.ReadOnly = true;
                        line.right = rt;
                        propRefs.Add(new PropReference()
                        {
                            prop = prop,
                            curVal = curPropVal,
                            newVal = newPropVal,
                            editor = rt,
                            validateAndSetNewVal = () =>
                            {
                                if (rt.Text.Length == 0)
                                {
                                    newPropVal.date_value = null;
                                }
                                else
                                {
                                    DateTime parsed;
                                    if (DateTime.TryParse(rt.Text, out parsed))
                                    {
                                        newPropVal.date_value = parsed;
                                        return;
                                    }
                                    throw new ArgumentException(strings.ErrNeedValidDate);
                                }
                            },
                            compareCurAndNew = () =>
                            {
                                if (curPropVal == null)
                                {
                                    return newPropVal.date_value.HasValue ? PropAction.Add : PropAction.None;
                                }
                                else
                                {
                                    return CompareNullableValue(curPropVal.date_value, newPropVal.date_value) != 0 ? (newPropVal.date_value.HasValue ? PropAction.Update : PropAction.Delete) : PropAction.None;
                                }
                            }
                        });
                    }

                    // Every property adds a line, including those whose type matches none of the
                    // branches above.
                    lines.Add(line);
                }
                // Passes true so that a cover control hides the panel while the new rows are
                // parented and placed.
                ArrangeLines(true);

                #endregion

                // Fills the {author} placeholder with the uploader name, or with empty text when
                // there is none.
                lCreator.Text = lCreator.Text.Replace("{author}", item.getUploaderName() ?? "");
            }
            else
            {
                // On a failed fetch the editor is shown without rebuilt content, together with a
                // warning.
                this.TryShowMessageBox(
                    strings.ErrFetchMetadata,
                    Text,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button1
                );
            }
        }

        /// <summary>右側のフレキシブルへの部品整列しなおし。</summary>
        private void ArrangeLines(bool wrap)
        {
            // Labels end at x = 250 and editors run from 255 to the panel width minus a scroll
            // bar, never below 0. With a client width of 600 and a 17 px scroll bar, editors end
            // at 583; a row with heights 23 and 20 sits at y = 5 with height 23, and the next row
            // starts at 33.
            const int splitter = 250;
            var rightLimit = Math.Max(0, panelProps.ClientSize.Width - SystemInformation.VerticalScrollBarWidth);
            const int margin = 5;

            var x = margin;
            var y = margin;

            // When wrap is true, a filler control docked to fill and brought to the front covers
            // the panel while children move; leaving the using block disposes it, which also
            // removes it from the panel.
            using (var ctlForRaiseLayout = new Control())
            {
                if (wrap)
                {
                    ctlForRaiseLayout.Parent = panelProps;
                    ctlForRaiseLayout.Dock = DockStyle.Fill;
                    ctlForRaiseLayout.BringToFront();
                    ctlForRaiseLayout.Update();
                }

                foreach (var line in lines)
                {
                    // The first call adds new controls to the panel; later calls leave the parent
                    // unchanged and only move them.
                    line.left.Parent = panelProps;
                    line.right.Parent = panelProps;
                    var maxHeight = Math.Max(line.left.Height, line.right.Height);
                    line.left.Bounds = Rectangle.FromLTRB(x, y, splitter, y + maxHeight);
                    line.right.Bounds = Rectangle.FromLTRB(splitter + margin, y, rightLimit, y + maxHeight);
                    y += maxHeight + margin;
                }
            }
        }

        /// <summary>
        /// null 値に寛容な比較をする。
        /// </summary>
        private int CompareNullableValue<T>(T? int1, T? int2) where T : struct
        {
            // Orders a missing value before a present one: null vs 3 gives -1, 3 vs null gives 1,
            // and null vs null gives 0. Two values are compared through IComparable<T>, which int
            // and DateTime implement.
            var r = int1.HasValue.CompareTo(int2.HasValue);
            if (r != 0)
            {
                return r;
            }
            else
            {
                return int1.HasValue ? ((IComparable<T>)int1.Value).CompareTo(int2.Value) : 0;
            }
        }

        #region タグ

        private bool tagsReadonly = false;

        /// <summary>表示されているタグ一覧を取得する。</summary>
        private string[] GetTags()
        {
            // Reads the tag names from the button Tag, not the Text, in control order, which is
            // also the order sent when tags are patched.
            return tlpTags.Controls.OfType<Button>().Select(button => button.Tag).OfType<string>().ToArray();
        }

        /// <summary>タグ一覧を取り除く。</summary>
        private void ClearUITags()
        {
            // Removes the tag buttons before a fetch rebuilds them.
            tlpTags.Controls.Clear();
        }

        /// <summary>表示されているタグ一覧に新しいタグ名を追加する。</summary>
        private void AddToUITags(params string[] tags)
        {
            foreach (var tag in tags)
            {
                // Skips a tag that equals, ignoring case, one already shown, including one added
                // earlier in this same call; for example "Foo" is skipped when "foo" exists.
                if (tlpTags.Controls.OfType<Button>().Select(control => control.Tag).OfType<string>().Any(existTag => string.Compare(existTag, tag, true) == 0))
                {
                    continue;
                }

                var bTag = new Button();
                bTag.BackColor = bTagTemplate.BackColor;
                bTag.ForeColor = bTagTemplate.ForeColor;
                bTag.Font = bTagTemplate.Font;
                bTag.Text = tag;
                bTag.Tag = tag;
                bTag.AutoSize = true;
                bTag.AutoSizeMode = AutoSizeMode.GrowAndShrink;

                bTag.Click += bTag_Click;

                // Each tag takes its own auto-sized column in row 0, so the tags line up in a
                // single row.
                var index = tlpTags.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                tlpTags.ColumnCount++;
                tlpTags.Controls.Add(bTag, index, 0);
            }
        }

        /// <summary>タグをクリックしたら削除できるようにする。</summary>
        private void bTag_Click(object sender, EventArgs e)
        {
            // Clicking a tag removes it after confirmation, unless the fetched item is read-only.
            if (tagsReadonly)
            {
                return;
            }

            var button = (Button)sender;
            if (MessageBox.Show(this, String.Format(strings.ConfirmDeleteTag, button.Text), Text, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                // Disposing removes the button from tlpTags, so GetTags and the next save no
                // longer include that tag.
                button.Dispose();
            }
        }

        #endregion

        private string ToCrlf(string text)
        {
            // Normalizes to LF before expanding, so existing CRLF does not become CR CR LF; for
            // example "a\r\nb\nc" becomes "a\r\nb\r\nc".
            return (text ?? "").Replace("\r\n", "\n").Replace("\n", "\r\n");
        }

        private string ToLf(string text)
        {
            // Turns only CRLF pairs into LF; a lone CR is left as it is.
            return (text ?? "").Replace("\r\n", "\n");
        }

        private void bCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void bSave_Click(object sender, EventArgs e)
        {
            // Order matters here: pending tag text is committed first, then every property is
            // validated, and only then are the tags captured and the save started. The first
            // failure reports to Airbrake, focuses its editor, shows the message and stops the
            // save.
            errorProvider.Clear();

            // 入力された値をPropReference.newValに反映しておく
            if (!ProceedAddNewTag())
            {
                return;
            }
            foreach (var propRef in propRefs)
            {
                try
                {
                    propRef.validateAndSetNewVal();
                }
                catch (Exception ex)
                {
                    airbrake.NotifyAsync(ex, null, Severity.Info);
                    propRef.editor.Select();
                    errorProvider.SetError(propRef.editor, ex.Message);
                    return;
                }
            }
            tagsAfterChanges = GetTags();

            // Values collected above are read by bwSave_DoWork on the worker thread; the UI stays
            // hidden behind the spinner until the save finishes.
            SetUIMode(UIMode.Working);
            bwSave.RunWorkerAsync();
        }

#pragma warning disable IDE1006 // 命名スタイル

        private void tbNewTag_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter or a comma commits the typed tag, and suppressing the key press keeps the
            // comma out of the box. Backspace on an empty box moves the last tag back into the box
            // with the caret at its end and removes that button.
            switch (e.KeyCode)
            {
                case Keys.Return:
                case Keys.Oemcomma:
                    e.Handled = e.SuppressKeyPress = true;
                    ProceedAddNewTag();
                    break;

                case Keys.Back:
                    if (tbNewTag.TextLength == 0)
                    {
                        var lastChildButton = tlpTags.Controls.OfType<Button>().LastOrDefault();
                        if (lastChildButton != null)
                        {
                            if (lastChildButton.Tag is string tagName)
                            {
                                tbNewTag.Text = tagName;
                                tbNewTag.Select(tbNewTag.TextLength, 0);
                                lastChildButton.Dispose();
                                e.Handled = e.SuppressKeyPress = true;
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns false only when the text is too long or fails the Has4BytesCode check, leaving
        /// the error on tbNewTag. Empty text is a success that adds nothing, and a valid tag is
        /// added as a button and the box is cleared.
        /// </summary>
        private bool ProceedAddNewTag()
        {
            errorProvider.SetError(tbNewTag, null);

            // Tags are limited to 191 characters, matching the ErrMaxTagLenIs191 message.
            if (tbNewTag.TextLength > 191)
            {
                errorProvider.SetError(tbNewTag, strings.ErrMaxTagLenIs191);
                return false;
            }
            if (UnicodeChecker.Has4BytesCode(tbNewTag.Text))
            {
                errorProvider.SetError(tbNewTag, strings.ErrNo4BytesCode);
                return false;
            }

            if (tbNewTag.Text.Length > 0)
            {
                AddToUITags(tbNewTag.Text);
                tbNewTag.Clear();
            }
            return true;
        }

        private void tbNewTag_Leave(object sender, EventArgs e)
        {
            // Commits the typed tag when focus leaves the box; an error is shown but does not keep
            // the focus there.
            ProceedAddNewTag();
        }

        /// <summary>
        /// Written by both workers on their background threads before any use in the same run.
        /// </summary>
        private bool isAFile, isADir;

        /// <summary>
        /// Works out the id and folder flag again in the same way as bwFetch_DoWork. A
        /// CommException from the initial GetFileInfo3 call is reported and rethrown with the
        /// localized save error, before any tag or property change is sent.
        /// </summary>
        private void bwSave_DoWork(object sender, DoWorkEventArgs e)
        {
            if (targetFileOrFolderPath == null && Result == null)
            {
                throw new ArgumentException();
            }

            var id = "";
            if (targetFileOrFolderPath != null)
            {
                isAFile = File.Exists(targetFileOrFolderPath);
                isADir = Directory.Exists(targetFileOrFolderPath);
                id = _getMivotoObjectInfo.GetMivotoObjectInfo(targetFileOrFolderPath)?.Id;
            }
            else
            {
                isAFile = !Result.IsFolder;
                isADir = Result.IsFolder;
                id = Result.id;
            }
            if (!isAFile && !isADir)
            {
                throw new FileNotFoundException();
            }
            try
            {
                client.GetFileInfo3(isADir, id, "");
            }
            catch (CommException ex)
            {
                airbrake.NotifyAsync(ex, null, Severity.Warning);
                throw new ApplicationException(strings.ErrSaveMetadata, ex);
            }

            // タグを保存する
            if (string.Join("\n", tagsBeforeChanges) != string.Join("\n", tagsAfterChanges))
            {
                client.PatchTags(isADir, id, tagsAfterChanges);
            }

            // プロパティを保存する
            foreach (var propRef in propRefs)
            {
                // Each diff uses the newVal filled during bSave_Click. Update and Delete arise
                // only when curVal exists and address the existing value by its id, while Add
                // addresses the item and property ids. An exception stops the remaining calls, and
                // the changes already sent stay applied.
                var action = propRef.compareCurAndNew();
                switch (action)
                {
                    case PropAction.Add:
                        client.AddProp(isADir, id, propRef.prop.id, propRef.newVal);
                        break;

                    case PropAction.Update:
                        client.UpdateProp(propRef.curVal.id.Value, propRef.newVal);
                        break;

                    case PropAction.Delete:
                        client.DeleteProp(propRef.curVal.id.Value);
                        break;
                }
            }
        }

        private void bwSave_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                // After a successful save the form refetches; that completion rebuilds the tags,
                // the editors and tagsBeforeChanges from the server's response.
                bwFetch.RunWorkerAsync();
            }
            else
            {
                // After a failure the editor returns with the user's entries still in place, so
                // the save can be retried.
                SetUIMode(UIMode.Editor);

                this.TryShowMessageBox(
                    strings.ErrSaveMetadata,
                    Text,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button1
                );
            }
        }

        private void bDetail_Click(object sender, EventArgs e)
        {
            // Shows the details text that the fetch stored in the button's Tag.
            MessageBox.Show(this, ((Control)sender).Tag?.ToString() ?? "", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void MetadataForm_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        private void bClose_Click(object sender, EventArgs e)
        {
            // Closes the form; in read-only mode this button stands in for bSave and bCancel.
            Close();
        }

        /// <summary>
        /// サイズ変更時に Control を移動する必要があるので実装。
        /// </summary>
        private void tlpProps_Resize(object sender, EventArgs e)
        {
            // Wired to panelProps.Resize so that editors stretch to the new width; wrap is false
            // here, so no cover control is used.
            ArrangeLines(false);
        }

        private void MetadataForm_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        private class ItemNotFoundException : FileNotFoundException
        { }
    }
}
