namespace LibShellActionShared {
    /// <summary>
    /// Strongly typed access to the "LibShellActionShared.strings" resources: the shell menu labels.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class strings {
        private static global::System.Resources.ResourceManager resourceMan;
        internal strings() {
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("LibShellActionShared.strings", typeof(strings).Assembly);
                }
                return resourceMan;
            }
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture { get; set; }
        internal static string FileWeb => ResourceManager.GetString("FileWeb", Culture);
        internal static string FileSend => ResourceManager.GetString("FileSend", Culture);
        internal static string FileLocalSend => ResourceManager.GetString("FileLocalSend", Culture);
        internal static string ResumeUpload => ResourceManager.GetString("ResumeUpload", Culture);
        internal static string FileComment => ResourceManager.GetString("FileComment", Culture);
        internal static string Metadata => ResourceManager.GetString("Metadata", Culture);
        internal static string FileLink => ResourceManager.GetString("FileLink", Culture);
    }
}
