namespace Mivoto {
    /// <summary>
    /// Strongly typed access to the "Mivoto.roleNames" resources: the project role names, keyed by Libms2.Enums.VolRole.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class roleNames {
        private static global::System.Resources.ResourceManager resourceMan;
        internal roleNames() {
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Mivoto.roleNames", typeof(roleNames).Assembly);
                }
                return resourceMan;
            }
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture { get; set; }
        internal static string manager => ResourceManager.GetString("manager", Culture);
        internal static string readwrite => ResourceManager.GetString("readwrite", Culture);
        internal static string readonly_download => ResourceManager.GetString("readonly_download", Culture);
        internal static string readonly_upload_download => ResourceManager.GetString("readonly_upload_download", Culture);
        internal static string readonly_zip_download => ResourceManager.GetString("readonly_zip_download", Culture);
        internal static string readonly_watch => ResourceManager.GetString("readonly_watch", Culture);
    }
}
