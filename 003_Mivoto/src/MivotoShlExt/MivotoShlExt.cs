namespace MivotoShlExt {
    /// <summary>
    /// Each mark is one character, and they are joined into the "MivotoFeat" registry value, so
    /// each value must stay distinct and exactly one character long.
    /// </summary>
    public class MivotoFeatureMarks {
        // 機能名とコンテキストメニュー名の対応
        // FileWeb      ファイルをファイラで表示
        // FileSend     ファイルをHOME Data Deliveryでメール
        // FileComment  ファイルをHOME Data Deliveryで共有リンクを生成
        // FileLocalSend ファイルをnpFolderMailerで送信
        // Metadata     HOME Data Deliveryのメタデータ
        // FileLink     ファイルの共有リンク
        // StormUpload  レガシーStormExtensionのアップロード機能
        // ResumeUpload  一回路断からResummeする機能
        public static readonly string FileWeb = "w";
        public static readonly string FileSend = "s";
        public static readonly string FileComment = "c";
        public static readonly string FileLocalSend = "l";
        public static readonly string Metadata = "d";
        public static readonly string FileLink = "i";
        public static readonly string StormUpload = "u";
        public static readonly string ResumeUpload = "r";
    }

    /// <summary>
    /// The verbs match the mark names in MivotoFeatureMarks one for one.
    /// </summary>
    public class MivotoFeatureVerbs {
        public static readonly string FileWeb = "FileWeb";
        public static readonly string FileSend = "FileSend";
        public static readonly string FileComment = "FileComment";
        public static readonly string FileLocalSend = "FileLocalSend";
        public static readonly string Metadata = "Metadata";
        public static readonly string FileLink = "FileLink";
        public static readonly string StormUpload = "StormUpload";
        public static readonly string ResumeUpload = "ResumeUpload";
    }
};
