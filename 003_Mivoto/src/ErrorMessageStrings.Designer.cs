namespace Mivoto {
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動的に生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ErrorMessageStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ErrorMessageStrings() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Mivoto.ErrorMessageStrings", typeof(ErrorMessageStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべてのリソース検索の現在のスレッドの CurrentUICulture
        ///   プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   宛先がありません。 に類似した文字列を検索します。
        /// </summary>
        internal static string blank_destinations_error {
            get {
                return ResourceManager.GetString("blank_destinations_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ログイン用のパスワードを入力してください。 に類似した文字列を検索します。
        /// </summary>
        internal static string blank_password_error {
            get {
                return ResourceManager.GetString("blank_password_error", resourceCulture);
            }
        }

        /// <summary>
        ///   リクエストIDとパスワードの組み合わせが正しくありません。 に類似した文字列を検索します。
        /// </summary>
        internal static string device_exists_but_digest_wrong {
            get {
                return ResourceManager.GetString("device_exists_but_digest_wrong", resourceCulture);
            }
        }

        /// <summary>
        ///   指定したデバイスは認証を求めません に類似した文字列を検索します。
        /// </summary>
        internal static string DeviceRequestNotRequired {
            get {
                return ResourceManager.GetString("DeviceRequestNotRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   指定期間内に使用できる容量に対して送信したファイルサイズの合計が上回っています に類似した文字列を検索します。
        /// </summary>
        internal static string enterprise_quota_shortage_error {
            get {
                return ResourceManager.GetString("enterprise_quota_shortage_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ダウンロードの上限を指定してください に類似した文字列を検索します。
        /// </summary>
        internal static string expires_at_required_error {
            get {
                return ResourceManager.GetString("expires_at_required_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   サーバー側での送信処理が失敗しました に類似した文字列を検索します。
        /// </summary>
        internal static string FailureUnknownReason {
            get {
                return ResourceManager.GetString("FailureUnknownReason", resourceCulture);
            }
        }
        
        /// <summary>
        ///   宛先の種類が誤っています。 に類似した文字列を検索します。
        /// </summary>
        internal static string invalid_destination_type_error {
            get {
                return ResourceManager.GetString("invalid_destination_type_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   宛先の指定が誤っています。 に類似した文字列を検索します。
        /// </summary>
        internal static string invalid_destinations_error {
            get {
                return ResourceManager.GetString("invalid_destinations_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   受け取り側でのファイル削除リクエストに失敗しました に類似した文字列を検索します。
        /// </summary>
        internal static string invalid_item_ids_error {
            get {
                return ResourceManager.GetString("invalid_item_ids_error", resourceCulture);
            }
        }

        /// <summary>
        ///   ワンタイムパスワードが正しくありません。 に類似した文字列を検索します。
        /// </summary>
        internal static string invalid_onetime_token {
            get {
                return ResourceManager.GetString("invalid_onetime_token", resourceCulture);
            }
        }
        
        /// <summary>
        ///   正しいパスワードを指定してください。 に類似した文字列を検索します。
        /// </summary>
        internal static string invalid_password_error {
            get {
                return ResourceManager.GetString("invalid_password_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   指定されたアカウントとSaas情報は関連づけられていません。 に類似した文字列を検索します。
        /// </summary>
        internal static string invalid_resource_owner {
            get {
                return ResourceManager.GetString("invalid_resource_owner", resourceCulture);
            }
        }

        /// <summary>
        ///   パスワード未設定メンバに対する、onetime passwordでの認証を必要とするAPIの実行エラー。 に類似した文字列を検索します。
        /// </summary>
        internal static string require_set_onetime_password {
            get {
                return ResourceManager.GetString("require_set_onetime_password", resourceCulture);
            }
        }
        
        /// <summary>
        ///   エンタープライズチーム内での重複アップロードです。 に類似した文字列を検索します。
        /// </summary>
        internal static string same_uuid_exists_in_enterprise {
            get {
                return ResourceManager.GetString("same_uuid_exists_in_enterprise", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ダウンロードの上限として指定した日時が長すぎます に類似した文字列を検索します。
        /// </summary>
        internal static string too_late_expires_at_error {
            get {
                return ResourceManager.GetString("too_late_expires_at_error", resourceCulture);
            }
        }
    }
}
