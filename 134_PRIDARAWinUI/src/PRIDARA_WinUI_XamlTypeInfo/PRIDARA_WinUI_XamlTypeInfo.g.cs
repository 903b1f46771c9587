#pragma warning disable 1591

namespace PRIDARA.WinUI.PRIDARA_WinUI_XamlTypeInfo
{
    partial class XamlTypeInfoProvider
    {
        private global::System.Collections.Generic.List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider> OtherProviders
        {
            get
            {
                if(_otherProviders is null)
                {
                    _otherProviders = new global::System.Collections.Generic.List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider>();
                    global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider xmp;
                    xmp = new global::Microsoft.UI.Xaml.XamlTypeInfo.XamlControlsXamlMetaDataProvider();
                    _otherProviders.Add(xmp);
 
                    xmp = new global::CommunityToolkit.WinUI.UI.Controls.CommunityToolkit_WinUI_UI_Controls_DataGrid_XamlTypeInfo.XamlMetaDataProvider();
                    _otherProviders.Add(xmp);

                    xmp = new global::WinUIEx.WinUIEx_XamlTypeInfo.XamlMetaDataProvider();
                    _otherProviders.Add(xmp);
                }
                return _otherProviders;
            }
        }



        private global::Microsoft.UI.Xaml.Markup.IXamlType CheckOtherMetadataProvidersForName(string typeName)
        {
            var xt = default(global::Microsoft.UI.Xaml.Markup.IXamlType);
            var xtNoncreatable = default(global::Microsoft.UI.Xaml.Markup.IXamlType);
            foreach(var xmp in OtherProviders)
            {
                xt = xmp.GetXamlType(typeName);
                if(xt!=null)
                {
                    if(xt.IsConstructible)
                    {
                        return xt;
                    }
                    else
                    {
                        xtNoncreatable = xt;
                    }
                }
            }
            return xtNoncreatable;
        }

        private global::Microsoft.UI.Xaml.Markup.IXamlType CheckOtherMetadataProvidersForType(global::System.Type type)
        {
            var xt = default(global::Microsoft.UI.Xaml.Markup.IXamlType);
            var xtNoncreatable = default(global::Microsoft.UI.Xaml.Markup.IXamlType);

            foreach(var xmp in OtherProviders)
            {
                xt = xmp.GetXamlType(type);
                if(xt!=null)
                {
                    if(xt.IsConstructible)
                    {
                        return xt;
                    }
                    else
                    {
                        xtNoncreatable = xt;
                    }
                }
            }
            return xtNoncreatable;
        }


