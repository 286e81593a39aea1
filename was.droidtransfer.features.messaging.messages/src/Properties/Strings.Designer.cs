// Strongly-typed access to Properties/Strings.resx (the resource class the reader and participants
// use; its .resx was missing and ships in plainest form).
namespace was.droidtransfer.features.messaging.messages.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Strings {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Strings() {
        }

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    resourceMan = new global::System.Resources.ResourceManager("was.droidtransfer.features.messaging.messages.Properties.Strings", typeof(Strings).Assembly);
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

        internal static string Unknown {
            get {
                return ResourceManager.GetString("Unknown", resourceCulture);
            }
        }

        internal static string MessagesLoadingRetrievingConversations {
            get {
                return ResourceManager.GetString("MessagesLoadingRetrievingConversations", resourceCulture);
            }
        }

        internal static string MessagesLoadingRetrievingConversationsInProgressOne {
            get {
                return ResourceManager.GetString("MessagesLoadingRetrievingConversationsInProgressOne", resourceCulture);
            }
        }

        internal static string MessagesLoadingRetrievingConversationsInProgressTwo {
            get {
                return ResourceManager.GetString("MessagesLoadingRetrievingConversationsInProgressTwo", resourceCulture);
            }
        }

        internal static string MessagesLoadingRetrievingConversationsInProgressThree {
            get {
                return ResourceManager.GetString("MessagesLoadingRetrievingConversationsInProgressThree", resourceCulture);
            }
        }

        internal static string MessagesLoadingRetrievingConversationsInProgressFour {
            get {
                return ResourceManager.GetString("MessagesLoadingRetrievingConversationsInProgressFour", resourceCulture);
            }
        }

        internal static string MessagesLoadingIdentifyingThreads {
            get {
                return ResourceManager.GetString("MessagesLoadingIdentifyingThreads", resourceCulture);
            }
        }

        internal static string MessagesLoadingProcessingFormat {
            get {
                return ResourceManager.GetString("MessagesLoadingProcessingFormat", resourceCulture);
            }
        }

        internal static string MessagesLoadingFinalizing {
            get {
                return ResourceManager.GetString("MessagesLoadingFinalizing", resourceCulture);
            }
        }
    }
}
