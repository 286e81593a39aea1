/*
 * Describes app types and their members at run time through the Microsoft.UI.Xaml.Markup IXamlType
 * and IXamlMember interfaces. XamlTypeBase answers only with the name and CLR type, and throws
 * NotSupportedException for everything else. RuntimeXamlType overrides those members with state
 * filled in by its Set, Mark and Add methods after construction. Much of its behaviour is handed
 * to static helpers such as CollectionSupport, ConstructorSupport, TypeResolver and
 * MemberResolver, which take this type or the shared XamlTypeInfoProvider. XamlMemberInfo does the
 * same for one member: it resolves its type names through the provider on each access and forwards
 * GetValue and SetValue to resolver and reader/writer helpers.
 */
#line 1 "Generated Source"
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Interop;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using System;
using WinRT;

namespace was.droidtransfer.features.was_droidtransfer_features_XamlTypeInfo
{
    /// <summary>
    /// Minimal IXamlType in which only FullName and UnderlyingType carry data. Every other member
    /// is virtual and throws NotSupportedException unless a subclass overrides it.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2605")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.Markup.IXamlType")]
    [WinRT.WinRTExposedType(typeof(WinRT.was_droidtransfer_featuresVtableClasses.XamlTypeVtable))]
    class XamlTypeBase: global::Microsoft.UI.Xaml.Markup.IXamlType
    {
        string fullName;
        global::System.Type bigType;

        /// <summary>
        /// Both values are stored as given with no null check, so FullName and UnderlyingType can
        /// come back null.
        /// </summary>
        public XamlTypeBase(string fullName, global::System.Type bigType)
        {
            this.fullName = fullName;
            this.bigType = bigType;
        }

        public string FullName => fullName;
        public global::System.Type UnderlyingType => bigType;
        public virtual global::Microsoft.UI.Xaml.Markup.IXamlType BaseType => throw new global::System.NotSupportedException();
        public virtual global::Microsoft.UI.Xaml.Markup.IXamlMember ContentProperty => throw new global::System.NotSupportedException();
        public virtual global::Microsoft.UI.Xaml.Markup.IXamlMember GetMember(string name) { throw new global::System.NotSupportedException(); }
        public virtual bool IsArray => throw new global::System.NotSupportedException();
        public virtual bool IsCollection => throw new global::System.NotSupportedException();
        public virtual bool IsConstructible => throw new global::System.NotSupportedException();
        public virtual bool IsDictionary => throw new global::System.NotSupportedException();
        public virtual bool IsMarkupExtension => throw new global::System.NotSupportedException();
        public virtual bool IsBindable => throw new global::System.NotSupportedException();
        public virtual bool IsReturnTypeStub => throw new global::System.NotSupportedException();
        public virtual bool IsLocalType => throw new global::System.NotSupportedException();
        public virtual global::Microsoft.UI.Xaml.Markup.IXamlType ItemType => throw new global::System.NotSupportedException();
        public virtual global::Microsoft.UI.Xaml.Markup.IXamlType KeyType => throw new global::System.NotSupportedException();
        public virtual global::Microsoft.UI.Xaml.Markup.IXamlType BoxedType => throw new global::System.NotSupportedException();
        public virtual object ActivateInstance() { throw new global::System.NotSupportedException(); }
        public virtual void AddToMap(object instance, object key, object item) { throw new global::System.NotSupportedException(); }
        public virtual void AddToVector(object instance, object item) { throw new global::System.NotSupportedException(); }
        public virtual void RunInitializer() { throw new global::System.NotSupportedException(); }
        public virtual object CreateFromString(string value) { throw new global::System.NotSupportedException(); }
    }


