namespace Mivoto.Util.CloudSync3 {
    /// <summary>
    /// Strongly typed access to the "Mivoto.Util.CloudSync3.Strings2" resources: the texts of the cloud sync notices, tooltips and errors (Role{n}: the role names by number).
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Strings2 {
        private static global::System.Resources.ResourceManager resourceMan;
        internal Strings2() {
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Mivoto.Util.CloudSync3.Strings2", typeof(Strings2).Assembly);
                }
                return resourceMan;
            }
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture { get; set; }
        internal static string 削除する権限がありません => ResourceManager.GetString("削除する権限がありません", Culture);
        internal static string このファイルは削除できません => ResourceManager.GetString("このファイルは削除できません", Culture);
        internal static string リネームする権限がありません => ResourceManager.GetString("リネームする権限がありません", Culture);
        internal static string このファイルはリネームできません => ResourceManager.GetString("このファイルはリネームできません", Culture);
        internal static string マイフォルダ => ResourceManager.GetString("マイフォルダ", Culture);
        internal static string 同期ルート => ResourceManager.GetString("同期ルート", Culture);
        internal static string 内部エラー => ResourceManager.GetString("内部エラー", Culture);
        internal static string 同期 => ResourceManager.GetString("同期", Culture);
        internal static string 同期の再実行を試してください => ResourceManager.GetString("同期の再実行を試してください", Culture);
        internal static string Jectorの何々を削除 => ResourceManager.GetString("Jectorの何々を削除", Culture);
        internal static string フォルダ => ResourceManager.GetString("フォルダ", Culture);
        internal static string ファイル => ResourceManager.GetString("ファイル", Culture);
        internal static string Tooltip => ResourceManager.GetString("Tooltip", Culture);
        internal static string Role0 => ResourceManager.GetString("Role0", Culture);
        internal static string Role1 => ResourceManager.GetString("Role1", Culture);
        internal static string Role2 => ResourceManager.GetString("Role2", Culture);
        internal static string Role3 => ResourceManager.GetString("Role3", Culture);
        internal static string Role4 => ResourceManager.GetString("Role4", Culture);
        internal static string Role5 => ResourceManager.GetString("Role5", Culture);
        internal static string RoleElse => ResourceManager.GetString("RoleElse", Culture);
    }
}
