namespace was.droidtransfer.features.messaging.was_droidtransfer_features_messaging_XamlTypeInfo
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2605")]
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.Markup.IXamlMetadataProvider")]
    [global::WinRT.WinRTExposedType(typeof(global::WinRT.was_droidtransfer_features_messagingVtableClasses.
        XamlMetaDataProviderWinRTTypeDetails))]
    public sealed class XamlMetaDataProvider : global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider
    {
        MessagingXamlTypeInfoProvider provider;
        MessagingXamlTypeInfoProvider Provider
        {
            get
            {
                if (provider is null)
                {
                    provider = global::XamlTypeRegistryFactory.Create();
                }
                return provider;
            }
        }
        [global::Windows.Foundation.Metadata.DefaultOverload]
        public global::Microsoft.UI.Xaml.Markup.IXamlType GetXamlType(global::System.Type type)
        {
            return global::XamlTypeResolver.Resolve(global::XamlMetadataContext.For(this), type);
        }
        public global::Microsoft.UI.Xaml.Markup.IXamlType GetXamlType(string fullName)
        {
            return global::XamlTypeNameResolver.Resolve(global::XamlMetadataContext.For(this), fullName);
        }
        public global::Microsoft.UI.Xaml.Markup.XmlnsDefinition[] GetXmlnsDefinitions()
        {
            return new global::Microsoft.UI.Xaml.Markup.XmlnsDefinition[0];
        }
    }
}
