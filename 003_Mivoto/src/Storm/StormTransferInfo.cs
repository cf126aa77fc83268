using Newtonsoft.Json;

namespace Mivoto.Storm {
    /// <summary>
    /// StormTransfer の中継情報より生成された Json オブジェクト
    /// </summary>
    public class StormTransferInfo {
        /// <summary> 全体情報項目 </summary>
        [JsonProperty("allinfo")]
        public AllInfo Summary { get; set; }

        public class AllInfo {
            /// <summary> 転送対象ファイル数 </summary>
            [JsonProperty("all_file_num")]
            public int AllFileNumber { get; set; }
            /// <summary> 転送対象サイズ </summary>
            [JsonProperty("all_size")]
            public long AllSize { get; set; }
            /// <summary> 経過時間（秒単位） </summary>
            [JsonProperty("elapsed_time")]
            public int ElapsedTime { get; set; }
            /// <summary> 現在の転送ファイル数 </summary>
            [JsonProperty("now_file_num")]
            public int NowFileNumber { get; set; }
            /// <summary> 現在転送中の file_id（連番の結果の管理値） </summary>
            [JsonProperty("now_transport_id")]
            public int NowTransportId { get; set; }
            /// <summary> 進捗割合（％） </summary>
            [JsonProperty("percent")]
            public float Percent { get; set; }
            /// <summary> 残り時間（秒単位） </summary>
            [JsonProperty("remain_time")]
           public int RemainTime { get; set; }
            /// <summary> 転送済みサイズ </summary>
            [JsonProperty("transfered_size")]
            public long TransferedSize { get; set; }
        }
    }
}