    /// <summary>
    /// IXamlType whose answers come from fields set after construction and from static helper
    /// lookups keyed on this instance. Flags stay false and names stay null until the matching Mark
    /// or Set method runs.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2605")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.Markup.IXamlType")]
    [WinRT.WinRTExposedType(typeof(WinRT.was_droidtransfer_featuresVtableClasses.XamlTypeVtable))]
    class RuntimeXamlType : XamlTypeBase, global::Microsoft.UI.Xaml.Markup.IXamlType
    {
        global::was.droidtransfer.features.was_droidtransfer_features_XamlTypeInfo.XamlTypeInfoProvider xamlTypeInfoProvider;
        global::Microsoft.UI.Xaml.Markup.IXamlType baseType;
        global::Microsoft.UI.Xaml.Markup.IXamlType boxedType;
        bool isArray;
        bool isMarkupExtension;
        bool isBindable;
        bool isReturnTypeStub;
        bool isLocalType;
        string contentPropertyName;
        string itemTypeName;
        string keyTypeName;
        /// <summary>
        /// Maps a short member name to FullName, a dot and that name. It stays null until
        /// AddMemberName is first called.
        /// </summary>
        System.Collections.Generic.Dictionary<string, string> memberNames;
        /// <summary>
        /// Enum field names mapped to their raw values, used by CreateFromString when neither a
        /// string converter nor EnumSupport.eih applies. It stays null until AddEnumValue runs.
        /// </summary>
        System.Collections.Generic.Dictionary<string, object> enumValues;
        CreateInstanceHandler objectActivator;
        InitializeHandler valueParser;
        SetValueHandler initializer;
        SetIndexedValueHandler itemAdder;
        ResolveTypeHandler mapAdder;
        ConvertValueHandler vectorAdder;

        /// <summary>
        /// Only the provider and base type are set here; all other state comes from later Set, Mark
        /// and Add calls.
        /// </summary>
        public RuntimeXamlType(
            global::was.droidtransfer.features.was_droidtransfer_features_XamlTypeInfo.XamlTypeInfoProvider xamlTypeInfoProvider,
            string fullName,
            global::System.Type bigType,
            global::Microsoft.UI.Xaml.Markup.IXamlType baseType) : base(fullName, bigType)
        {
            this.xamlTypeInfoProvider = xamlTypeInfoProvider;
            this.baseType = baseType;
        }


        public override global::Microsoft.UI.Xaml.Markup.IXamlType BaseType => baseType;
        public override bool IsArray => isArray;
        /// <summary>
        /// IsCollection, IsConstructible and IsDictionary are worked out on each read by checking
        /// whether a helper returns non-null for this type. No flag is stored for them.
        /// </summary>
        public override bool IsCollection => CollectionSupport.ehj(this) != null;
        public override bool IsConstructible => ConstructorSupport.ehl(this) != null;
        public override bool IsDictionary => DictionarySupport.ehn(this) != null;
        public override bool IsMarkupExtension => isMarkupExtension;
        public override bool IsBindable => isBindable;
        public override bool IsReturnTypeStub => isReturnTypeStub;
        public override bool IsLocalType => isLocalType;
        public override global::Microsoft.UI.Xaml.Markup.IXamlType BoxedType => boxedType;
        /// <summary>
        /// ContentProperty, ItemType and KeyType keep only names and resolve them through the
        /// provider on every read. A name set later is therefore seen without rebuilding this
        /// object.
        /// </summary>
        public override global::Microsoft.UI.Xaml.Markup.IXamlMember ContentProperty =>
                MemberResolver.ehp(xamlTypeInfoProvider, contentPropertyName);
        public override global::Microsoft.UI.Xaml.Markup.IXamlType ItemType =>
            TypeResolver.dxf(xamlTypeInfoProvider, itemTypeName);
        public override global::Microsoft.UI.Xaml.Markup.IXamlType KeyType =>
            TypeResolver.dxf(xamlTypeInfoProvider, keyTypeName);
        /// <summary>
        /// Passes the same ConstructorSupport.ehl result that IsConstructible tests for null on to
        /// InstanceActivator.ehr.
        /// </summary>
        public override object ActivateInstance() => InstanceActivator.ehr(ConstructorSupport.ehl(this));


