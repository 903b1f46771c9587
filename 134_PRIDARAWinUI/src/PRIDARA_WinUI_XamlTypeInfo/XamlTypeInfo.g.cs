#pragma warning disable 1591
#if NET5_0 || NETCOREAPP3_0 || NETCOREAPP3_1
#pragma warning disable 0169 // Field is never used
#endif
namespace PRIDARA.WinUI.PRIDARA_WinUI_XamlTypeInfo
{
    using System;

    internal partial class XamlTypeInfoProvider
    {
        private Microsoft.UI.Xaml.Markup.IXamlType CreateXamlType(int typeIndex)
        {
            XamlSystemBaseType xamlType = null;
            XamlUserType xamlUserType;
            string typeName = _typeNameTable[typeIndex];
            global::System.Type userType = _typeTable[typeIndex];

            switch (typeIndex)
            {

            case 0:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.ResourceDictionary")) {
                    Activator = Activate_0_XamlControlsResources,
                    StaticInitializer = StaticInitializer_0_XamlControlsResources,
                    DictionaryAdd =  MapAdd_0_XamlControlsResources
                };
                xamlUserType.AddMemberName("UseCompactResources");
                xamlType = xamlUserType;
                break;

            case 1:
                xamlType = new XamlSystemBaseType(typeName, userType);
                break;

            case 2:
                xamlType = new XamlSystemBaseType(typeName, userType);
                break;

            case 3:
                xamlType = new XamlSystemBaseType(typeName, userType);
                break;

            case 4:
                xamlType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Button")) {
                    Activator = Activate_4_DropDownButton,
                    StaticInitializer = StaticInitializer_4_DropDownButton
                };
                break;

            case 5:
                xamlType = new XamlSystemBaseType(typeName, userType);
                break;

            case 6:
                xamlType = new XamlSystemBaseType(typeName, userType);
                break;

            case 7:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl")) {
                    Activator = Activate_7_DropDownButton,
                    StaticInitializer = StaticInitializer_7_DropDownButton
                };
                xamlUserType.AddMemberName("SelectedItem");
                xamlUserType.AddMemberName("ItemsSource");
                xamlUserType.SetIsLocalType();
                xamlType = xamlUserType;
                break;

            case 8:
                xamlType = new XamlSystemBaseType(typeName, userType);
                break;

            case 9:
                xamlType = new XamlSystemBaseType(typeName, userType);
                break;

            case 10:
                xamlUserType = new XamlUserType(this, typeName, userType, null) {
                    StaticInitializer = StaticInitializer_10_IEnumerable
                };
                xamlUserType.SetIsReturnTypeStub();
                xamlType = xamlUserType;
                break;

