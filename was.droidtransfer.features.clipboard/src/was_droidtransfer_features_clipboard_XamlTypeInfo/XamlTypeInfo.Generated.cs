/*
 * Implements the XAML runtime's metadata-provider interface, answering type lookups by System.Type
 * or by full type name. Each lookup passes a value derived from this instance, together with the
 * type or name, to a static helper and returns that helper's result unchanged. A
 * ClipboardXamlTypeInfoProvider is created lazily and cached in a field behind a property. No XML
 * namespace definitions are supplied.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Interop;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;
using WinRT;

namespace was.droidtransfer.features.clipboard.was_droidtransfer_features_clipboard_XamlTypeInfo
{
    /// <summary>
    /// XamlMetaDataProvider provides all the Metadata for the Xaml Runtime.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2605")]
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::WinRT.WinRTExposedType(typeof(global::WinRT.was_droidtransfer_features_clipboardVtableClasses.IXamlType_was_droidtransfer_features_clipboardVtableClass))]
    [global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.Markup.IXamlMetadataProvider")]
    public sealed class XamlMetaDataProvider : global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider
    {
        private global::was.droidtransfer.features.clipboard.was_droidtransfer_features_clipboard_XamlTypeInfo.ClipboardXamlTypeInfoProvider _provider;
        private global::was.droidtransfer.features.clipboard.was_droidtransfer_features_clipboard_XamlTypeInfo.ClipboardXamlTypeInfoProvider Provider
        {
            get
            {
                // The instance is created only on the first read while the field is still null,
                // and every later read returns that same cached instance.
                if (_provider == null)
                {
                    _provider = global::InstanceHolder064.aqw();
                }
                return _provider;
            }
        }

        /// <summary>
        /// GetXamlType(Type)
        /// </summary>
        [global::Windows.Foundation.Metadata.DefaultOverload]
        public global::Microsoft.UI.Xaml.Markup.IXamlType GetXamlType(global::System.Type type)
        {
            // Whatever the helper returns for this type, including null, goes straight back to the
            // caller.
            return global::InstanceHolder066.ara(global::InstanceHolder065.aqy(this), type);
        }

        /// <summary>
        /// GetXamlType(String)
        /// </summary>
        public global::Microsoft.UI.Xaml.Markup.IXamlType GetXamlType(string fullName)
        {
            // This follows the same path as the Type overload, but the key is the full type name
            // string.
            return global::InstanceHolder067.arc(global::InstanceHolder065.aqy(this), fullName);
        }

        /// <summary>
        /// GetXmlnsDefinitions()
        /// </summary>
        public global::Microsoft.UI.Xaml.Markup.XmlnsDefinition[] GetXmlnsDefinitions()
        {
            // This always returns a new array of length zero rather than null, so callers can
            // iterate it without checking for null.
            return new global::Microsoft.UI.Xaml.Markup.XmlnsDefinition[0];
        }
    }
}