        // Property Getters
        private object get_0_XamlControlsResources_UseCompactResources(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.XamlControlsResources)instance).UseCompactResources;
        private object get_1_DropDownButton_SelectedItem(object instance)
            => ((global::PRIDARA.WinUI.Components.DropDownButton)instance).SelectedItem;
        private object get_3_Expander_Header(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.Expander)instance).Header;
        private object get_4_Expander_IsExpanded(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.Expander)instance).IsExpanded;
        private object get_5_Expander_HeaderTemplate(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.Expander)instance).HeaderTemplate;
        private object get_6_Expander_ExpandDirection(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.Expander)instance).ExpandDirection;
        private object get_7_Expander_HeaderTemplateSelector(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.Expander)instance).HeaderTemplateSelector;
        private object get_8_Expander_TemplateSettings(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.Expander)instance).TemplateSettings;
        private object get_9_TreeView_ItemsSource(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemsSource;
        private object get_10_TreeView_ItemTemplate(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemTemplate;
        private object get_11_TreeView_CanDragItems(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).CanDragItems;
        private object get_12_TreeView_CanReorderItems(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).CanReorderItems;
        private object get_13_TreeView_ItemContainerStyle(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemContainerStyle;
        private object get_14_TreeView_ItemContainerStyleSelector(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemContainerStyleSelector;
        private object get_15_TreeView_ItemContainerTransitions(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemContainerTransitions;
        private object get_16_TreeView_ItemTemplateSelector(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemTemplateSelector;
        private object get_17_TreeView_RootNodes(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).RootNodes;
        private object get_18_TreeViewNode_Children(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Children;
        private object get_19_TreeViewNode_Content(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Content;
        private object get_20_TreeViewNode_Depth(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Depth;
        private object get_21_TreeViewNode_HasChildren(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).HasChildren;
        private object get_22_TreeViewNode_HasUnrealizedChildren(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).HasUnrealizedChildren;
        private object get_23_TreeViewNode_IsExpanded(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).IsExpanded;
        private object get_24_TreeViewNode_Parent(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Parent;
        private object get_25_TreeView_SelectedItem(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).SelectedItem;
        private object get_26_TreeView_SelectedItems(object instance)
            => (global::System.Collections.Generic.IList<object>)((global::Microsoft.UI.Xaml.Controls.TreeView)instance).SelectedItems;
        private object get_27_TreeView_SelectedNode(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).SelectedNode;
        private object get_28_TreeView_SelectedNodes(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).SelectedNodes;
        private object get_29_TreeView_SelectionMode(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).SelectionMode;
        private object get_30_TreeViewItem_ItemsSource(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.TreeViewItem)instance).ItemsSource;
        private object get_31_TreeViewItem_CollapsedGlyph(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.TreeViewItem)instance).CollapsedGlyph;
        private object get_32_TreeViewItem_ExpandedGlyph(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.TreeViewItem)instance).ExpandedGlyph;
        private object get_33_TreeViewItem_GlyphBrush(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.TreeViewItem)instance).GlyphBrush;
        private object get_34_TreeViewItem_GlyphOpacity(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.TreeViewItem)instance).GlyphOpacity;
        private object get_35_TreeViewItem_GlyphSize(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.TreeViewItem)instance).GlyphSize;
        private object get_36_TreeViewItem_HasUnrealizedChildren(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.TreeViewItem)instance).HasUnrealizedChildren;
        private object get_37_TreeViewItem_IsExpanded(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.TreeViewItem)instance).IsExpanded;
        private object get_38_TreeViewItem_TreeViewItemTemplateSettings(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.TreeViewItem)instance).TreeViewItemTemplateSettings;
        private object get_39_ExpanderView_Header(object instance)
            => ((global::PRIDARA.WinUI.Components.ExpanderView)instance).Header;
        private object get_40_ExpanderView_ItemsSource(object instance)
            => ((global::PRIDARA.WinUI.Components.ExpanderView)instance).ItemsSource;
        private object get_41_ExpanderView_IsExpanded(object instance)
            => ((global::PRIDARA.WinUI.Components.ExpanderView)instance).IsExpanded;
        private object get_42_ProgressBar_IsIndeterminate(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.ProgressBar)instance).IsIndeterminate;
        private object get_43_ProgressBar_ShowError(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.ProgressBar)instance).ShowError;
        private object get_44_ProgressBar_ShowPaused(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.ProgressBar)instance).ShowPaused;
        private object get_45_ProgressBar_TemplateSettings(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.ProgressBar)instance).TemplateSettings;
        private object get_46_ActionTile_ActionCommand(object instance)
            => ((global::PRIDARA.WinUI.FindMyDevice.Components.ActionTile)instance).ActionCommand;
        private object get_47_ActionTile_ActiveImage(object instance)
            => ((global::PRIDARA.WinUI.FindMyDevice.Components.ActionTile)instance).ActiveImage;
        private object get_48_ActionTile_InActiveImage(object instance)
            => ((global::PRIDARA.WinUI.FindMyDevice.Components.ActionTile)instance).InActiveImage;
        private object get_49_ActionTile_HeaderText(object instance)
            => ((global::PRIDARA.WinUI.FindMyDevice.Components.ActionTile)instance).HeaderText;
        private object get_50_ActionTile_ActionTextForeground(object instance)
            => ((global::PRIDARA.WinUI.FindMyDevice.Components.ActionTile)instance).ActionTextForeground;
        private object get_51_ActionTile_IsActive(object instance)
            => ((global::PRIDARA.WinUI.FindMyDevice.Components.ActionTile)instance).IsActive;
        private object get_52_ClosenessInfo_Items(object instance)
            => ((global::PRIDARA.WinUI.FindMyDevice.Components.ClosenessInfo)instance).Items;
        private object get_53_Compass_TargetLocation(object instance)
            => ((global::PRIDARA.WinUI.FindMyDevice.Components.Compass)instance).TargetLocation;
        private object get_55_Compass_Rssi(object instance)
            => ((global::PRIDARA.WinUI.FindMyDevice.Components.Compass)instance).Rssi;
        private object get_56_Compass_Distance(object instance)
            => ((global::PRIDARA.WinUI.FindMyDevice.Components.Compass)instance).Distance;
        private object get_57_EmptyObjectToObjectConverter_EmptyValue(object instance)
            => ((global::CommunityToolkit.WinUI.Converters.EmptyObjectToObjectConverter)instance).EmptyValue;
        private object get_58_EmptyObjectToObjectConverter_NotEmptyValue(object instance)
            => ((global::CommunityToolkit.WinUI.Converters.EmptyObjectToObjectConverter)instance).NotEmptyValue;
        private object get_59_FmdUITemplate_HeaderSub(object instance)
            => ((global::PRIDARA.WinUI.FindMyDevice.Components.FmdUITemplate)instance).HeaderSub;
        private object get_60_FmdUITemplate_SubHeader(object instance)
            => ((global::PRIDARA.WinUI.FindMyDevice.Components.FmdUITemplate)instance).SubHeader;
        private object get_61_FmdUITemplate_ContentView(object instance)
            => ((global::PRIDARA.WinUI.FindMyDevice.Components.FmdUITemplate)instance).ContentView;
        private object get_62_FmdUITemplate_Actions(object instance)
            => ((global::PRIDARA.WinUI.FindMyDevice.Components.FmdUITemplate)instance).Actions;
        private object get_63_HuntStopDialog_IsOkClicked(object instance)
            => ((global::PRIDARA.WinUI.FindMyDevice.Components.HuntStopDialog)instance).IsOkClicked;
        private object get_64_BoolToObjectConverter_TrueValue(object instance)
            => ((global::CommunityToolkit.WinUI.Converters.BoolToObjectConverter)instance).TrueValue;
        private object get_65_BoolToObjectConverter_FalseValue(object instance)
            => ((global::CommunityToolkit.WinUI.Converters.BoolToObjectConverter)instance).FalseValue;
        private object get_66_MapHostControl_ProximityLabels(object instance)
            => ((global::PRIDARA.WinUI.FindMyDevice.Components.MapHostControl)instance).ProximityLabels;
        private object get_67_MapHostControl_IsMapAvailable(object instance)
            => ((global::PRIDARA.WinUI.FindMyDevice.Components.MapHostControl)instance).IsMapAvailable;
        private object get_68_ResultsContent_Header(object instance)
            => ((global::PRIDARA.WinUI.FindMyDevice.Components.ResultsContent)instance).Header;
        private object get_69_ResultsContent_ContentView(object instance)
            => ((global::PRIDARA.WinUI.FindMyDevice.Components.ResultsContent)instance).ContentView;
        private object get_70_SearchTextBox_SearchText(object instance)
            => ((global::PRIDARA.WinUI.FindMyDevice.Components.SearchTextBox)instance).SearchText;
        private object get_71_SearchTextBox_SearchCommand(object instance)
            => ((global::PRIDARA.WinUI.FindMyDevice.Components.SearchTextBox)instance).SearchCommand;
        private object get_72_SearchTextBox_IsSearchIconVisible(object instance)
            => ((global::PRIDARA.WinUI.FindMyDevice.Components.SearchTextBox)instance).IsSearchIconVisible;
        private object get_73_SearchTextBox_PlaceHolderText(object instance)
            => ((global::PRIDARA.WinUI.FindMyDevice.Components.SearchTextBox)instance).PlaceHolderText;
        private object get_74_SearchTextBox_IsSearchTooltipVisible(object instance)
            => ((global::PRIDARA.WinUI.FindMyDevice.Components.SearchTextBox)instance).IsSearchTooltipVisible;
        private object get_75_TrackDeviceDialog_CommandType(object instance)
            => ((global::PRIDARA.WinUI.FindMyDevice.Components.TrackDeviceDialog)instance).CommandType;
        private object get_76_TrackDeviceDialog_MessageText(object instance)
            => ((global::PRIDARA.WinUI.FindMyDevice.Components.TrackDeviceDialog)instance).MessageText;
        private object get_77_TrackDeviceDialog_IsSendClicked(object instance)
            => ((global::PRIDARA.WinUI.FindMyDevice.Components.TrackDeviceDialog)instance).IsSendClicked;
        private object get_78_InfoBar_Content(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Content;
        private object get_79_InfoBar_IsOpen(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IsOpen;
        private object get_80_InfoBar_IsClosable(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IsClosable;
        private object get_81_InfoBar_ActionButton(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).ActionButton;
        private object get_82_InfoBar_CloseButtonCommand(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).CloseButtonCommand;
        private object get_83_InfoBar_CloseButtonCommandParameter(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).CloseButtonCommandParameter;
        private object get_84_InfoBar_CloseButtonStyle(object instance)
            => ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).CloseButtonStyle;
        // Property Setters
        private void set_0_XamlControlsResources_UseCompactResources(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.XamlControlsResources)instance).UseCompactResources = (bool)Value;
        }
        private void set_1_DropDownButton_SelectedItem(object instance, object Value)
        {
            ((global::PRIDARA.WinUI.Components.DropDownButton)instance).SelectedItem = (string)Value;
        }
        private void set_2_DropDownButton_ItemsSource(object instance, object Value)
        {
            ((global::PRIDARA.WinUI.Components.DropDownButton)instance).ItemsSource = (global::System.Collections.IEnumerable)Value;
        }
        private void set_3_Expander_Header(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.Expander)instance).Header = (object)Value;
        }
        private void set_4_Expander_IsExpanded(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.Expander)instance).IsExpanded = (bool)Value;
        }
        private void set_5_Expander_HeaderTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.Expander)instance).HeaderTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private void set_6_Expander_ExpandDirection(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.Expander)instance).ExpandDirection = (global::Microsoft.UI.Xaml.Controls.ExpandDirection)Value;
        }
        private void set_7_Expander_HeaderTemplateSelector(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.Expander)instance).HeaderTemplateSelector = (global::Microsoft.UI.Xaml.Controls.DataTemplateSelector)Value;
        }
        private void set_9_TreeView_ItemsSource(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemsSource = (object)Value;
        }
        private void set_10_TreeView_ItemTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
        }
        private void set_11_TreeView_CanDragItems(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).CanDragItems = (bool)Value;
        }
        private void set_12_TreeView_CanReorderItems(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).CanReorderItems = (bool)Value;
        }
        private void set_13_TreeView_ItemContainerStyle(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemContainerStyle = (global::Microsoft.UI.Xaml.Style)Value;
        }
        private void set_14_TreeView_ItemContainerStyleSelector(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemContainerStyleSelector = (global::Microsoft.UI.Xaml.Controls.StyleSelector)Value;
        }
        private void set_15_TreeView_ItemContainerTransitions(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemContainerTransitions = (global::Microsoft.UI.Xaml.Media.Animation.TransitionCollection)Value;
        }
        private void set_16_TreeView_ItemTemplateSelector(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemTemplateSelector = (global::Microsoft.UI.Xaml.Controls.DataTemplateSelector)Value;
        }
        private void set_19_TreeViewNode_Content(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Content = (object)Value;
        }
        private void set_22_TreeViewNode_HasUnrealizedChildren(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).HasUnrealizedChildren = (bool)Value;
        }
        private void set_23_TreeViewNode_IsExpanded(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).IsExpanded = (bool)Value;
        }
        private void set_25_TreeView_SelectedItem(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).SelectedItem = (object)Value;
        }
        private void set_27_TreeView_SelectedNode(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).SelectedNode = (global::Microsoft.UI.Xaml.Controls.TreeViewNode)Value;
        }
        private void set_29_TreeView_SelectionMode(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).SelectionMode = (global::Microsoft.UI.Xaml.Controls.TreeViewSelectionMode)Value;
        }
        private void set_30_TreeViewItem_ItemsSource(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeViewItem)instance).ItemsSource = (object)Value;
        }
        private void set_31_TreeViewItem_CollapsedGlyph(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeViewItem)instance).CollapsedGlyph = (string)Value;
        }
        private void set_32_TreeViewItem_ExpandedGlyph(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeViewItem)instance).ExpandedGlyph = (string)Value;
        }
        private void set_33_TreeViewItem_GlyphBrush(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeViewItem)instance).GlyphBrush = (global::Microsoft.UI.Xaml.Media.Brush)Value;
        }
        private void set_34_TreeViewItem_GlyphOpacity(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeViewItem)instance).GlyphOpacity = (double)Value;
        }
        private void set_35_TreeViewItem_GlyphSize(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeViewItem)instance).GlyphSize = (double)Value;
        }
        private void set_36_TreeViewItem_HasUnrealizedChildren(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeViewItem)instance).HasUnrealizedChildren = (bool)Value;
        }
        private void set_37_TreeViewItem_IsExpanded(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeViewItem)instance).IsExpanded = (bool)Value;
        }
        private void set_39_ExpanderView_Header(object instance, object Value)
        {
            ((global::PRIDARA.WinUI.Components.ExpanderView)instance).Header = (string)Value;
        }
        private void set_40_ExpanderView_ItemsSource(object instance, object Value)
        {
            ((global::PRIDARA.WinUI.Components.ExpanderView)instance).ItemsSource = (global::System.Collections.Generic.IEnumerable<global::PRIDARA.WinUI.Helpers.InfoMap>)Value;
        }
        private void set_41_ExpanderView_IsExpanded(object instance, object Value)
        {
            ((global::PRIDARA.WinUI.Components.ExpanderView)instance).IsExpanded = (bool)Value;
        }
        private void set_42_ProgressBar_IsIndeterminate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressBar)instance).IsIndeterminate = (bool)Value;
        }
        private void set_43_ProgressBar_ShowError(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressBar)instance).ShowError = (bool)Value;
        }
        private void set_44_ProgressBar_ShowPaused(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressBar)instance).ShowPaused = (bool)Value;
        }
        private void set_46_ActionTile_ActionCommand(object instance, object Value)
        {
            ((global::PRIDARA.WinUI.FindMyDevice.Components.ActionTile)instance).ActionCommand = (global::System.Windows.Input.ICommand)Value;
        }
        private void set_47_ActionTile_ActiveImage(object instance, object Value)
        {
            ((global::PRIDARA.WinUI.FindMyDevice.Components.ActionTile)instance).ActiveImage = (global::Microsoft.UI.Xaml.Media.ImageSource)Value;
        }
        private void set_48_ActionTile_InActiveImage(object instance, object Value)
        {
            ((global::PRIDARA.WinUI.FindMyDevice.Components.ActionTile)instance).InActiveImage = (global::Microsoft.UI.Xaml.Media.ImageSource)Value;
        }
        private void set_49_ActionTile_HeaderText(object instance, object Value)
        {
            ((global::PRIDARA.WinUI.FindMyDevice.Components.ActionTile)instance).HeaderText = (string)Value;
        }
        private void set_50_ActionTile_ActionTextForeground(object instance, object Value)
        {
            ((global::PRIDARA.WinUI.FindMyDevice.Components.ActionTile)instance).ActionTextForeground = (global::Microsoft.UI.Xaml.Media.SolidColorBrush)Value;
        }
        private void set_51_ActionTile_IsActive(object instance, object Value)
        {
            ((global::PRIDARA.WinUI.FindMyDevice.Components.ActionTile)instance).IsActive = (bool)Value;
        }
        private void set_52_ClosenessInfo_Items(object instance, object Value)
        {
            ((global::PRIDARA.WinUI.FindMyDevice.Components.ClosenessInfo)instance).Items = (global::System.Collections.ObjectModel.ObservableCollection<string>)Value;
        }
        private void set_53_Compass_TargetLocation(object instance, object Value)
        {
            ((global::PRIDARA.WinUI.FindMyDevice.Components.Compass)instance).TargetLocation = (string)Value;
        }
        private void set_54_Compass_CurrentLocation(object instance, object Value)
        {
            ((global::PRIDARA.WinUI.FindMyDevice.Components.Compass)instance).CurrentLocation = (global::PRIDARA.WinUI.FindMyDevice.Models.Coordinate)Value;
        }
        private void set_55_Compass_Rssi(object instance, object Value)
        {
            ((global::PRIDARA.WinUI.FindMyDevice.Components.Compass)instance).Rssi = (int)Value;
        }
        private void set_56_Compass_Distance(object instance, object Value)
        {
            ((global::PRIDARA.WinUI.FindMyDevice.Components.Compass)instance).Distance = (double)Value;
        }
        private void set_57_EmptyObjectToObjectConverter_EmptyValue(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.Converters.EmptyObjectToObjectConverter)instance).EmptyValue = (object)Value;
        }
        private void set_58_EmptyObjectToObjectConverter_NotEmptyValue(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.Converters.EmptyObjectToObjectConverter)instance).NotEmptyValue = (object)Value;
        }
        private void set_59_FmdUITemplate_HeaderSub(object instance, object Value)
        {
            ((global::PRIDARA.WinUI.FindMyDevice.Components.FmdUITemplate)instance).HeaderSub = (string)Value;
        }
        private void set_60_FmdUITemplate_SubHeader(object instance, object Value)
        {
            ((global::PRIDARA.WinUI.FindMyDevice.Components.FmdUITemplate)instance).SubHeader = (string)Value;
        }
        private void set_61_FmdUITemplate_ContentView(object instance, object Value)
        {
            ((global::PRIDARA.WinUI.FindMyDevice.Components.FmdUITemplate)instance).ContentView = (object)Value;
        }
        private void set_62_FmdUITemplate_Actions(object instance, object Value)
        {
            ((global::PRIDARA.WinUI.FindMyDevice.Components.FmdUITemplate)instance).Actions = (global::System.Collections.ObjectModel.ObservableCollection<global::PRIDARA.WinUI.FindMyDevice.Components.ActionTile>)Value;
        }
        private void set_64_BoolToObjectConverter_TrueValue(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.Converters.BoolToObjectConverter)instance).TrueValue = (object)Value;
        }
        private void set_65_BoolToObjectConverter_FalseValue(object instance, object Value)
        {
            ((global::CommunityToolkit.WinUI.Converters.BoolToObjectConverter)instance).FalseValue = (object)Value;
        }
        private void set_66_MapHostControl_ProximityLabels(object instance, object Value)
        {
            ((global::PRIDARA.WinUI.FindMyDevice.Components.MapHostControl)instance).ProximityLabels = (global::System.Collections.ObjectModel.ObservableCollection<string>)Value;
        }
        private void set_67_MapHostControl_IsMapAvailable(object instance, object Value)
        {
            ((global::PRIDARA.WinUI.FindMyDevice.Components.MapHostControl)instance).IsMapAvailable = (bool)Value;
        }
        private void set_68_ResultsContent_Header(object instance, object Value)
        {
            ((global::PRIDARA.WinUI.FindMyDevice.Components.ResultsContent)instance).Header = (string)Value;
        }
        private void set_69_ResultsContent_ContentView(object instance, object Value)
        {
            ((global::PRIDARA.WinUI.FindMyDevice.Components.ResultsContent)instance).ContentView = (global::Microsoft.UI.Xaml.UIElement)Value;
        }
        private void set_70_SearchTextBox_SearchText(object instance, object Value)
        {
            ((global::PRIDARA.WinUI.FindMyDevice.Components.SearchTextBox)instance).SearchText = (string)Value;
        }
        private void set_71_SearchTextBox_SearchCommand(object instance, object Value)
        {
            ((global::PRIDARA.WinUI.FindMyDevice.Components.SearchTextBox)instance).SearchCommand = (global::System.Windows.Input.ICommand)Value;
        }
        private void set_72_SearchTextBox_IsSearchIconVisible(object instance, object Value)
        {
            ((global::PRIDARA.WinUI.FindMyDevice.Components.SearchTextBox)instance).IsSearchIconVisible = (global::Microsoft.UI.Xaml.Visibility)Value;
        }
        private void set_73_SearchTextBox_PlaceHolderText(object instance, object Value)
        {
            ((global::PRIDARA.WinUI.FindMyDevice.Components.SearchTextBox)instance).PlaceHolderText = (string)Value;
        }
        private void set_74_SearchTextBox_IsSearchTooltipVisible(object instance, object Value)
        {
            ((global::PRIDARA.WinUI.FindMyDevice.Components.SearchTextBox)instance).IsSearchTooltipVisible = (global::Microsoft.UI.Xaml.Visibility)Value;
        }
        private void set_75_TrackDeviceDialog_CommandType(object instance, object Value)
        {
            ((global::PRIDARA.WinUI.FindMyDevice.Components.TrackDeviceDialog)instance).CommandType = (string)Value;
        }
        private void set_76_TrackDeviceDialog_MessageText(object instance, object Value)
        {
            ((global::PRIDARA.WinUI.FindMyDevice.Components.TrackDeviceDialog)instance).MessageText = (string)Value;
        }
        private void set_78_InfoBar_Content(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Content = (object)Value;
        }
        private void set_79_InfoBar_IsOpen(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IsOpen = (bool)Value;
        }
        private void set_80_InfoBar_IsClosable(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IsClosable = (bool)Value;
        }
        private void set_81_InfoBar_ActionButton(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).ActionButton = (global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)Value;
        }
        private void set_82_InfoBar_CloseButtonCommand(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).CloseButtonCommand = (global::System.Windows.Input.ICommand)Value;
        }
        private void set_83_InfoBar_CloseButtonCommandParameter(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.InfoBar)instance).CloseButtonCommandParameter = (object)Value;
        }

    }
}

#pragma warning restore 1591
