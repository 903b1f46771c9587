#nullable enable
namespace PRIDARA.WinUI.PRIDARA_WinUI_XamlTypeInfo
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2506")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    internal partial class XamlTypeInfoProvider
    {
        private global::System.Collections.Generic.Dictionary<string, global::Microsoft.UI.Xaml.Markup.IXamlType> _xamlTypeCacheByName = new global::System.Collections.Generic.Dictionary<string, global::Microsoft.UI.Xaml.Markup.IXamlType>();
        private global::System.Collections.Generic.Dictionary<global::System.Type, global::Microsoft.UI.Xaml.Markup.IXamlType> _xamlTypeCacheByType = new global::System.Collections.Generic.Dictionary<global::System.Type, global::Microsoft.UI.Xaml.Markup.IXamlType>();
        private global::System.Collections.Generic.Dictionary<string, global::Microsoft.UI.Xaml.Markup.IXamlMember> _xamlMembers = new global::System.Collections.Generic.Dictionary<string, global::Microsoft.UI.Xaml.Markup.IXamlMember>();

        private static class CreateFromStringCache
        {
            public static CreateFromStringMethod? Method;
        }
    }



    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2506")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.Markup.IXamlType")]
    [global::WinRT.WinRTExposedType(typeof(global::WinRT.PRIDARA_WinUIVtableClasses.PRIDARA_WinUI_PRIDARA_WinUI_XamlTypeInfo_XamlUserTypeWinRTTypeDetails))]
    internal class XamlSystemBaseType : global::Microsoft.UI.Xaml.Markup.IXamlType
    {
        string _fullName;
        global::System.Type _underlyingType;
        public XamlSystemBaseType(string fullName, global::System.Type underlyingType)
        {
            _fullName = fullName;
            _underlyingType = underlyingType;
        }

        public string FullName { get => _fullName; }

        public global::System.Type UnderlyingType { get => _underlyingType; }

        public virtual global::Microsoft.UI.Xaml.Markup.IXamlType BaseType{ get => throw new global::System.NotSupportedException();}
        public virtual global::Microsoft.UI.Xaml.Markup.IXamlMember ContentProperty{ get => throw new global::System.NotSupportedException();}
        public virtual global::Microsoft.UI.Xaml.Markup.IXamlMember GetMember(string name){throw new global::System.NotSupportedException();}
        public virtual bool IsArray{ get => throw new global::System.NotSupportedException();}
        public virtual bool IsCollection{ get => throw new global::System.NotSupportedException();}
        public virtual bool IsConstructible{ get => throw new global::System.NotSupportedException();}
        public virtual bool IsDictionary{ get => throw new global::System.NotSupportedException();}
        public virtual bool IsMarkupExtension{ get => throw new global::System.NotSupportedException();}
        public virtual bool IsBindable{ get => throw new global::System.NotSupportedException();}
        public virtual bool IsReturnTypeStub{ get => throw new global::System.NotSupportedException();}
        public virtual bool IsLocalType{ get => throw new global::System.NotSupportedException();}
        public virtual global::Microsoft.UI.Xaml.Markup.IXamlType ItemType{ get => throw new global::System.NotSupportedException();}
        public virtual global::Microsoft.UI.Xaml.Markup.IXamlType KeyType{ get => throw new global::System.NotSupportedException();}
        public virtual global::Microsoft.UI.Xaml.Markup.IXamlType BoxedType{ get => throw new global::System.NotSupportedException();}
        public virtual object ActivateInstance(){throw new global::System.NotSupportedException();}
        public virtual void AddToMap(object instance, object key, object item){throw new global::System.NotSupportedException();}
        public virtual void AddToVector(object instance, object item){throw new global::System.NotSupportedException();}
        public virtual void RunInitializer(){throw new global::System.NotSupportedException();}
        public virtual object CreateFromString(string input){throw new global::System.NotSupportedException();}
    }
}
