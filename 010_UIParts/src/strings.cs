/*
 * Serves localized UI text from the assembly's "UIParts.strings" resources as static string
 * properties. Every property calls GetString on one shared ResourceManager, created on first use,
 * and passes the culture held in Culture. While Culture is null, lookups follow the current
 * thread's UI culture. Setting Culture changes what every later property read returns, so set it
 * before reading any text. A key found in no resource set yields null.
 */
namespace UIParts;



[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal class strings {
    #region Auto-generated from strings.resx
    /// <summary>
    /// Created on the first read of ResourceManager and then reused by every property getter.
    /// </summary>
    static System.Resources.ResourceManager resourceMan;
    /// <summary>
    /// Stays null until Culture is set, and null makes GetString use the calling thread's current
    /// UI culture.
    /// </summary>
    static System.Globalization.CultureInfo resourceCulture;
    internal strings() {}
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static System.Resources.ResourceManager ResourceManager {
        get {
            // The null check has no lock, so concurrent first reads may each build a manager. Each
            // one uses the same base name and assembly, so whichever instance is kept answers
            // lookups the same way.
            if (object.ReferenceEquals(resourceMan, null)) {
                // The base name must match the embedded resource's name in this assembly. If it
                // doesn't, GetString throws MissingManifestResourceException on the first property
                // read.
                var temp = new System.Resources.ResourceManager("UIParts.strings", typeof(strings).Assembly);
                resourceMan = temp;
            }
            return resourceMan;
        }
    }

    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static System.Globalization.CultureInfo Culture {
        get {
            return resourceCulture;
        }
        // The backing field is static, so a new value applies process-wide to all threads, not
        // only the caller's.
        set {
            resourceCulture = value;
        }
    }

    /// <summary>
    /// Each getter passes a literal key equal to its own name. Renaming a property leaves its key
    /// unchanged, but renaming a resource entry means editing the matching literal.
    /// </summary>
    internal static string DeleteButton {
        get {
            return ResourceManager.GetString("DeleteButton", resourceCulture);
        }
    }

    internal static string home {
        get {
            return ResourceManager.GetString("home", resourceCulture);
        }
    }

    internal static string no_permit_item {
        get {
            return ResourceManager.GetString("no_permit_item", resourceCulture);
        }
    }

    internal static string r_copy {
        get {
            return ResourceManager.GetString("r_copy", resourceCulture);
        }
    }

    internal static string r_copy_label {
        get {
            return ResourceManager.GetString("r_copy_label", resourceCulture);
        }
    }

    internal static string r_copy_to_no_permit_folder {
        get {
            return ResourceManager.GetString("r_copy_to_no_permit_folder", resourceCulture);
        }
    }

    internal static string r_create_file {
        get {
            return ResourceManager.GetString("r_create_file", resourceCulture);
        }
    }

    internal static string r_create_file_label {
        get {
            return ResourceManager.GetString("r_create_file_label", resourceCulture);
        }
    }

    internal static string r_create_folder {
        get {
            return ResourceManager.GetString("r_create_folder", resourceCulture);
        }
    }

    internal static string r_create_folder_label {
        get {
            return ResourceManager.GetString("r_create_folder_label", resourceCulture);
        }
    }

    internal static string r_delete {
        get {
            return ResourceManager.GetString("r_delete", resourceCulture);
        }
    }

    internal static string r_modify {
        get {
            return ResourceManager.GetString("r_modify", resourceCulture);
        }
    }

    internal static string r_modify_label {
        get {
            return ResourceManager.GetString("r_modify_label", resourceCulture);
        }
    }

    internal static string r_move {
        get {
            return ResourceManager.GetString("r_move", resourceCulture);
        }
    }

    internal static string r_move_label {
        get {
            return ResourceManager.GetString("r_move_label", resourceCulture);
        }
    }

    internal static string r_rename {
        get {
            return ResourceManager.GetString("r_rename", resourceCulture);
        }
    }

    internal static string r_rename_label {
        get {
            return ResourceManager.GetString("r_rename_label", resourceCulture);
        }
    }

    internal static string r_trash {
        get {
            return ResourceManager.GetString("r_trash", resourceCulture);
        }
    }

    internal static string r_trash_label {
        get {
            return ResourceManager.GetString("r_trash_label", resourceCulture);
        }
    }

    internal static string r_user_name {
        get {
            return ResourceManager.GetString("r_user_name", resourceCulture);
        }
    }

    internal static string SelectFolder {
        get {
            return ResourceManager.GetString("SelectFolder", resourceCulture);
        }
    }

    /// <summary>
    /// The getter returns the stored text unchanged. Any placeholders in it must be filled by the
    /// caller, for example with string.Format.
    /// </summary>
    internal static string SendItemsCount {
        get {
            return ResourceManager.GetString("SendItemsCount", resourceCulture);
        }
    }
    #endregion
}