        /// <summary>
        /// Returns null when no member was ever added and when the short name is unknown. A known
        /// name is expanded to its full form before MemberResolver.ehp looks it up, and once
        /// members exist the lookup is case-sensitive.
        /// </summary>
        public override global::Microsoft.UI.Xaml.Markup.IXamlMember GetMember(string name)
        {
            if (memberNames == null)
            {
                return null;
            }
            if (memberNames.TryGetValue(name, out string longMemberName))
            {
                return MemberResolver.ehp(xamlTypeInfoProvider, longMemberName);
            }
            return null;
        }
        /// <summary>
        /// AddToMap and AddToVector hand the same helper results that IsDictionary and IsCollection
        /// test to the matching adder, together with the instance and item.
        /// </summary>
        public override void AddToMap(object instance, object key, object item) =>
            DictionaryAdder.eht(DictionarySupport.ehn(this), instance, key, item);
        public override void AddToVector(object instance, object item) =>
            global::was.droidtransfer.features.was_droidtransfer_features_XamlTypeInfo.VectorAdder.ehv(CollectionSupport.ehj(this), instance, item);
        public override void RunInitializer() =>
            InitializerRunner.ehz(InitializerResolver.ehx(this));
        /// <summary>
        /// Tries three sources in order. First a string converter from StringConverterResolver.eib,
        /// whose result is boxed through ConvertedValueBoxer.eif; then EnumSupport.eih with
        /// EnumParser.eij; then the enumValues table. If none applies it throws ArgumentException,
        /// with the input as message and FullName as parameter name.
        /// </summary>
        public override object CreateFromString(string value)
        {
            if ((object)StringConverterResolver.eib(this) != null)
            {
                return ConvertedValueBoxer.eif(ConverterSource.eid(this), (object)StringConverterResolver.eib(this).CreateFromString(value));
            }
            else if (EnumSupport.eih(this) != null)
            {
                return EnumParser.eij(EnumSupport.eih(this), value);
            }
            else if (enumValues != null)
            {
                // Comma-separated parts are ORed together so that flag combinations parse. Example
                // with Left=1 and Right=2: "left, 4" splits into "left", matched ignoring case to
                // 1, and "4", read as a number, giving 1 | 4 = 5.
                long compositeValue = 0;
                foreach (string enumValue in value.Split(new char[] { ',' }))
                {
                    object rawEnumFieldValue;
                    long longValue = 0;
                    try
                    {
                        // An exact, case-sensitive name match is tried first. Only on a miss is
                        // the text read as a number, and only if that fails is it compared
                        // ignoring case.
                        if (enumValues.TryGetValue(enumValue.Trim(), out rawEnumFieldValue))
                        {
                            longValue = Convert.ToInt64(rawEnumFieldValue);
                        }
                        else
                        {
                            // We can't parse a number so we'll try again below using the
                            // case-insenstive string name of the value instead.
                            // Throws a FormatException if this also fails.
                            try
                            {
                                longValue = Convert.ToInt64(enumValue.Trim());
                            }
                            // Need to do an inefficient string comparison to find the
                            // matching enum field name since XAML allows the case of a
                            // string to not match the case of the enum value.
                            catch (FormatException)
                            {
                                // A part that matches no name, even ignoring case, leaves
                                // longValue at 0, so it adds nothing to the result instead of
                                // raising an error.
                                foreach (string enumFieldName in enumValues.Keys)
                                {
                                    if (string.Compare(
                                        enumValue.Trim(),
                                        enumFieldName,
                                        StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        if (enumValues.TryGetValue(enumFieldName.Trim(), out rawEnumFieldValue))
                                        {
                                            longValue = Convert.ToInt64(rawEnumFieldValue);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        compositeValue = compositeValue | longValue;
                    }
                    catch (FormatException)
                    {
                        // Reached when converting a stored enum value throws FormatException,
                        // since the inner catch covers only the numeric parse of the part text. An
                        // OverflowException from a number too large for a long is not caught here.
                        throw new ArgumentException(value, (this as global::Microsoft.UI.Xaml.Markup.IXamlType).FullName);
                    }
                }
                // Converts the combined long to the underlying integral type of the enum from
                // EnumTypeProvider.ein and returns a boxed integer, not an enum value. ChangeType
                // throws OverflowException if the value does not fit, for example 300 for a
                // byte-based enum.
                return Convert.ChangeType(compositeValue, System.Enum.GetUnderlyingType(EnumTypeProvider.ein(this)));
            }
            else
            {
                throw new ArgumentException(value, (this as global::Microsoft.UI.Xaml.Markup.IXamlType).FullName);
            }
        }
        /// <summary>
        /// Plain get/set slots for handler delegates; no code in this class invokes them.
        /// </summary>
        public CreateInstanceHandler ObjectActivator
        {
            get => this.objectActivator;
            set => this.objectActivator = value;
        }
        public InitializeHandler ValueParser
        {
            get => this.valueParser;
            set => this.valueParser = value;
        }
        public SetValueHandler Initializer
        {
            get => this.initializer;
            set => this.initializer = value;
        }
        public SetIndexedValueHandler ItemAdder
        {
            get => this.itemAdder;
            set => this.itemAdder = value;
        }
        public ResolveTypeHandler MapAdder
        {
            get => this.mapAdder;
            set => this.mapAdder = value;
        }
        public ConvertValueHandler VectorAdder
        {
            get => this.vectorAdder;
            set => this.vectorAdder = value;
        }



        /// <summary>
        /// Only the name is kept here; ContentProperty resolves it through the provider on each
        /// read.
        /// </summary>
        public void SetContentPropertyName(string contentPropertyName)
        {
            this.contentPropertyName = contentPropertyName;
        }

        // IsArray of type System.Boolean
        public void MarkAsArray()
        {
            // The Mark methods only ever set their flag to true, and nothing in this class clears
            // one.
            isArray = true;
        }

        // IsMarkupExtension of type System.Boolean
        public void MarkAsMarkupExtension()
        {
            isMarkupExtension = true;
        }

        // IsBindable of type System.Boolean
        public void MarkAsBindable()
        {
            isBindable = true;
        }

        // IsReturnTypeStub of type System.Boolean
        public void MarkAsReturnTypeStub()
        {
            isReturnTypeStub = true;
        }

        // IsLocalType of type System.Boolean
        public void MarkAsLocalType()
        {
            isLocalType = true;
        }

        // ItemType of type System.String
        public void SetItemTypeName(string itemTypeName)
        {
            this.itemTypeName = itemTypeName;
        }

        // KeyType of type System.String
        public void SetKeyTypeName(string keyTypeName)
        {
            this.keyTypeName = keyTypeName;
        }

        public void SetBoxedType(global::Microsoft.UI.Xaml.Markup.IXamlType boxedType)
        {
            this.boxedType = boxedType;
        }




        /// <summary>
        /// Casts the object to the value type T0 and boxes it again. An object that is not a boxed
        /// T0 throws InvalidCastException, and null throws NullReferenceException.
        /// </summary>
        public object Unbox<T0>(object value) where T0 : struct
        {
            return
                ((T0)(value));
        }

        // Adds member name to the dictionary for XAML parsing
        public void AddMemberName(string shortName)
        {
            if (memberNames == null)
            {
                memberNames = new System.Collections.Generic.Dictionary<string, string>();
            }
            // Dictionary.Add throws ArgumentException on a repeated short name, so each member can
            // be registered once. Example: on a type named N.C, adding Width stores Width mapped
            // to N.C.Width.
            memberNames.Add(shortName, (this as global::Microsoft.UI.Xaml.Markup.IXamlType).FullName + "." + shortName);
        }

        // Adds enum value to the dictionary for XAML parsing
        public void AddEnumValue(string name, object value)
        {
            if (enumValues == null)
            {
                enumValues = new System.Collections.Generic.Dictionary<string, object>();
            }
            // Same duplicate rule as AddMemberName: adding one name twice throws
            // ArgumentException.
            enumValues.Add(name, value);
        }
    }


    /// <summary>
    /// Describes one member. Its name and type name are fixed at construction, while the target
    /// type, flags and accessor delegates are set afterwards.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2605")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.Markup.IXamlMember")]
    [WinRT.WinRTExposedType(typeof(WinRT.was_droidtransfer_featuresVtableClasses.XamlMemberVtable))]
    class XamlMemberInfo : global::Microsoft.UI.Xaml.Markup.IXamlMember
    {
        global::was.droidtransfer.features.was_droidtransfer_features_XamlTypeInfo.XamlTypeInfoProvider xamlTypeInfoProvider;
        bool isAttachable;
        bool isDependencyProperty;
        bool isReadOnly;
        string typeName;
        string targetTypeName;
        GetValueHandler getterAccessor;
        AttachHandler setterAccessor;

        public XamlMemberInfo(global::was.droidtransfer.features.was_droidtransfer_features_XamlTypeInfo.XamlTypeInfoProvider xamlTypeInfoProvider, string name, string typeName)
        {
            this.Name = name;
            this.typeName = typeName;
            this.xamlTypeInfoProvider = xamlTypeInfoProvider;
        }

        public string Name { get; }
        /// <summary>
        /// Resolved through the provider on every read, not cached, so it follows whatever the
        /// provider returns at that moment.
        /// </summary>
        public global::Microsoft.UI.Xaml.Markup.IXamlType Type => TypeResolver.dxf(xamlTypeInfoProvider, typeName);


        public void SetTargetTypeName(string targetTypeName)
        {
            this.targetTypeName = targetTypeName;
        }

        /// <summary>
        /// Stays null-named until SetTargetTypeName runs, so what it returns before then depends on
        /// how TypeResolver.dxf handles a null name.
        /// </summary>
        public global::Microsoft.UI.Xaml.Markup.IXamlType TargetType => TypeResolver.dxf(xamlTypeInfoProvider, targetTypeName);

        // IsAttachable of type System.Boolean
        public void MarkAsAttachable()
        {
            isAttachable = true;
        }

        public bool IsAttachable => isAttachable;

        // IsDependencyProperty of type System.Boolean
        public void MarkAsDependencyProperty()
        {
            isDependencyProperty = true;
        }

        public bool IsDependencyProperty => isDependencyProperty;

        // IsReadOnly of type System.Boolean
        public void MarkAsReadOnly()
        {
            isReadOnly = true;
        }

        public bool IsReadOnly => isReadOnly;



        public GetValueHandler GetterAccessor
        {
            get => this.getterAccessor;
            set => this.getterAccessor = value;
        }



        /// <summary>
        /// Reads through ValueReader.eir when MemberGetterResolver.eip gives a non-null result,
        /// calling eip a second time to get it. Otherwise it throws InvalidOperationException with
        /// the message GetValue.
        /// </summary>
        public object GetValue(object instance)
        {
            if (MemberGetterResolver.eip(this) != null)
            {
                return ValueReader.eir(MemberGetterResolver.eip(this), instance);
            }
            throw new global::System.InvalidOperationException("GetValue");
        }

        public AttachHandler SetterAccessor
        {
            get => this.setterAccessor;
            set => this.setterAccessor = value;
        }

        /// <summary>
        /// Mirrors GetValue: it writes through ValueWriter.eiv when MemberSetterResolver.eit is
        /// non-null, and otherwise throws InvalidOperationException with the message SetValue.
        /// </summary>
        public void SetValue(object instance, object value)
        {
            if (MemberSetterResolver.eit(this) != null)
            {
                ValueWriter.eiv(MemberSetterResolver.eit(this), instance, value);
                return;
            }
            throw new global::System.InvalidOperationException("SetValue");
        }
    }
}
