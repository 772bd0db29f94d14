namespace CaldeNex.Properties {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CaldeNex.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static byte[] Quarevik_cat {
            get {
                object obj = ResourceManager.GetObject("Quarevik_cat", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Quarevik_inf {
            get {
                object obj = ResourceManager.GetObject("Quarevik_inf", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] QuarevikFirmware {
            get {
                object obj = ResourceManager.GetObject("QuarevikFirmware", resourceCulture);
                return ((byte[])(obj));
            }
        }
    }
}