            case 11:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl")) {
                    Activator = Activate_11_Expander,
                    StaticInitializer = StaticInitializer_11_Expander
                };
                xamlUserType.AddMemberName("Header");
                xamlUserType.AddMemberName("IsExpanded");
                xamlUserType.AddMemberName("HeaderTemplate");
                xamlUserType.AddMemberName("ExpandDirection");
                xamlUserType.AddMemberName("HeaderTemplateSelector");
                xamlUserType.AddMemberName("TemplateSettings");
                xamlType = xamlUserType;
                break;

            case 12:
                xamlType = new XamlSystemBaseType(typeName, userType);
                break;

            case 13:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum")) {
                    StaticInitializer = StaticInitializer_13_ExpandDirection
                };
                xamlUserType.AddEnumValue("Down", Microsoft.UI.Xaml.Controls.ExpandDirection.Down);
                xamlUserType.AddEnumValue("Up", Microsoft.UI.Xaml.Controls.ExpandDirection.Up);
                xamlType = xamlUserType;
                break;

            case 14:
                xamlType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType")) {
                    StaticInitializer = StaticInitializer_14_Enum
                };
                break;

            case 15:
                xamlType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Object")) {
                    StaticInitializer = StaticInitializer_15_ValueType
                };
                break;

            case 16:
                xamlType = new XamlSystemBaseType(typeName, userType);
                break;

            case 17:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject")) {
                    StaticInitializer = StaticInitializer_17_ExpanderTemplateSettings
                };
                xamlUserType.SetIsReturnTypeStub();
                xamlType = xamlUserType;
                break;

            case 18:
                xamlType = new XamlSystemBaseType(typeName, userType);
                break;

            case 19:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control")) {
                    Activator = Activate_19_TreeView,
                    StaticInitializer = StaticInitializer_19_TreeView
                };
                xamlUserType.AddMemberName("ItemsSource");
                xamlUserType.AddMemberName("ItemTemplate");
                xamlUserType.AddMemberName("CanDragItems");
                xamlUserType.AddMemberName("CanReorderItems");
                xamlUserType.AddMemberName("ItemContainerStyle");
                xamlUserType.AddMemberName("ItemContainerStyleSelector");
                xamlUserType.AddMemberName("ItemContainerTransitions");
                xamlUserType.AddMemberName("ItemTemplateSelector");
                xamlUserType.AddMemberName("RootNodes");
                xamlUserType.AddMemberName("SelectedItem");
                xamlUserType.AddMemberName("SelectedItems");
                xamlUserType.AddMemberName("SelectedNode");
                xamlUserType.AddMemberName("SelectedNodes");
                xamlUserType.AddMemberName("SelectionMode");
                xamlType = xamlUserType;
                break;

            case 20:
                xamlType = new XamlSystemBaseType(typeName, userType);
                break;

            case 21:
                xamlType = new XamlSystemBaseType(typeName, userType);
                break;

            case 22:
                xamlType = new XamlSystemBaseType(typeName, userType);
                break;

            case 23:
                xamlType = new XamlSystemBaseType(typeName, userType);
                break;

            case 24:
                xamlUserType = new XamlUserType(this, typeName, userType, null) {
                    StaticInitializer = StaticInitializer_24_IList,
                    CollectionAdd =  VectorAdd_24_IList
                };
                xamlUserType.SetIsReturnTypeStub();
                xamlType = xamlUserType;
                break;

            case 25:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject")) {
                    Activator = Activate_25_TreeViewNode,
                    StaticInitializer = StaticInitializer_25_TreeViewNode
                };
                xamlUserType.AddMemberName("Children");
                xamlUserType.AddMemberName("Content");
                xamlUserType.AddMemberName("Depth");
                xamlUserType.AddMemberName("HasChildren");
                xamlUserType.AddMemberName("HasUnrealizedChildren");
                xamlUserType.AddMemberName("IsExpanded");
                xamlUserType.AddMemberName("Parent");
                xamlUserType.SetIsBindable();
                xamlType = xamlUserType;
                break;

            case 26:
                xamlType = new XamlSystemBaseType(typeName, userType);
                break;

            case 27:
                xamlUserType = new XamlUserType(this, typeName, userType, null) {
                    StaticInitializer = StaticInitializer_27_IList,
                    CollectionAdd =  VectorAdd_27_IList
                };
                xamlUserType.SetIsReturnTypeStub();
                xamlType = xamlUserType;
                break;

            case 28:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum")) {
                    StaticInitializer = StaticInitializer_28_TreeViewSelectionMode
                };
                xamlUserType.AddEnumValue("None", Microsoft.UI.Xaml.Controls.TreeViewSelectionMode.None);
                xamlUserType.AddEnumValue("Single", Microsoft.UI.Xaml.Controls.TreeViewSelectionMode.Single);
                xamlUserType.AddEnumValue("Multiple", Microsoft.UI.Xaml.Controls.TreeViewSelectionMode.Multiple);
                xamlType = xamlUserType;
                break;

            case 29:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ListViewItem")) {
                    Activator = Activate_29_TreeViewItem,
                    StaticInitializer = StaticInitializer_29_TreeViewItem
                };
                xamlUserType.AddMemberName("ItemsSource");
                xamlUserType.AddMemberName("CollapsedGlyph");
                xamlUserType.AddMemberName("ExpandedGlyph");
                xamlUserType.AddMemberName("GlyphBrush");
                xamlUserType.AddMemberName("GlyphOpacity");
                xamlUserType.AddMemberName("GlyphSize");
                xamlUserType.AddMemberName("HasUnrealizedChildren");
                xamlUserType.AddMemberName("IsExpanded");
                xamlUserType.AddMemberName("TreeViewItemTemplateSettings");
                xamlType = xamlUserType;
                break;

            case 30:
                xamlType = new XamlSystemBaseType(typeName, userType);
                break;

            case 31:
                xamlType = new XamlSystemBaseType(typeName, userType);
                break;

            case 32:
                xamlType = new XamlSystemBaseType(typeName, userType);
                break;

            case 33:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject")) {
                    StaticInitializer = StaticInitializer_33_TreeViewItemTemplateSettings
                };
                xamlUserType.SetIsReturnTypeStub();
                xamlType = xamlUserType;
                break;

            case 34:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl")) {
                    Activator = Activate_34_ExpanderView,
                    StaticInitializer = StaticInitializer_34_ExpanderView
                };
                xamlUserType.AddMemberName("Header");
                xamlUserType.AddMemberName("ItemsSource");
                xamlUserType.AddMemberName("IsExpanded");
                xamlUserType.SetIsLocalType();
                xamlType = xamlUserType;
                break;

            case 35:
                xamlUserType = new XamlUserType(this, typeName, userType, null) {
                    StaticInitializer = StaticInitializer_35_IEnumerable
                };
                xamlUserType.SetIsReturnTypeStub();
                xamlType = xamlUserType;
                break;

            case 36:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl")) {
                    Activator = Activate_36_HomePageLogo,
                    StaticInitializer = StaticInitializer_36_HomePageLogo
                };
                xamlUserType.SetIsLocalType();
                xamlType = xamlUserType;
                break;

            case 37:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Primitives.RangeBase")) {
                    Activator = Activate_37_ProgressBar,
                    StaticInitializer = StaticInitializer_37_ProgressBar
                };
                xamlUserType.AddMemberName("IsIndeterminate");
                xamlUserType.AddMemberName("ShowError");
                xamlUserType.AddMemberName("ShowPaused");
                xamlUserType.AddMemberName("TemplateSettings");
                xamlType = xamlUserType;
                break;

            case 38:
                xamlType = new XamlSystemBaseType(typeName, userType);
                break;

            case 39:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject")) {
                    StaticInitializer = StaticInitializer_39_ProgressBarTemplateSettings
                };
                xamlUserType.SetIsReturnTypeStub();
                xamlType = xamlUserType;
                break;

            case 40:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl")) {
                    Activator = Activate_40_ProgressIndicator,
                    StaticInitializer = StaticInitializer_40_ProgressIndicator
                };
                xamlUserType.SetIsLocalType();
                xamlType = xamlUserType;
                break;

            case 41:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl")) {
                    Activator = Activate_41_ActionTile,
                    StaticInitializer = StaticInitializer_41_ActionTile
                };
                xamlUserType.AddMemberName("ActionCommand");
                xamlUserType.AddMemberName("ActiveImage");
                xamlUserType.AddMemberName("InActiveImage");
                xamlUserType.AddMemberName("HeaderText");
                xamlUserType.AddMemberName("ActionTextForeground");
                xamlUserType.AddMemberName("IsActive");
                xamlUserType.SetIsLocalType();
                xamlType = xamlUserType;
                break;

            case 42:
                xamlUserType = new XamlUserType(this, typeName, userType, null) {
                    StaticInitializer = StaticInitializer_42_ICommand
                };
                xamlUserType.SetIsReturnTypeStub();
                xamlType = xamlUserType;
                break;

            case 43:
                xamlType = new XamlSystemBaseType(typeName, userType);
                break;

            case 44:
                xamlType = new XamlSystemBaseType(typeName, userType);
                break;

            case 45:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Object")) {
                    Activator = Activate_45_ProximityToBrushConverter,
                    StaticInitializer = StaticInitializer_45_ProximityToBrushConverter
                };
                xamlUserType.SetIsLocalType();
                xamlType = xamlUserType;
                break;

            case 46:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Object")) {
                    Activator = Activate_46_ResourceStringConverter,
                    StaticInitializer = StaticInitializer_46_ResourceStringConverter
                };
                xamlUserType.SetIsLocalType();
                xamlType = xamlUserType;
                break;

            case 47:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl")) {
                    Activator = Activate_47_ClosenessInfo,
                    StaticInitializer = StaticInitializer_47_ClosenessInfo
                };
                xamlUserType.AddMemberName("Items");
                xamlUserType.SetIsLocalType();
                xamlType = xamlUserType;
                break;

            case 48:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Collections.ObjectModel.Collection`1<String>")) {
                    StaticInitializer = StaticInitializer_48_ObservableCollection,
                    CollectionAdd =  VectorAdd_48_ObservableCollection
                };
                xamlUserType.SetIsReturnTypeStub();
                xamlType = xamlUserType;
                break;

            case 49:
                xamlType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Object")) {
                    Activator = Activate_49_Collection,
                    StaticInitializer = StaticInitializer_49_Collection,
                    CollectionAdd =  VectorAdd_49_Collection
                };
                break;

            case 50:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl")) {
                    Activator = Activate_50_Compass,
                    StaticInitializer = StaticInitializer_50_Compass
                };
                xamlUserType.AddMemberName("TargetLocation");
                xamlUserType.AddMemberName("CurrentLocation");
                xamlUserType.AddMemberName("Rssi");
                xamlUserType.AddMemberName("Distance");
                xamlUserType.SetIsLocalType();
                xamlType = xamlUserType;
                break;

            case 51:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Object")) {
                    StaticInitializer = StaticInitializer_51_Coordinate
                };
                xamlUserType.SetIsReturnTypeStub();
                xamlUserType.SetIsLocalType();
                xamlType = xamlUserType;
                break;

            case 52:
                xamlType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("CommunityToolkit.WinUI.Converters.EmptyCollectionToObjectConverter")) {
                    Activator = Activate_52_CollectionVisibilityConverter,
                    StaticInitializer = StaticInitializer_52_CollectionVisibilityConverter
                };
                break;

            case 53:
                xamlType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("CommunityToolkit.WinUI.Converters.EmptyObjectToObjectConverter")) {
                    Activator = Activate_53_EmptyCollectionToObjectConverter,
                    StaticInitializer = StaticInitializer_53_EmptyCollectionToObjectConverter
                };
                break;

            case 54:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject")) {
                    Activator = Activate_54_EmptyObjectToObjectConverter,
                    StaticInitializer = StaticInitializer_54_EmptyObjectToObjectConverter
                };
                xamlUserType.AddMemberName("EmptyValue");
                xamlUserType.AddMemberName("NotEmptyValue");
                xamlType = xamlUserType;
                break;

            case 55:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl")) {
                    Activator = Activate_55_FmdUITemplate,
                    StaticInitializer = StaticInitializer_55_FmdUITemplate
                };
                xamlUserType.AddMemberName("HeaderSub");
                xamlUserType.AddMemberName("SubHeader");
                xamlUserType.AddMemberName("ContentView");
                xamlUserType.AddMemberName("Actions");
                xamlUserType.SetIsLocalType();
                xamlType = xamlUserType;
                break;

            case 56:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Collections.ObjectModel.Collection`1<PRIDARA.WinUI.FindMyDevice.Components.ActionTile>")) {
                    StaticInitializer = StaticInitializer_56_ObservableCollection,
                    CollectionAdd =  VectorAdd_56_ObservableCollection
                };
                xamlUserType.SetIsReturnTypeStub();
                xamlType = xamlUserType;
                break;

            case 57:
                xamlType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Object")) {
                    Activator = Activate_57_Collection,
                    StaticInitializer = StaticInitializer_57_Collection,
                    CollectionAdd =  VectorAdd_57_Collection
                };
                break;

            case 58:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog")) {
                    Activator = Activate_58_HuntStopDialog,
                    StaticInitializer = StaticInitializer_58_HuntStopDialog
                };
                xamlUserType.AddMemberName("IsOkClicked");
                xamlUserType.SetIsLocalType();
                xamlType = xamlUserType;
                break;

            case 59:
                xamlType = new XamlSystemBaseType(typeName, userType);
                break;

            case 60:
                xamlType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("CommunityToolkit.WinUI.Converters.BoolToObjectConverter")) {
                    Activator = Activate_60_BoolToVisibilityConverter,
                    StaticInitializer = StaticInitializer_60_BoolToVisibilityConverter
                };
                break;

            case 61:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject")) {
                    Activator = Activate_61_BoolToObjectConverter,
                    StaticInitializer = StaticInitializer_61_BoolToObjectConverter
                };
                xamlUserType.AddMemberName("TrueValue");
                xamlUserType.AddMemberName("FalseValue");
                xamlType = xamlUserType;
                break;

            case 62:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl")) {
                    Activator = Activate_62_ShimmeringPlaceHolder,
                    StaticInitializer = StaticInitializer_62_ShimmeringPlaceHolder
                };
                xamlUserType.SetIsLocalType();
                xamlType = xamlUserType;
                break;

            case 63:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl")) {
                    Activator = Activate_63_MapHostControl,
                    StaticInitializer = StaticInitializer_63_MapHostControl
                };
                xamlUserType.AddMemberName("ProximityLabels");
                xamlUserType.AddMemberName("IsMapAvailable");
                xamlUserType.SetIsLocalType();
                xamlType = xamlUserType;
                break;

            case 64:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl")) {
                    Activator = Activate_64_ResultsContent,
                    StaticInitializer = StaticInitializer_64_ResultsContent
                };
                xamlUserType.AddMemberName("Header");
                xamlUserType.AddMemberName("ContentView");
                xamlUserType.SetIsLocalType();
                xamlType = xamlUserType;
                break;

            case 65:
                xamlType = new XamlSystemBaseType(typeName, userType);
                break;

            case 66:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl")) {
                    Activator = Activate_66_SearchTextBox,
                    StaticInitializer = StaticInitializer_66_SearchTextBox
                };
                xamlUserType.AddMemberName("SearchText");
                xamlUserType.AddMemberName("SearchCommand");
                xamlUserType.AddMemberName("IsSearchIconVisible");
                xamlUserType.AddMemberName("PlaceHolderText");
                xamlUserType.AddMemberName("IsSearchTooltipVisible");
                xamlUserType.SetIsLocalType();
                xamlType = xamlUserType;
                break;

            case 67:
                xamlType = new XamlSystemBaseType(typeName, userType);
                break;

            case 68:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog")) {
                    StaticInitializer = StaticInitializer_68_TrackDeviceDialog
                };
                xamlUserType.AddMemberName("CommandType");
                xamlUserType.AddMemberName("MessageText");
                xamlUserType.AddMemberName("IsSendClicked");
                xamlUserType.SetIsLocalType();
                xamlType = xamlUserType;
                break;

            case 69:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control")) {
                    Activator = Activate_69_InfoBar,
                    StaticInitializer = StaticInitializer_69_InfoBar
                };
                xamlUserType.SetContentPropertyName("Microsoft.UI.Xaml.Controls.InfoBar.Content");
                xamlUserType.AddMemberName("Content");
                xamlUserType.AddMemberName("IsOpen");
                xamlUserType.AddMemberName("IsClosable");
                xamlUserType.AddMemberName("ActionButton");
                xamlUserType.AddMemberName("CloseButtonCommand");
                xamlUserType.AddMemberName("CloseButtonCommandParameter");
                xamlUserType.AddMemberName("CloseButtonStyle");
                xamlUserType.AddMemberName("ContentTemplate");
                xamlUserType.AddMemberName("IconSource");
                xamlUserType.AddMemberName("IsIconVisible");
                xamlUserType.AddMemberName("Message");
                xamlUserType.AddMemberName("Severity");
                xamlUserType.AddMemberName("TemplateSettings");
                xamlUserType.AddMemberName("Title");
                xamlType = xamlUserType;
                break;

            case 70:
                xamlType = new XamlSystemBaseType(typeName, userType);
                break;

            case 71:
                xamlType = new XamlSystemBaseType(typeName, userType);
                break;

            case 72:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum")) {
                    StaticInitializer = StaticInitializer_72_InfoBarSeverity
                };
                xamlUserType.AddEnumValue("Informational", Microsoft.UI.Xaml.Controls.InfoBarSeverity.Informational);
                xamlUserType.AddEnumValue("Success", Microsoft.UI.Xaml.Controls.InfoBarSeverity.Success);
                xamlUserType.AddEnumValue("Warning", Microsoft.UI.Xaml.Controls.InfoBarSeverity.Warning);
                xamlUserType.AddEnumValue("Error", Microsoft.UI.Xaml.Controls.InfoBarSeverity.Error);
                xamlType = xamlUserType;
                break;

            case 73:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject")) {
                    StaticInitializer = StaticInitializer_73_InfoBarTemplateSettings
                };
                xamlUserType.SetIsReturnTypeStub();
                xamlType = xamlUserType;
                break;

            case 74:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.StyleSelector")) {
                    Activator = Activate_74_ListViewStyleSelector,
                    StaticInitializer = StaticInitializer_74_ListViewStyleSelector
                };
                xamlUserType.AddMemberName("NormalStyle");
                xamlUserType.AddMemberName("HuntedStyle");
                xamlUserType.SetIsLocalType();
                xamlType = xamlUserType;
                break;

            case 75:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page")) {
                    Activator = Activate_75_AddDevicePage,
                    StaticInitializer = StaticInitializer_75_AddDevicePage
                };
                xamlUserType.SetIsLocalType();
                xamlType = xamlUserType;
                break;

            case 76:
                xamlType = new XamlSystemBaseType(typeName, userType);
                break;

            case 77:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page")) {
                    Activator = Activate_77_LoginPage,
                    StaticInitializer = StaticInitializer_77_LoginPage
                };
                xamlUserType.SetIsLocalType();
                xamlType = xamlUserType;
                break;

            case 78:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page")) {
                    Activator = Activate_78_MessagePage,
                    StaticInitializer = StaticInitializer_78_MessagePage
                };
                xamlUserType.SetIsLocalType();
                xamlType = xamlUserType;
                break;

            case 79:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page")) {
                    Activator = Activate_79_ResultsMapPage,
                    StaticInitializer = StaticInitializer_79_ResultsMapPage
                };
                xamlUserType.SetIsLocalType();
                xamlType = xamlUserType;
                break;

            case 80:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page")) {
                    Activator = Activate_80_ResultsSummaryPage,
                    StaticInitializer = StaticInitializer_80_ResultsSummaryPage
                };
                xamlUserType.SetIsLocalType();
                xamlType = xamlUserType;
                break;

            case 81:
                xamlType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Object")) {
                    Activator = Activate_81_BoolNegationConverter,
                    StaticInitializer = StaticInitializer_81_BoolNegationConverter
                };
                break;

            case 82:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page")) {
                    Activator = Activate_82_SelectDevicePage,
                    StaticInitializer = StaticInitializer_82_SelectDevicePage
                };
                xamlUserType.SetIsLocalType();
                xamlType = xamlUserType;
                break;

            case 83:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page")) {
                    Activator = Activate_83_TrackPage,
                    StaticInitializer = StaticInitializer_83_TrackPage
                };
                xamlUserType.SetIsLocalType();
                xamlType = xamlUserType;
                break;

            case 84:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType")) {
                    StaticInitializer = StaticInitializer_84_Color
                };
                xamlUserType.AddMemberName("A");
                xamlUserType.AddMemberName("R");
                xamlUserType.AddMemberName("G");
                xamlUserType.AddMemberName("B");
                xamlType = xamlUserType;
                break;

            case 85:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType")) {
                    StaticInitializer = StaticInitializer_85_Byte
                };
                xamlUserType.SetIsReturnTypeStub();
                xamlType = xamlUserType;
                break;

            case 86:
                xamlType = new XamlSystemBaseType(typeName, userType);
                break;

            case 87:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Window")) {
                    Activator = Activate_87_WindowEx,
                    StaticInitializer = StaticInitializer_87_WindowEx
                };
                xamlUserType.SetContentPropertyName("WinUIEx.WindowEx.WindowContent");
                xamlUserType.AddMemberName("WindowContent");
                xamlUserType.AddMemberName("AppWindow");
                xamlUserType.AddMemberName("TaskBarIcon");
                xamlUserType.AddMemberName("Title");
                xamlUserType.AddMemberName("PersistenceId");
                xamlUserType.AddMemberName("IsTitleBarVisible");
                xamlUserType.AddMemberName("IsMinimizable");
                xamlUserType.AddMemberName("IsMaximizable");
                xamlUserType.AddMemberName("IsResizable");
                xamlUserType.AddMemberName("IsVisibleInTray");
                xamlUserType.AddMemberName("WindowState");
                xamlUserType.AddMemberName("IsShownInSwitchers");
                xamlUserType.AddMemberName("IsAlwaysOnTop");
                xamlUserType.AddMemberName("Presenter");
                xamlUserType.AddMemberName("PresenterKind");
                xamlUserType.AddMemberName("Width");
                xamlUserType.AddMemberName("Height");
                xamlUserType.AddMemberName("MinWidth");
                xamlUserType.AddMemberName("MinHeight");
                xamlUserType.AddMemberName("MaxWidth");
                xamlUserType.AddMemberName("MaxHeight");
                xamlUserType.AddMemberName("Backdrop");
                xamlType = xamlUserType;
                break;

            case 88:
                xamlType = new XamlSystemBaseType(typeName, userType);
                break;

            case 89:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Object")) {
                    StaticInitializer = StaticInitializer_89_AppWindow
                };
                xamlUserType.SetIsReturnTypeStub();
                xamlType = xamlUserType;
                break;

            case 90:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Object")) {
                    StaticInitializer = StaticInitializer_90_Icon
                };
                xamlUserType.CreateFromStringMethod = WinUIEx.Icon.FromFile;
                xamlUserType.SetIsReturnTypeStub();
                xamlType = xamlUserType;
                break;

            case 91:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum")) {
                    StaticInitializer = StaticInitializer_91_WindowState
                };
                xamlUserType.AddEnumValue("Normal", WinUIEx.WindowState.Normal);
                xamlUserType.AddEnumValue("Minimized", WinUIEx.WindowState.Minimized);
                xamlUserType.AddEnumValue("Maximized", WinUIEx.WindowState.Maximized);
                xamlType = xamlUserType;
                break;

            case 92:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Object")) {
                    StaticInitializer = StaticInitializer_92_AppWindowPresenter
                };
                xamlUserType.SetIsReturnTypeStub();
                xamlType = xamlUserType;
                break;

            case 93:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum")) {
                    StaticInitializer = StaticInitializer_93_AppWindowPresenterKind
                };
                xamlUserType.AddEnumValue("Default", Microsoft.UI.Windowing.AppWindowPresenterKind.Default);
                xamlUserType.AddEnumValue("CompactOverlay", Microsoft.UI.Windowing.AppWindowPresenterKind.CompactOverlay);
                xamlUserType.AddEnumValue("FullScreen", Microsoft.UI.Windowing.AppWindowPresenterKind.FullScreen);
                xamlUserType.AddEnumValue("Overlapped", Microsoft.UI.Windowing.AppWindowPresenterKind.Overlapped);
                xamlType = xamlUserType;
                break;

            case 94:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Object")) {
                    StaticInitializer = StaticInitializer_94_SystemBackdrop
                };
                xamlUserType.SetIsReturnTypeStub();
                xamlType = xamlUserType;
                break;

            case 95:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("WinUIEx.WindowEx")) {
                    StaticInitializer = StaticInitializer_95_MainWindow
                };
                xamlUserType.SetContentPropertyName("WinUIEx.WindowEx.WindowContent");
                xamlUserType.SetIsLocalType();
                xamlType = xamlUserType;
                break;

            case 96:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page")) {
                    Activator = Activate_96_AnalysisProfilePage,
                    StaticInitializer = StaticInitializer_96_AnalysisProfilePage
                };
                xamlUserType.SetIsLocalType();
                xamlType = xamlUserType;
                break;

            case 97:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page")) {
                    Activator = Activate_97_ConfigPage,
                    StaticInitializer = StaticInitializer_97_ConfigPage
                };
                xamlUserType.SetIsLocalType();
                xamlType = xamlUserType;
                break;

            case 98:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control")) {
                    Activator = Activate_98_DataGrid,
                    StaticInitializer = StaticInitializer_98_DataGrid
                };
                xamlUserType.AddMemberName("AutoGenerateColumns");
                xamlUserType.AddMemberName("CellStyle");
                xamlUserType.AddMemberName("ColumnHeaderStyle");
                xamlUserType.AddMemberName("AlternatingRowBackground");
                xamlUserType.AddMemberName("AlternatingRowForeground");
                xamlUserType.AddMemberName("AreRowDetailsFrozen");
                xamlUserType.AddMemberName("AreRowGroupHeadersFrozen");
                xamlUserType.AddMemberName("CanUserReorderColumns");
                xamlUserType.AddMemberName("CanUserResizeColumns");
                xamlUserType.AddMemberName("CanUserSortColumns");
                xamlUserType.AddMemberName("ClipboardCopyMode");
                xamlUserType.AddMemberName("ColumnHeaderHeight");
                xamlUserType.AddMemberName("ColumnWidth");
                xamlUserType.AddMemberName("DataFetchSize");
                xamlUserType.AddMemberName("DragIndicatorStyle");
                xamlUserType.AddMemberName("DropLocationIndicatorStyle");
                xamlUserType.AddMemberName("FrozenColumnCount");
                xamlUserType.AddMemberName("GridLinesVisibility");
                xamlUserType.AddMemberName("HeadersVisibility");
                xamlUserType.AddMemberName("HorizontalGridLinesBrush");
                xamlUserType.AddMemberName("HorizontalScrollBarVisibility");
                xamlUserType.AddMemberName("IsReadOnly");
                xamlUserType.AddMemberName("IsValid");
                xamlUserType.AddMemberName("IncrementalLoadingThreshold");
                xamlUserType.AddMemberName("IncrementalLoadingTrigger");
                xamlUserType.AddMemberName("ItemsSource");
                xamlUserType.AddMemberName("MaxColumnWidth");
                xamlUserType.AddMemberName("MinColumnWidth");
                xamlUserType.AddMemberName("RowBackground");
                xamlUserType.AddMemberName("RowDetailsTemplate");
                xamlUserType.AddMemberName("RowDetailsVisibilityMode");
                xamlUserType.AddMemberName("RowForeground");
                xamlUserType.AddMemberName("RowHeight");
                xamlUserType.AddMemberName("RowHeaderWidth");
                xamlUserType.AddMemberName("RowHeaderStyle");
                xamlUserType.AddMemberName("RowStyle");
                xamlUserType.AddMemberName("SelectionMode");
                xamlUserType.AddMemberName("SelectedIndex");
                xamlUserType.AddMemberName("SelectedItem");
                xamlUserType.AddMemberName("VerticalGridLinesBrush");
                xamlUserType.AddMemberName("VerticalScrollBarVisibility");
                xamlUserType.AddMemberName("Columns");
                xamlUserType.AddMemberName("CurrentColumn");
                xamlUserType.AddMemberName("RowGroupHeaderPropertyNameAlternative");
                xamlUserType.AddMemberName("RowGroupHeaderStyles");
                xamlUserType.AddMemberName("SelectedItems");
                xamlType = xamlUserType;
                break;

            case 99:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum")) {
                    StaticInitializer = StaticInitializer_99_DataGridClipboardCopyMode
                };
                xamlUserType.AddEnumValue("None", CommunityToolkit.WinUI.UI.Controls.DataGridClipboardCopyMode.None);
                xamlUserType.AddEnumValue("ExcludeHeader", CommunityToolkit.WinUI.UI.Controls.DataGridClipboardCopyMode.ExcludeHeader);
                xamlUserType.AddEnumValue("IncludeHeader", CommunityToolkit.WinUI.UI.Controls.DataGridClipboardCopyMode.IncludeHeader);
                xamlType = xamlUserType;
                break;

            case 100:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType")) {
                    StaticInitializer = StaticInitializer_100_DataGridLength
                };
                xamlUserType.CreateFromStringMethod = (x) => CommunityToolkit.WinUI.UI.Controls.DataGridLength.ConvertFromString((string)x);
                xamlUserType.SetIsReturnTypeStub();
                xamlType = xamlUserType;
                break;

            case 101:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum")) {
                    StaticInitializer = StaticInitializer_101_DataGridGridLinesVisibility
                };
                xamlUserType.AddEnumValue("None", CommunityToolkit.WinUI.UI.Controls.DataGridGridLinesVisibility.None);
                xamlUserType.AddEnumValue("Horizontal", CommunityToolkit.WinUI.UI.Controls.DataGridGridLinesVisibility.Horizontal);
                xamlUserType.AddEnumValue("Vertical", CommunityToolkit.WinUI.UI.Controls.DataGridGridLinesVisibility.Vertical);
                xamlUserType.AddEnumValue("All", CommunityToolkit.WinUI.UI.Controls.DataGridGridLinesVisibility.All);
                xamlType = xamlUserType;
                break;

            case 102:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum")) {
                    StaticInitializer = StaticInitializer_102_DataGridHeadersVisibility
                };
                xamlUserType.AddEnumValue("None", CommunityToolkit.WinUI.UI.Controls.DataGridHeadersVisibility.None);
                xamlUserType.AddEnumValue("Column", CommunityToolkit.WinUI.UI.Controls.DataGridHeadersVisibility.Column);
                xamlUserType.AddEnumValue("Row", CommunityToolkit.WinUI.UI.Controls.DataGridHeadersVisibility.Row);
                xamlUserType.AddEnumValue("All", CommunityToolkit.WinUI.UI.Controls.DataGridHeadersVisibility.All);
                xamlType = xamlUserType;
                break;

            case 103:
                xamlType = new XamlSystemBaseType(typeName, userType);
                break;

            case 104:
                xamlType = new XamlSystemBaseType(typeName, userType);
                break;

            case 105:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum")) {
                    StaticInitializer = StaticInitializer_105_DataGridRowDetailsVisibilityMode
                };
                xamlUserType.AddEnumValue("VisibleWhenSelected", CommunityToolkit.WinUI.UI.Controls.DataGridRowDetailsVisibilityMode.VisibleWhenSelected);
                xamlUserType.AddEnumValue("Visible", CommunityToolkit.WinUI.UI.Controls.DataGridRowDetailsVisibilityMode.Visible);
                xamlUserType.AddEnumValue("Collapsed", CommunityToolkit.WinUI.UI.Controls.DataGridRowDetailsVisibilityMode.Collapsed);
                xamlType = xamlUserType;
                break;

            case 106:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum")) {
                    StaticInitializer = StaticInitializer_106_DataGridSelectionMode
                };
                xamlUserType.AddEnumValue("Extended", CommunityToolkit.WinUI.UI.Controls.DataGridSelectionMode.Extended);
                xamlUserType.AddEnumValue("Single", CommunityToolkit.WinUI.UI.Controls.DataGridSelectionMode.Single);
                xamlType = xamlUserType;
                break;

            case 107:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Collections.ObjectModel.Collection`1<CommunityToolkit.WinUI.UI.Controls.DataGridColumn>")) {
                    StaticInitializer = StaticInitializer_107_ObservableCollection,
                    CollectionAdd =  VectorAdd_107_ObservableCollection
                };
                xamlUserType.SetIsReturnTypeStub();
                xamlType = xamlUserType;
                break;

            case 108:
                xamlType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Object")) {
                    Activator = Activate_108_Collection,
                    StaticInitializer = StaticInitializer_108_Collection,
                    CollectionAdd =  VectorAdd_108_Collection
                };
                break;

            case 109:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject")) {
                    StaticInitializer = StaticInitializer_109_DataGridColumn
                };
                xamlUserType.AddMemberName("ActualWidth");
                xamlUserType.AddMemberName("CanUserReorder");
                xamlUserType.AddMemberName("CanUserResize");
                xamlUserType.AddMemberName("CanUserSort");
                xamlUserType.AddMemberName("CellStyle");
                xamlUserType.AddMemberName("ClipboardContentBinding");
                xamlUserType.AddMemberName("DisplayIndex");
                xamlUserType.AddMemberName("DragIndicatorStyle");
                xamlUserType.AddMemberName("HeaderStyle");
                xamlUserType.AddMemberName("Header");
                xamlUserType.AddMemberName("IsAutoGenerated");
                xamlUserType.AddMemberName("IsFrozen");
                xamlUserType.AddMemberName("IsReadOnly");
                xamlUserType.AddMemberName("MaxWidth");
                xamlUserType.AddMemberName("MinWidth");
                xamlUserType.AddMemberName("SortDirection");
                xamlUserType.AddMemberName("Tag");
                xamlUserType.AddMemberName("Visibility");
                xamlUserType.AddMemberName("Width");
                xamlType = xamlUserType;
                break;

            case 110:
                xamlType = new XamlSystemBaseType(typeName, userType);
                break;

            case 111:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                xamlUserType.SetBoxedType(GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridSortDirection"));
                xamlUserType.BoxInstance = new BoxInstanceMethod(xamlUserType.BoxType<CommunityToolkit.WinUI.UI.Controls.DataGridSortDirection>);
                xamlUserType.StaticInitializer = StaticInitializer_111_Nullable;
                xamlUserType.SetIsReturnTypeStub();
                xamlType = xamlUserType;
                break;

            case 112:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum")) {
                    StaticInitializer = StaticInitializer_112_DataGridSortDirection
                };
                xamlUserType.AddEnumValue("Ascending", CommunityToolkit.WinUI.UI.Controls.DataGridSortDirection.Ascending);
                xamlUserType.AddEnumValue("Descending", CommunityToolkit.WinUI.UI.Controls.DataGridSortDirection.Descending);
                xamlType = xamlUserType;
                break;

            case 113:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Collections.ObjectModel.Collection`1<Microsoft.UI.Xaml.Style>")) {
                    StaticInitializer = StaticInitializer_113_ObservableCollection,
                    CollectionAdd =  VectorAdd_113_ObservableCollection
                };
                xamlUserType.SetIsReturnTypeStub();
                xamlType = xamlUserType;
                break;

            case 114:
                xamlType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Object")) {
                    Activator = Activate_114_Collection,
                    StaticInitializer = StaticInitializer_114_Collection,
                    CollectionAdd =  VectorAdd_114_Collection
                };
                break;

            case 115:
                xamlUserType = new XamlUserType(this, typeName, userType, null) {
                    StaticInitializer = StaticInitializer_115_IList
                };
                xamlUserType.SetIsReturnTypeStub();
                xamlType = xamlUserType;
                break;

            case 116:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page")) {
                    Activator = Activate_116_DatabasePage,
                    StaticInitializer = StaticInitializer_116_DatabasePage
                };
                xamlUserType.SetIsLocalType();
                xamlType = xamlUserType;
                break;

            case 117:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page")) {
                    Activator = Activate_117_DiagnosticsPage,
                    StaticInitializer = StaticInitializer_117_DiagnosticsPage
                };
                xamlUserType.SetIsLocalType();
                xamlType = xamlUserType;
                break;

            case 118:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page")) {
                    Activator = Activate_118_HomePage,
                    StaticInitializer = StaticInitializer_118_HomePage
                };
                xamlUserType.SetIsLocalType();
                xamlType = xamlUserType;
                break;

            case 119:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page")) {
                    Activator = Activate_119_LiveViewPage,
                    StaticInitializer = StaticInitializer_119_LiveViewPage
                };
                xamlUserType.SetIsLocalType();
                xamlType = xamlUserType;
                break;

            case 120:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page")) {
                    Activator = Activate_120_WatchlistPage,
                    StaticInitializer = StaticInitializer_120_WatchlistPage
                };
                xamlUserType.SetIsLocalType();
                xamlType = xamlUserType;
                break;

            case 121:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page")) {
                    Activator = Activate_121_XTSocketPage,
                    StaticInitializer = StaticInitializer_121_XTSocketPage
                };
                xamlUserType.SetIsLocalType();
                xamlType = xamlUserType;
                break;

            case 122:
                xamlType = new XamlSystemBaseType(typeName, userType);
                break;

            case 123:
                xamlType = new XamlSystemBaseType(typeName, userType);
                break;

            case 124:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl")) {
                    Activator = Activate_124_DataGridCell,
                    StaticInitializer = StaticInitializer_124_DataGridCell
                };
                xamlUserType.AddMemberName("IsValid");
                xamlType = xamlUserType;
                break;

            case 125:
                xamlUserType = new XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl")) {
                    Activator = Activate_125_DataGridColumnHeader,
                    StaticInitializer = StaticInitializer_125_DataGridColumnHeader
                };
                xamlUserType.AddMemberName("SeparatorBrush");
                xamlUserType.AddMemberName("SeparatorVisibility");
                xamlType = xamlUserType;
                break;

            case 126:
                xamlType = new XamlSystemBaseType(typeName, userType);
                break;
            }
            return xamlType;
        }
    }
}
