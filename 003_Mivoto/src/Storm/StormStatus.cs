/*
 * Translates a Storm transfer status code from the API into a short Japanese display label,
 * returning null when no label exists.
 */
namespace Mivoto.Storm {
    /// <summary> StormTransfer のステータス情報・ステータスメッセージ変換用ヘルパー。 </summary>
    class StormStatus {
        /// <summary> StormTransfer の API から返されたステータス情報をもとに、要約ステータスメッセージを作る。 </summary>
        public static string Message(string status) {
            // Stays null unless a case matches, so unknown codes, cancel_wait_relay and a null
            // status all return null.
            string result = null;
            // String switch matching is exact and case-sensitive, so COMPLETE, or complete with
            // trailing spaces, finds no case.
            switch (status) {
            // The comm_ codes label the stages of a running transfer, from initial setup through
            // completion.
            case "comm_initial":
                result = "初期";
                break;
            case "comm_waiting":
                result = "送信待ち";
                break;
            case "comm_started":
                result = "開始";
                break;
            case "comm_connecting":
                result = "接続開始";
                break;
            case "comm_settting_speed":
                result = "転送速度設定";
                break;
            case "comm_checking_dir":
                result = "ディレクトリチェック";
                break;
            case "comm_make_dir":
                result = "フォルダ作成";
                break;
            case "comm_next_file":
                result = "次ファイル";
                break;
            case "comm_dir_list":
                result = "フォルダ一覧";
                break;
            case "comm_requesting":
                result = "転送要求開始";
                break;
            case "comm_transferring":
                result = "転送中";
                break;
            case "comm_hash_checking":
                result = "ハッシュチェック開始";
                break;
            case "comm_finishing":
                result = "終了処理開始";
                break;
            case "comm_wait_relay_result":
                result = "中継待ち";
                break;
            case "comm_complete":
                result = "転送完了";
                break;
            case "comm_unknown":
                result = "不明なステータス";
                break;
            // Codes without the comm_ prefix label the overall state of a transfer item, such as
            // idle, waiting, cancelled, completed or suspended.
            case "initial":
                result = "実行なし";
                break;
            case "waiting":
                // Shares the label 送信待ち with comm_waiting, so the returned text alone cannot tell
                // the two codes apart.
                result = "送信待ち";
                break;
            case "cancel":
                result = "キャンセル";
                break;
            case "unperform":
                result = "未実施";
                break;
            // Reads the same as unperform, 未実施 (not performed).
            case "cancel_wait_run":
                result = "未実施";
                break;
            case "complete_dir":
                result = "Dir完了";
                break;
            // Completed with nothing changed, shown as 変更なし, distinct from the 転送成功 of a full
            // success.
            case "complete_no_diff":
                result = "変更なし";
                break;
            case "complete":
                result = "転送成功";
                break;
            case "complete_unknown":
                result = "不明なタイプ";
                break;
            // suspend and suspend_from_server both mean a stopped transfer; the second is marked
            // with (サーバー) as coming from the server.
            case "suspend":
                result = "転送中止";
                break;
            case "suspend_from_server":
                result = "転送中止(サーバー)";
                break;
            // Each err_ code gets its own label; err_hash_ng reads as a damaged file, while
            // err_hash_err reads as the hash check itself failing.
            case "err_timeout":
                result = "タイムアウト";
                break;
            case "err_login_fail":
                result = "ログイン不可";
                break;
            case "err_connection_failed":
                result = "接続失敗";
                break;
            case "err_network":
                result = "ネットワークエラー";
                break;
            case "err_disconnect_server":
                result = "切断";
                break;
            case "err_check_dir":
                result = "ディレクトリチェックエラー";
                break;
            case "err_make_dir":
                result = "ディレクトリ作成エラー";
                break;
            case "err_speed_req":
                result = "速度設定エラー";
                break;
            case "err_list_req":
                result = "ファイルリストエラー";
                break;
            case "err_send_req":
                result = "送信要求エラー";
                break;
            case "err_recv_req":
                result = "受信要求エラー";
                break;
            case "err_hash_ng":
                result = "ファイル破損";
                break;
            case "err_hash_err":
                result = "ハッシュチェックエラー";
                break;
            case "err_end":
                result = "終了処理エラー";
                break;
            // Bare err gets the generic エラー label.
            case "err":
                result = "エラー";
                break;
            case "err_relay":
                result = "中継失敗";
                break;
            case "err_transfer":
                result = "転送エラー";
                break;
            case "err_sytem":
                result = "システムエラー";
                break;
            case "err_unknown_ope":
                result = "不明な操作ステータス";
                break;
            // cancel_wait_relay shares the default path, so it returns null like any unrecognized
            // code.
            case "cancel_wait_relay":
            default:
                break;
            }
            // Callers receive either one of the labels above or null, never the raw status code.
            return result;
        }
    }
}
