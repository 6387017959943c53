namespace Autodesk.Revit.Addin.ExportViewSelector.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // This class was generated from Resources.resx in the form of the StronglyTypedResourceBuilder.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Autodesk.Revit.Addin.ExportViewSelector.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string STR_ModifyViewSet {
            get {
                return ResourceManager.GetString("STR_ModifyViewSet", resourceCulture);
            }
        }
        
        internal static string STR_UpgradeSetName {
            get {
                return ResourceManager.GetString("STR_UpgradeSetName", resourceCulture);
            }
        }
        
        internal static string STR_Error {
            get {
                return ResourceManager.GetString("STR_Error", resourceCulture);
            }
        }
        
        internal static string STR_SaveSetFailedMessage {
            get {
                return ResourceManager.GetString("STR_SaveSetFailedMessage", resourceCulture);
            }
        }
        
        internal static string STR_Warning {
            get {
                return ResourceManager.GetString("STR_Warning", resourceCulture);
            }
        }
        
        internal static string STR_Invalid_Name {
            get {
                return ResourceManager.GetString("STR_Invalid_Name", resourceCulture);
            }
        }
        
        internal static string STR_Warning_DuplicateName {
            get {
                return ResourceManager.GetString("STR_Warning_DuplicateName", resourceCulture);
            }
        }
        
        internal static string STR_NewName {
            get {
                return ResourceManager.GetString("STR_NewName", resourceCulture);
            }
        }
        
        internal static string STR_Label_Previous {
            get {
                return ResourceManager.GetString("STR_Label_Previous", resourceCulture);
            }
        }
        
        internal static string STR_Label_Name {
            get {
                return ResourceManager.GetString("STR_Label_Name", resourceCulture);
            }
        }
        
        internal static string STR_OK {
            get {
                return ResourceManager.GetString("STR_OK", resourceCulture);
            }
        }
        
        internal static string STR_Cancel {
            get {
                return ResourceManager.GetString("STR_Cancel", resourceCulture);
            }
        }
    }
}
