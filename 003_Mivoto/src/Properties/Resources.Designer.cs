namespace Mivoto.Properties {
    /// <summary>
    /// Strongly typed access to the "Mivoto.Properties.Resources" resources: the form icon, the bitmaps
    /// the forms show, and the YAML texts the module reads.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        internal Resources() {
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Mivoto.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture { get; set; }
        internal static global::System.Drawing.Icon FormIco => (global::System.Drawing.Icon)ResourceManager.GetObject("FormIco", Culture);
        internal static global::System.Drawing.Bitmap account => (global::System.Drawing.Bitmap)ResourceManager.GetObject("account", Culture);
        internal static global::System.Drawing.Bitmap AddrBtn => (global::System.Drawing.Bitmap)ResourceManager.GetObject("AddrBtn", Culture);
        internal static global::System.Drawing.Bitmap archive => (global::System.Drawing.Bitmap)ResourceManager.GetObject("archive", Culture);
        internal static global::System.Drawing.Bitmap CatAddr => (global::System.Drawing.Bitmap)ResourceManager.GetObject("CatAddr", Culture);
        internal static global::System.Drawing.Bitmap CatGroup => (global::System.Drawing.Bitmap)ResourceManager.GetObject("CatGroup", Culture);
        internal static global::System.Drawing.Bitmap CatUser => (global::System.Drawing.Bitmap)ResourceManager.GetObject("CatUser", Culture);
        internal static global::System.Drawing.Bitmap CollapseChevronDown_36 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("CollapseChevronDown_36", Culture);
        internal static global::System.Drawing.Bitmap DeleteBtn => (global::System.Drawing.Bitmap)ResourceManager.GetObject("DeleteBtn", Culture);
        internal static global::System.Drawing.Bitmap empty => (global::System.Drawing.Bitmap)ResourceManager.GetObject("empty", Culture);
        internal static global::System.Drawing.Bitmap ExpandChevronRight_36 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("ExpandChevronRight_36", Culture);
        internal static global::System.Drawing.Bitmap file_large => (global::System.Drawing.Bitmap)ResourceManager.GetObject("file_large", Culture);
        internal static global::System.Drawing.Bitmap file_small => (global::System.Drawing.Bitmap)ResourceManager.GetObject("file_small", Culture);
        internal static global::System.Drawing.Bitmap folder_large => (global::System.Drawing.Bitmap)ResourceManager.GetObject("folder_large", Culture);
        internal static global::System.Drawing.Bitmap folder_small => (global::System.Drawing.Bitmap)ResourceManager.GetObject("folder_small", Culture);
        internal static global::System.Drawing.Bitmap home => (global::System.Drawing.Bitmap)ResourceManager.GetObject("home", Culture);
        internal static global::System.Drawing.Bitmap home_256x256 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("home_256x256", Culture);
        internal static global::System.Drawing.Bitmap ic_update_active => (global::System.Drawing.Bitmap)ResourceManager.GetObject("ic_update_active", Culture);
        internal static global::System.Drawing.Bitmap Mivoto64 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("Mivoto64", Culture);
        internal static global::System.Drawing.Bitmap Processing => (global::System.Drawing.Bitmap)ResourceManager.GetObject("Processing", Culture);
        internal static global::System.Drawing.Bitmap project => (global::System.Drawing.Bitmap)ResourceManager.GetObject("project", Culture);
        internal static global::System.Drawing.Bitmap serch => (global::System.Drawing.Bitmap)ResourceManager.GetObject("serch", Culture);
        internal static global::System.Drawing.Bitmap upgrade_3x => (global::System.Drawing.Bitmap)ResourceManager.GetObject("upgrade_3x", Culture);
        internal static string DokanEnv => ResourceManager.GetString("DokanEnv", Culture);
        internal static string StormUpdate => ResourceManager.GetString("StormUpdate", Culture);
    }
}
