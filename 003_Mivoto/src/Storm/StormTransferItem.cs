using Newtonsoft.Json;

namespace Mivoto.Storm {
    /// <summary>
    /// StormTransfer の中継情報より生成された Json オブジェクト
    /// </summary>
    public class StormTransferItem {
        /// <summary> 平均速度 </summary>
        [JsonProperty("average_speed")]
        public int AverageSpeed { get; set; }
        /// <summary> 転送種類 </summary>
        [JsonProperty("commType")]
        public string CommType { get; set; }
        /// <summary> 転送経過時間 </summary>
        [JsonProperty("elapsed_time")]
        public int ElapsedTime { get; set; }
        /// <summary> ファイル名 </summary>
        [JsonProperty("file")]
        public string File { get; set; }
        /// <summary> ファイルID </summary>
        [JsonProperty("file_id")]
        public string FileId { get; set; }
        /// <summary> ファイルパス </summary>
        [JsonProperty("path")]
        public string Path { get; set; }
        /// <summary> 進捗割合（％） </summary>
        [JsonProperty("percent")]
        public float Percent { get; set; }
        /// <summary> ストームサーバー名 </summary>
        [JsonProperty("server")]
        public string Server { get; set; }
        /// <summary> ファイルサイズ </summary>
        [JsonProperty("size")]
        public long Size { get; set; }
        /// <summary> 速度 </summary>
        [JsonProperty("speed")]
        public int Speed { get; set; }
        /// <summary> 転送開始時間 </summary>
        [JsonProperty("start_time")]
        public int StartTime { get; set; }
        /// <summary> 転送状態 </summary>
        [JsonProperty("status")]
        public string Status { get; set; }
        /// <summary> 転送済みサイズ </summary>
        [JsonProperty("transfered_size")]
        public long TransferedSize { get; set; }
        /// <summary> 転送対象ID </summary>
        [JsonProperty("transport_id")]
        public int TransportId { get; set; }

    }
}
