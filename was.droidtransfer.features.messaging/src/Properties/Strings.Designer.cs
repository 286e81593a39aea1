namespace was.droidtransfer.features.messaging.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // Эт класс создан в генераторе ресурсов текста, через утилиту типа ResGen
    // или Visual Studio.
    // Чтобы добавить или убрать член, измените текст файла .ResX, а затем перезапустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(global::StringResources.GetString(27227), typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string ResourceString001 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(28638), resourceCulture);
            }
        }
        
        internal static string ResourceString002 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(28665), resourceCulture);
            }
        }
        
        internal static string ResourceString003 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(21094), resourceCulture);
            }
        }
        
        internal static string ResourceString004 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(21187), resourceCulture);
            }
        }
        
        internal static string ResourceString005 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(21458), resourceCulture);
            }
        }
        
        internal static string ResourceString006 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(20713), resourceCulture);
            }
        }
        
        internal static string ResourceString007 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(23775), resourceCulture);
            }
        }
        
        internal static string ResourceString008 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(23698), resourceCulture);
            }
        }
        
        internal static string ResourceString009 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(23714), resourceCulture);
            }
        }
        
        internal static string ResourceString010 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(23896), resourceCulture);
            }
        }
        
        internal static string ResourceString011 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(23926), resourceCulture);
            }
        }
        
        internal static string ResourceString012 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(23912), resourceCulture);
            }
        }
        
        internal static string ResourceString013 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(23815), resourceCulture);
            }
        }
        
        internal static string ResourceString014 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(23845), resourceCulture);
            }
        }
        
        internal static string ResourceString015 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(24029), resourceCulture);
            }
        }
        
        internal static string ResourceString016 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(23969), resourceCulture);
            }
        }
        
        internal static string ResourceString017 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(16985), resourceCulture);
            }
        }
        
        internal static string ResourceString018 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(16922), resourceCulture);
            }
        }
        
        internal static string ResourceString019 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(16946), resourceCulture);
            }
        }
        
        internal static string ResourceString020 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(16941), resourceCulture);
            }
        }
        
        internal static string ResourceString021 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(17091), resourceCulture);
            }
        }
        
        internal static string ResourceString022 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(17267), resourceCulture);
            }
        }
        
        internal static string ResourceString023 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(17256), resourceCulture);
            }
        }
        
        internal static string ResourceString024 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(17179), resourceCulture);
            }
        }
        
        internal static string ResourceString025 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(17166), resourceCulture);
            }
        }
        
        internal static string ResourceString026 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(17190), resourceCulture);
            }
        }
        
        internal static string ResourceString027 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(17364), resourceCulture);
            }
        }
        
        internal static string ResourceString028 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(17359), resourceCulture);
            }
        }
        
        internal static string ResourceString029 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(18418), resourceCulture);
            }
        }
        
        internal static string ResourceString030 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(18411), resourceCulture);
            }
        }
        
        internal static string ResourceString031 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(19192), resourceCulture);
            }
        }
        
        internal static string ResourceString032 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(19183), resourceCulture);
            }
        }
        
        internal static string ResourceString033 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(18763), resourceCulture);
            }
        }
        
        internal static string ResourceString034 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(18788), resourceCulture);
            }
        }
        
        internal static string ResourceString035 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(18713), resourceCulture);
            }
        }
        
        internal static string ResourceString036 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(18743), resourceCulture);
            }
        }
        
        internal static string ResourceString037 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(18943), resourceCulture);
            }
        }
        
        internal static string ResourceString038 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(20092), resourceCulture);
            }
        }
        
        internal static string ResourceString039 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(19985), resourceCulture);
            }
        }
        
        internal static string ResourceString040 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(20199), resourceCulture);
            }
        }
        
        internal static string ResourceString041 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(12488), resourceCulture);
            }
        }
        
        internal static string ResourceString042 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(12519), resourceCulture);
            }
        }
        
        internal static string ResourceString043 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(12627), resourceCulture);
            }
        }
        
        internal static string ResourceString044 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(12623), resourceCulture);
            }
        }
        
        internal static string ResourceString045 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(12562), resourceCulture);
            }
        }
        
        internal static string ResourceString046 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(13736), resourceCulture);
            }
        }
        
        internal static string ResourceString047 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(14887), resourceCulture);
            }
        }
        
        internal static string ResourceString048 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(15166), resourceCulture);
            }
        }
        
        internal static string ResourceString049 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(15312), resourceCulture);
            }
        }
        
        internal static string ResourceString050 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(15298), resourceCulture);
            }
        }
        
        internal static string ResourceString051 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(15330), resourceCulture);
            }
        }
        
        internal static string ResourceString052 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(14430), resourceCulture);
            }
        }
        
        internal static string ResourceString053 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(14344), resourceCulture);
            }
        }
        
        internal static string ResourceString054 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(14576), resourceCulture);
            }
        }
        
        internal static string ResourceString055 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(14481), resourceCulture);
            }
        }
        
        internal static string ResourceString056 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(14468), resourceCulture);
            }
        }
        
        internal static string ResourceString057 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(14527), resourceCulture);
            }
        }
        
        internal static string ResourceString058 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(14656), resourceCulture);
            }
        }
        
        internal static string ResourceString059 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(14704), resourceCulture);
            }
        }
        
        internal static string ResourceString060 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(14701), resourceCulture);
            }
        }
        
        internal static string ResourceString061 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(14601), resourceCulture);
            }
        }
        
        internal static string ResourceString062 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(14627), resourceCulture);
            }
        }
        
        internal static string ResourceString063 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(14810), resourceCulture);
            }
        }
        
        internal static string ResourceString064 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(14836), resourceCulture);
            }
        }
        
        internal static string ResourceString065 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(14738), resourceCulture);
            }
        }
        
        internal static string ResourceString066 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(14728), resourceCulture);
            }
        }
        
        internal static string ResourceString067 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(14779), resourceCulture);
            }
        }
        
        internal static string ResourceString068 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(16238), resourceCulture);
            }
        }
        
        internal static string ResourceString069 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(16135), resourceCulture);
            }
        }
        
        internal static string ResourceString070 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(16189), resourceCulture);
            }
        }
        
        internal static string ResourceString071 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(16350), resourceCulture);
            }
        }
        
        internal static string ResourceString072 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(16358), resourceCulture);
            }
        }
        
        internal static string ResourceString073 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(16270), resourceCulture);
            }
        }
        
        internal static string ResourceString074 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(16310), resourceCulture);
            }
        }
        
        internal static string ResourceString075 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(16291), resourceCulture);
            }
        }
        
        internal static string ResourceString076 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(15440), resourceCulture);
            }
        }
        
        internal static string ResourceString077 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(15452), resourceCulture);
            }
        }
        
        internal static string ResourceString078 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(15431), resourceCulture);
            }
        }
        
        internal static string ResourceString079 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(15459), resourceCulture);
            }
        }
        
        internal static string ResourceString080 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(15466), resourceCulture);
            }
        }
        
        internal static string ResourceString081 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(15385), resourceCulture);
            }
        }
        
        internal static string ResourceString082 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(15388), resourceCulture);
            }
        }
        
        internal static string ResourceString083 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(15408), resourceCulture);
            }
        }
        
        internal static string ResourceString084 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(15586), resourceCulture);
            }
        }
        
        internal static string ResourceString085 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(15701), resourceCulture);
            }
        }
        
        internal static string ResourceString086 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(15772), resourceCulture);
            }
        }
        
        internal static string ResourceString087 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(8937), resourceCulture);
            }
        }
        
        internal static string ResourceString088 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(8842), resourceCulture);
            }
        }
        
        internal static string ResourceString089 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(9038), resourceCulture);
            }
        }
        
        internal static string ResourceString090 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(8359), resourceCulture);
            }
        }
        
        internal static string ResourceString091 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(8514), resourceCulture);
            }
        }
        
        internal static string ResourceString092 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(8547), resourceCulture);
            }
        }
        
        internal static string ResourceString093 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(8478), resourceCulture);
            }
        }
        
        internal static string ResourceString094 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(8509), resourceCulture);
            }
        }
        
        internal static string ResourceString095 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(8661), resourceCulture);
            }
        }
        
        internal static string ResourceString096 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(8643), resourceCulture);
            }
        }
        
        internal static string ResourceString097 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(8674), resourceCulture);
            }
        }
        
        internal static string ResourceString098 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(8606), resourceCulture);
            }
        }
        
        internal static string ResourceString099 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(8634), resourceCulture);
            }
        }
        
        internal static string ResourceString100 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(9814), resourceCulture);
            }
        }
        
        internal static string ResourceString101 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(9798), resourceCulture);
            }
        }
        
        internal static string ResourceString102 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(9827), resourceCulture);
            }
        }
        
        internal static string ResourceString103 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(9759), resourceCulture);
            }
        }
        
        internal static string ResourceString104 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(9781), resourceCulture);
            }
        }
        
        internal static string ResourceString105 {
            get {
                return ResourceManager.GetString(global::StringResources.GetString(9772), resourceCulture);
            }
        }
    }
}
