#pragma warning disable 1591

namespace was.droidtransfer.features.contacts.was_droidtransfer_features_contacts_XamlTypeInfo
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Reflection;
    using global::Microsoft.UI.Xaml;
    using global::Microsoft.UI.Xaml.Data;
    using global::Microsoft.UI.Xaml.Input;
    using global::Microsoft.UI.Xaml.Controls;
    using global::Microsoft.UI.Xaml.Controls.Primitives;
    using global::Microsoft.UI.Xaml.Automation;
    using global::Microsoft.UI.Xaml.Media;
    using global::Microsoft.UI.Xaml.Media.Animation;
    using global::Microsoft.UI.Xaml.Markup;
    using global::was.droidtransfer.features.contacts;


    /// <summary>
    /// XamlTypeInfoProvider
    /// </summary>
    internal partial class XamlTypeInfoProvider
    {
        private global::System.Collections.Generic.Dictionary<string, global::Microsoft.UI.Xaml.Markup.IXamlType> xamlTypesByName = 
            new global::System.Collections.Generic.Dictionary<string, global::Microsoft.UI.Xaml.Markup.IXamlType>();
        private global::System.Collections.Generic.Dictionary<global::System.Type, global::Microsoft.UI.Xaml.Markup.IXamlType> xamlTypesByType = 
            new global::System.Collections.Generic.Dictionary<global::System.Type, global::Microsoft.UI.Xaml.Markup.IXamlType>();
        private global::System.Collections.Generic.Dictionary<string, global::Microsoft.UI.Xaml.Markup.IXamlMember> xamlMembersByName = 
            new global::System.Collections.Generic.Dictionary<string, global::Microsoft.UI.Xaml.Markup.IXamlMember>();

    }

    /// <summary>
    /// XamlTypeBase
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2605")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::WinRT.WinRTExposedType(typeof(global::WinRT.was_droidtransfer_features_contactsVtableClasses.g))]
    [global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.Markup.IXamlType")]
    internal class XamlTypeBase : global::Microsoft.UI.Xaml.Markup.IXamlType
    {
        string _fullName;
        global::System.Type _underlyingType;

        public XamlTypeBase(string typeName, global::System.Type type)
        {
            _fullName = typeName;
            _underlyingType = type;
        }

        public string FullName => _fullName;

        public global::System.Type UnderlyingType => _underlyingType;

        public virtual global::Microsoft.UI.Xaml.Markup.IXamlType BaseType
        {
            get
            {
                throw new global::System.NotSupportedException();
            }
        }
        public virtual global::Microsoft.UI.Xaml.Markup.IXamlMember ContentProperty
        {
            get
            {
                throw new global::System.NotSupportedException();
            }
        }
        public virtual global::Microsoft.UI.Xaml.Markup.IXamlMember GetMember(string name)
        {
            throw new global::System.NotSupportedException();
        }
        public virtual bool IsArray
        {
            get
            {
                throw new global::System.NotSupportedException();
            }
        }
        public virtual bool IsCollection
        {
            get
            {
                throw new global::System.NotSupportedException();
            }
        }
        public virtual bool IsConstructible
        {
            get
            {
                throw new global::System.NotSupportedException();
            }
        }
        public virtual bool IsDictionary
        {
            get
            {
                throw new global::System.NotSupportedException();
            }
        }
        public virtual bool IsMarkupExtension
        {
            get
            {
                throw new global::System.NotSupportedException();
            }
        }
        public virtual bool IsBindable
        {
            get
            {
                throw new global::System.NotSupportedException();
            }
        }
        public virtual bool IsReturnTypeStub
        {
            get
            {
                throw new global::System.NotSupportedException();
            }
        }
        public virtual bool IsLocalType
        {
            get
            {
                throw new global::System.NotSupportedException();
            }
        }
        public virtual global::Microsoft.UI.Xaml.Markup.IXamlType ItemType
        {
            get
            {
                throw new global::System.NotSupportedException();
            }
        }
        public virtual global::Microsoft.UI.Xaml.Markup.IXamlType KeyType
        {
            get
            {
                throw new global::System.NotSupportedException();
            }
        }
        public virtual global::Microsoft.UI.Xaml.Markup.IXamlType BoxedType
        {
            get
            {
                throw new global::System.NotSupportedException();
            }
        }
        public virtual object ActivateInstance()
        {
            throw new global::System.NotSupportedException();
        }
        public virtual void AddToMap(object instance, object key, object item)
        {
            throw new global::System.NotSupportedException();
        }
        public virtual void AddToVector(object instance, object item)
        {
            throw new global::System.NotSupportedException();
        }
        public virtual void RunInitializer()
        {
            throw new global::System.NotSupportedException();
        }
        public virtual object CreateFromString(string value)
        {
            throw new global::System.NotSupportedException();
        }
   }

    /// <summary>
    /// XamlUserType
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2605")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::WinRT.WinRTExposedType(typeof(global::WinRT.was_droidtransfer_features_contactsVtableClasses.g))]
    [global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.Markup.IXamlType")]
    internal class XamlUserType : XamlTypeBase, global::Microsoft.UI.Xaml.Markup.IXamlType
    {
        XamlTypeInfoProvider _provider;
        global::Microsoft.UI.Xaml.Markup.IXamlType _baseType;
        global::Microsoft.UI.Xaml.Markup.IXamlType _boxedType;
        bool _isArray;
        bool _isMarkupExtension;
        bool _isBindable;
        bool _isReturnTypeStub;
        bool _isLocalType;
        string _contentPropertyName;
        string _itemTypeName;
        string _keyTypeName;
        System.Collections.Generic.Dictionary<string, string> _memberNames;
        System.Collections.Generic.Dictionary<string, object> _enumValues;
        ObjectFactory _activator;
        VoidHandler _addToMapMethod;
        ObjectPairHandler _addToVectorMethod;
        ObjectTripleHandler _runInitializer;
        StringToObjectConverter _createFromStringMethod;
        ObjectConverter _boxInstanceMethod;

        public XamlUserType(XamlTypeInfoProvider provider, string fullName, global::System.Type fullType, global::Microsoft.UI.Xaml.Markup.IXamlType baseType) : base(fullName, fullType)
        {
            _provider = provider;
            _baseType = baseType;
        }

        public override global::Microsoft.UI.Xaml.Markup.IXamlType BaseType => _baseType;

        public override bool IsArray => _isArray;

        public override bool IsCollection => VectorAddHandler != null;

        public override bool IsConstructible => ActivatorHandler != null;

        public override bool IsDictionary => MapAddHandler != null;

        public override bool IsMarkupExtension => _isMarkupExtension;

        public override bool IsBindable => _isBindable;

        public override bool IsReturnTypeStub => _isReturnTypeStub;

        public override bool IsLocalType => _isLocalType;

        public override global::Microsoft.UI.Xaml.Markup.IXamlType BoxedType => _boxedType;

        public override global::Microsoft.UI.Xaml.Markup.IXamlMember ContentProperty => _provider.GetMemberByLongName(_contentPropertyName);

        public override global::Microsoft.UI.Xaml.Markup.IXamlType ItemType => _provider.GetXamlTypeByName(_itemTypeName);

        public override global::Microsoft.UI.Xaml.Markup.IXamlType KeyType => _provider.GetXamlTypeByName(_keyTypeName);

        public override global::Microsoft.UI.Xaml.Markup.IXamlMember GetMember(string name)
        {
            if (_memberNames == null)
            {
                return null;
            }
            string longName;
            if (_memberNames.TryGetValue(name, out longName))
            {
                return _provider.GetMemberByLongName(longName);
            }

            return null;
        }

        public override object ActivateInstance()
        {
            return ActivatorHandler();
        }

        public override void AddToMap(    object instance,         object key,     object item)
        {
            MapAddHandler(instance, key, item);
        }

        public override void AddToVector(    object instance,     object item)
        {
            VectorAddHandler(instance, item);
        }

        public override void RunInitializer()
        {
            InitializerHandler();
        }

        public override object CreateFromString(string value)
        {
            if (BoxedType != null)
            {
                return ValueBoxerHandler(BoxedType.CreateFromString(value));
            }
            if (StringConverterHandler != null)
            {
                return StringConverterHandler(value);
            }
            if (_enumValues != null)
            {
                long updatedValue = 0;
                foreach (string enumString in value.Split(','))
                {
                    long enumValue = 0;
                    try
                    {
                        if (_enumValues.TryGetValue(enumString.Trim(), out object val))
                        {
                            enumValue = System.Convert.ToInt64(val);
                        }
                        else
                        {
                            try
                            {
                                enumValue = System.Convert.ToInt64(enumString.Trim());
                            }
                            catch (global::System.FormatException)
                            {
                                foreach (string key in _enumValues.Keys)
                                {
                                    if (string.Compare(enumString.Trim(), key, System.StringComparison.OrdinalIgnoreCase) == 0 && _enumValues.TryGetValue(key.Trim(), out val))
                                    {
                                        enumValue = System.Convert.ToInt64(val);
                                        break;
                                    }
                                }
                            }
                        }
                        updatedValue |= enumValue;
                    }
                    catch (global::System.FormatException)
                    {
                        throw new global::System.ArgumentException(value, this.FullName);
                    }
                }
                return System.Convert.ChangeType(updatedValue, System.Enum.GetUnderlyingType(this.UnderlyingType));
            }
            throw new global::System.ArgumentException(value, this.FullName);
        }

        public ObjectFactory ActivatorHandler
        {
            get => _activator;
            set => _activator = value;
        }

        public VoidHandler MapAddHandler
        {
            get => _addToMapMethod;
            set => _addToMapMethod = value;
        }

        public ObjectPairHandler VectorAddHandler
        {
            get => _addToVectorMethod;
            set => _addToVectorMethod = value;
        }

        public ObjectTripleHandler InitializerHandler
        {
            get => _runInitializer;
            set => _runInitializer = value;
        }

        public StringToObjectConverter StringConverterHandler
        {
            get => _createFromStringMethod;
            set => _createFromStringMethod = value;
        }

        public ObjectConverter ValueBoxerHandler
        {
            get => _boxInstanceMethod;
            set => _boxInstanceMethod = value;
        }

        public void SetContentPropertyName(string contentPropertyName)
        {
            _contentPropertyName = contentPropertyName;
        }

        public void MarkAsArray()
        {
            _isArray = true;
        }

        public void MarkAsMarkupExtension()
        {
            _isMarkupExtension = true;
        }

        public void MarkAsBindable()
        {
            _isBindable = true;
        }

        public void MarkAsReturnTypeStub()
        {
            _isReturnTypeStub = true;
        }

        public void MarkAsLocalType()
        {
            _isLocalType = true;
        }

        public void SetItemTypeName(string itemTypeName)
        {
            _itemTypeName = itemTypeName;
        }

        public void SetKeyTypeName(string keyTypeName)
        {
            _keyTypeName = keyTypeName;
        }

        public void SetBoxedType(global::Microsoft.UI.Xaml.Markup.IXamlType boxedType)
        {
            _boxedType = boxedType;
        }

        public object UnboxAs<T>(object enumValue) where T : struct
        {
            return (T)enumValue;
        }

        public void AddMemberName(string shortName)
        {
            if(_memberNames == null)
            {
                _memberNames = new global::System.Collections.Generic.Dictionary<string, string>();
            }
            _memberNames.Add(shortName, this.FullName + ".XamlMember." + shortName);
        }

        public void AddEnumValue(string name, object value)
        {
            if (_enumValues == null)
            {
                _enumValues = new global::System.Collections.Generic.Dictionary<string, object>();
            }
            _enumValues.Add(name, value);
        }

    }

    /// <summary>
    /// XamlMemberInfo
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2605")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::WinRT.WinRTExposedType(typeof(global::WinRT.was_droidtransfer_features_contactsVtableClasses.h))]
    [global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.Markup.IXamlMember")]
    internal class XamlMemberInfo : global::Microsoft.UI.Xaml.Markup.IXamlMember
    {
        XamlTypeInfoProvider _provider;
        string _name;
        bool _isAttachable;
        bool _isDependencyProperty;
        bool _isReadOnly;
        string _typeName;
        string _targetTypeName;
        ObjectMapper _getter;
        ObjectPairVoidHandler _setter;

        public XamlMemberInfo(XamlTypeInfoProvider provider, string name, string typeName)
        {
            _name = name;
            _typeName = typeName;
            _provider = provider;
        }

        public string Name => _name;

        public global::Microsoft.UI.Xaml.Markup.IXamlType Type => _provider.GetXamlTypeByName(_typeName);

        public void SetTargetTypeName(string targetTypeName)
        {
            _targetTypeName = targetTypeName;
        }
        public global::Microsoft.UI.Xaml.Markup.IXamlType TargetType => _provider.GetXamlTypeByName(_targetTypeName);

        public void MarkAsAttachable()
        {
            _isAttachable = true;
        }
        public bool IsAttachable => _isAttachable;

        public void MarkAsDependencyProperty()
        {
            _isDependencyProperty = true;
        }
        public bool IsDependencyProperty => _isDependencyProperty;

        public void MarkAsReadOnly()
        {
            _isReadOnly = true;
        }
        public bool IsReadOnly => _isReadOnly;

        public ObjectMapper ValueGetter
        {
            get => _getter;
            set => _getter = value;
        }
        public object GetValue(object instance)
        {
            if (ValueGetter != null)
            {
                return ValueGetter(instance);
            }
            throw new global::System.InvalidOperationException("GetValue");
        }

        public ObjectPairVoidHandler ValueSetter
        {
            get => _setter;
            set => _setter = value;
        }
        public void SetValue(object instance, object value)
        {
            if (ValueSetter != null)
            {
                ValueSetter(instance, value);
                return;
            }
            throw new global::System.InvalidOperationException("SetValue");
        }
    }
}

#pragma warning restore 1591
