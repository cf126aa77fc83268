/*
 * Input for sending items by mail. It says what to send (server item IDs or local file paths), to
 * whom (an array of Destination), and sets the title, message, download password, expiry and
 * behavior flags. Destination and the outer request are both plain holders whose With methods set
 * one property and return the same instance, so a request is built in one chained expression. No
 * method checks or clones its input, and arrays are stored as passed, so changing the caller's
 * array later changes the request. ItemMailResponse adds nothing to JsonResponse.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Libms2
{
    /// <summary>
    /// 送信リクエスト
    /// </summary>
    public class ItemMailRequest
    {
        /// <summary>
        /// One recipient entry, with its own download permission, optional download limit,
        /// identifier and language.
        /// </summary>
        public class Destination
        {
            public string Id { get; set; }
            public string EMail { get; set; }
            public bool Downloadable { get; set; }
            /// <summary>
            /// Nullable, so an unset limit stays distinct from any number, including 0.
            /// </summary>
            public int? DownloadLimit { get; set; }

            // createforCompatibilityRecipientHash 後のレスポンスに対応
            public string Identifier { get; set; }

            // STORM-2463 受信者の lang
            public string Lang { get; set; }

            /// <summary>
            /// A chainable setter, like every With method in both classes.
            /// </summary>
            public Destination WithId(string Id)
            {
                this.Id = Id;
                return this;
            }

            /// <summary>
            /// 送信先のメールアドレス
            /// </summary>
            public Destination WithEMail(string EMail)
            {
                this.EMail = EMail;
                return this;
            }

            /// <summary>
            /// ダウンロード可能にするか
            /// </summary>
            public Destination WithDownloadable(bool Downloadable)
            {
                this.Downloadable = Downloadable;
                return this;
            }

            /// <summary>
            /// ダウンロード回数制限値
            /// </summary>
            public Destination WithDownloadLimit(int? DownloadLimit)
            {
                this.DownloadLimit = DownloadLimit;
                return this;
            }

            /// <summary>
            /// createforCompatibilityRecipientHash 後のレスポンスに対応
            /// </summary>
            public Destination WithIdentifier(string Identifier)
            {
                this.Identifier = Identifier;
                return this;
            }

            /// <summary>
            /// STORM-2463 受信者の lang
            /// </summary>
            public Destination WithLang(string lang)
            {
                Lang = lang;
                return this;
            }
        }

        /// <summary>
        /// サーバーがつけた添付ファイルID
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// ダウンロード用パスワード：ない場合は null
        /// </summary>
        public string Pass { get; set; }
        /// <summary>
        /// 期限：デフォルト値を使用する場合は null
        /// </summary>
        public DateTime? ExpiresAt { get; set; }
        /// <summary>
        /// メッセージ本文（Base64でエンコード）：本文がない場合は null
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// Has no doc comment, unlike its neighbors; WithItemIDs stores the given array reference,
        /// and null is accepted.
        /// </summary>
        public string[] ItemIDs { get; set; }
        /// <summary>
        /// FileClientが使われる場合
        /// </summary>
        public string[] LocalFiles { get; set; }
        /// <summary>
        /// 送信先の配列：送信先がない場合はAPIエラー
        /// </summary>
        public Destination[] Destinations { get; set; }
        /// <summary>
        /// メールのサブジェクト
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// These flags are false until set through their With methods; the meaning of IsLocalSend
        /// is documented on WithIsLocalSend.
        /// </summary>
        public bool IsLocalSend { get; set; }
        public bool IsAsync { get; set; }
        public bool Notify { get; set; }
        public bool ShareLink { get; set; }

        public bool AutoSend { get; set; }

        /// <summary>
        /// ダウンロード用パスワード
        /// </summary>
        public ItemMailRequest WithPass(string Pass)
        {
            this.Pass = Pass;
            return this;
        }

        /// <summary>
        /// 期限
        /// </summary>
        public ItemMailRequest WithExpiresAt(DateTime? ExpiresAt)
        {
            this.ExpiresAt = ExpiresAt;
            return this;
        }

        /// <summary>
        /// メッセージ本文
        /// </summary>
        public ItemMailRequest WithMessage(string Message)
        {
            this.Message = Message;
            return this;
        }

        /// <summary>
        /// Stores the array itself, so later edits by the caller show through.
        /// </summary>
        public ItemMailRequest WithItemIDs(string[] ItemIDs)
        {
            this.ItemIDs = ItemIDs;
            return this;
        }

        /// <summary>
        /// 送信先の配列
        /// </summary>
        public ItemMailRequest WithDestinations(Destination[] Destinations)
        {
            this.Destinations = Destinations;
            return this;
        }

        /// <summary>
        /// Stores the path array as passed; nothing checks that the files exist.
        /// </summary>
        public ItemMailRequest WithLocalFiles(string[] LocalFiles)
        {
            this.LocalFiles = LocalFiles;
            return this;
        }


        /// <summary>
        /// プレビューページ経由にして送信するかどうか TRUE:経由じゃない FALSE:経由
        /// </summary>
        public ItemMailRequest WithIsLocalSend(bool IsLocalSend)
        {
            this.IsLocalSend = IsLocalSend;
            return this;
        }

        /// <summary>
        /// Only sets the flag; nothing in this class reads it.
        /// </summary>
        public ItemMailRequest WithIsAsync(bool IsAsync)
        {
            this.IsAsync = IsAsync;
            return this;
        }

        /// <summary>
        /// メールのサブジェクト
        /// </summary>
        public ItemMailRequest WithTitle(string Title)
        {
            this.Title = Title;
            return this;
        }

        /// <summary>
        /// TRUE:未ダウンロード時に定期的に未ダウンロードメール送信.ダウンロード時にメール
        /// </summary>
        public ItemMailRequest WithNotify(bool Notify)
        {
            this.Notify = Notify;
            return this;
        }
        
        /// <summary>
        /// 共有リンクを作るかどうか
        /// </summary>
        public ItemMailRequest WithShareLink(bool ShareLink)
        {
            this.ShareLink = ShareLink;
            return this;
        }

        /// <summary>
        /// Like the other flag setters, it only records the value.
        /// </summary>
        public ItemMailRequest WithAutoSend(bool AutoSend)
        {
            this.AutoSend = AutoSend;
            return this;
        }

        /// <summary>
        /// Starts as null and has no With method, so it is set through the property directly.
        /// </summary>
        public Action<float> SendProgress { get; set; }
    }

    /// <summary>
    /// 送信レスポンス
    /// </summary>
    public class ItemMailResponse : JsonResponse
    {
    }
}
