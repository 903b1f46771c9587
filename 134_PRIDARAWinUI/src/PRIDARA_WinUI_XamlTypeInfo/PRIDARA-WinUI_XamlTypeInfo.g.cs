namespace PRIDARA.WinUI.PRIDARA_WinUI_XamlTypeInfo
{
    using global::System;

    internal partial class XamlTypeInfoProvider
    {
        private object Activate_60_BoolToVisibilityConverter()
        {
            return new global::CommunityToolkit.WinUI.Converters.BoolToVisibilityConverter();
        }

        private object Activate_61_BoolToObjectConverter()
        {
            return new global::CommunityToolkit.WinUI.Converters.BoolToObjectConverter();
        }

        private object Activate_62_ShimmeringPlaceHolder()
        {
            return new global::PRIDARA.WinUI.FindMyDevice.Components.ShimmeringPlaceHolder();
        }

        private object Activate_63_MapHostControl()
        {
            return new global::PRIDARA.WinUI.FindMyDevice.Components.MapHostControl();
        }

        private object Activate_64_ResultsContent()
        {
            return new global::PRIDARA.WinUI.FindMyDevice.Components.ResultsContent();
        }

        private object Activate_66_SearchTextBox()
        {
            return new global::PRIDARA.WinUI.FindMyDevice.Components.SearchTextBox();
        }

        private object Activate_69_InfoBar()
        {
            return new global::Microsoft.UI.Xaml.Controls.InfoBar();
        }

        private object Activate_73_InfoBarTemplateSettings()
        {
            return new global::Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings();
        }

        private object Activate_74_ListViewStyleSelector()
        {
            return new global::PRIDARA.WinUI.FindMyDevice.Helpers.ListViewStyleSelector();
        }

        private object Activate_75_AddDevicePage()
        {
            return new global::PRIDARA.WinUI.FindMyDevice.Pages.AddDevice.AddDevicePage();
        }

        private object Activate_77_LoginPage()
        {
            return new global::PRIDARA.WinUI.FindMyDevice.Pages.Login.LoginPage();
        }

        private object Activate_78_MessagePage()
        {
            return new global::PRIDARA.WinUI.FindMyDevice.Pages.Message.MessagePage();
        }

        private object Activate_79_ResultsMapPage()
        {
            return new global::PRIDARA.WinUI.FindMyDevice.Pages.ResultsMap.ResultsMapPage();
        }

        private object Activate_80_ResultsSummaryPage()
        {
            return new global::PRIDARA.WinUI.FindMyDevice.Pages.ResultsSummary.ResultsSummaryPage();
        }

        private object Activate_81_BoolNegationConverter()
        {
            return new global::CommunityToolkit.WinUI.Converters.BoolNegationConverter();
        }

        private object Activate_82_SelectDevicePage()
        {
            return new global::PRIDARA.WinUI.FindMyDevice.Pages.SelectDevice.SelectDevicePage();
        }

        private object Activate_83_TrackPage()
        {
            return new global::PRIDARA.WinUI.FindMyDevice.Pages.Track.TrackPage();
        }

        private object Activate_87_WindowEx()
        {
            return new global::WinUIEx.WindowEx();
        }

        private object Activate_96_AnalysisProfilePage()
        {
            return new global::PRIDARA.WinUI.Pages.AnalysisProfile.AnalysisProfilePage();
        }

        private object Activate_97_ConfigPage()
        {
            return new global::PRIDARA.WinUI.Pages.Configuration.ConfigPage();
        }

        private object Activate_98_DataGrid()
        {
            return new global::CommunityToolkit.WinUI.UI.Controls.DataGrid();
        }

        private object Activate_107_ObservableCollection()
        {
            return new global::System.Collections.ObjectModel.ObservableCollection<global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn>();
        }

        private object Activate_108_Collection()
        {
            return new global::System.Collections.ObjectModel.Collection<global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn>();
        }

        private object Activate_113_ObservableCollection()
        {
            return new global::System.Collections.ObjectModel.ObservableCollection<global::Microsoft.UI.Xaml.Style>();
        }

        private object Activate_114_Collection()
        {
            return new global::System.Collections.ObjectModel.Collection<global::Microsoft.UI.Xaml.Style>();
        }

        private object Activate_116_DatabasePage()
        {
            return new global::PRIDARA.WinUI.Pages.DB.DatabasePage();
        }

        private object Activate_117_DiagnosticsPage()
        {
            return new global::PRIDARA.WinUI.Pages.Diagnostics.DiagnosticsPage();
        }

        private object Activate_118_HomePage()
        {
            return new global::PRIDARA.WinUI.Pages.Home.HomePage();
        }

        private object Activate_119_LiveViewPage()
        {
            return new global::PRIDARA.WinUI.Pages.LiveView.LiveViewPage();
        }

        private object Activate_120_WatchlistPage()
        {
            return new global::PRIDARA.WinUI.Pages.Watchlist.WatchlistPage();
        }

        private object Activate_121_XTSocketPage()
        {
            return new global::PRIDARA.WinUI.Pages.XTSocket.XTSocketPage();
        }

        private object Activate_124_DataGridCell()
        {
            return new global::CommunityToolkit.WinUI.UI.Controls.DataGridCell();
        }

        private object Activate_125_DataGridColumnHeader()
        {
            return new global::CommunityToolkit.WinUI.UI.Controls.Primitives.DataGridColumnHeader();
        }

        private void StaticInitializer_0_XamlControlsResources()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.XamlControlsResources).TypeHandle);
        }

        private void StaticInitializer_4_DropDownButton()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.DropDownButton).TypeHandle);
        }

        private void StaticInitializer_7_DropDownButton()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PRIDARA.WinUI.Components.DropDownButton).TypeHandle);
        }

        private void StaticInitializer_10_IEnumerable()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.IEnumerable).TypeHandle);
        }

        private void StaticInitializer_11_Expander()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.Expander).TypeHandle);
        }

        private void StaticInitializer_13_ExpandDirection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ExpandDirection).TypeHandle);
        }

        private void StaticInitializer_14_Enum()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Enum).TypeHandle);
        }

        private void StaticInitializer_15_ValueType()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.ValueType).TypeHandle);
        }

        private void StaticInitializer_17_ExpanderTemplateSettings()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ExpanderTemplateSettings).TypeHandle);
        }

        private void StaticInitializer_19_TreeView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TreeView).TypeHandle);
        }

        private void StaticInitializer_24_IList()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.TreeViewNode>).TypeHandle);
        }

        private void StaticInitializer_25_TreeViewNode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TreeViewNode).TypeHandle);
        }

        private void StaticInitializer_27_IList()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IList<object>).TypeHandle);
        }

        private void StaticInitializer_28_TreeViewSelectionMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TreeViewSelectionMode).TypeHandle);
        }

        private void StaticInitializer_29_TreeViewItem()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TreeViewItem).TypeHandle);
        }

        private void StaticInitializer_33_TreeViewItemTemplateSettings()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TreeViewItemTemplateSettings).TypeHandle);
        }

        private void StaticInitializer_34_ExpanderView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PRIDARA.WinUI.Components.ExpanderView).TypeHandle);
        }

        private void StaticInitializer_35_IEnumerable()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IEnumerable<global::PRIDARA.WinUI.Helpers.InfoMap>).TypeHandle);
        }

        private void StaticInitializer_36_HomePageLogo()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PRIDARA.WinUI.Components.HomePageLogo).TypeHandle);
        }

        private void StaticInitializer_37_ProgressBar()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressBar).TypeHandle);
        }

        private void StaticInitializer_39_ProgressBarTemplateSettings()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings).TypeHandle);
        }

        private void StaticInitializer_40_ProgressIndicator()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PRIDARA.WinUI.Components.ProgressIndicator).TypeHandle);
        }

        private void StaticInitializer_41_ActionTile()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PRIDARA.WinUI.FindMyDevice.Components.ActionTile).TypeHandle);
        }

        private void StaticInitializer_42_ICommand()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Windows.Input.ICommand).TypeHandle);
        }

        private void StaticInitializer_45_ProximityToBrushConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PRIDARA.WinUI.FindMyDevice.Helpers.Converters.ProximityToBrushConverter).TypeHandle);
        }

        private void StaticInitializer_46_ResourceStringConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PRIDARA.WinUI.FindMyDevice.Helpers.Converters.ResourceStringConverter).TypeHandle);
        }

        private void StaticInitializer_47_ClosenessInfo()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PRIDARA.WinUI.FindMyDevice.Components.ClosenessInfo).TypeHandle);
        }

        private void StaticInitializer_48_ObservableCollection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.ObservableCollection<string>).TypeHandle);
        }

        private void StaticInitializer_49_Collection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.Collection<string>).TypeHandle);
        }

        private void StaticInitializer_50_Compass()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PRIDARA.WinUI.FindMyDevice.Components.Compass).TypeHandle);
        }

        private void StaticInitializer_51_Coordinate()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PRIDARA.WinUI.FindMyDevice.Models.Coordinate).TypeHandle);
        }

        private void StaticInitializer_52_CollectionVisibilityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.Converters.CollectionVisibilityConverter).TypeHandle);
        }

        private void StaticInitializer_53_EmptyCollectionToObjectConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.Converters.EmptyCollectionToObjectConverter).TypeHandle);
        }

        private void StaticInitializer_54_EmptyObjectToObjectConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.Converters.EmptyObjectToObjectConverter).TypeHandle);
        }

        private void StaticInitializer_55_FmdUITemplate()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PRIDARA.WinUI.FindMyDevice.Components.FmdUITemplate).TypeHandle);
        }

        private void StaticInitializer_56_ObservableCollection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.ObservableCollection<global::PRIDARA.WinUI.FindMyDevice.Components.ActionTile>).TypeHandle);
        }

        private void StaticInitializer_57_Collection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.Collection<global::PRIDARA.WinUI.FindMyDevice.Components.ActionTile>).TypeHandle);
        }

        private void StaticInitializer_58_HuntStopDialog()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PRIDARA.WinUI.FindMyDevice.Components.HuntStopDialog).TypeHandle);
        }

        private void StaticInitializer_60_BoolToVisibilityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.Converters.BoolToVisibilityConverter).TypeHandle);
        }

        private void StaticInitializer_61_BoolToObjectConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.Converters.BoolToObjectConverter).TypeHandle);
        }

        private void StaticInitializer_62_ShimmeringPlaceHolder()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PRIDARA.WinUI.FindMyDevice.Components.ShimmeringPlaceHolder).TypeHandle);
        }

        private void StaticInitializer_63_MapHostControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PRIDARA.WinUI.FindMyDevice.Components.MapHostControl).TypeHandle);
        }

        private void StaticInitializer_64_ResultsContent()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PRIDARA.WinUI.FindMyDevice.Components.ResultsContent).TypeHandle);
        }

        private void StaticInitializer_66_SearchTextBox()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PRIDARA.WinUI.FindMyDevice.Components.SearchTextBox).TypeHandle);
        }

        private void StaticInitializer_68_TrackDeviceDialog()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PRIDARA.WinUI.FindMyDevice.Components.TrackDeviceDialog).TypeHandle);
        }

        private void StaticInitializer_69_InfoBar()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.InfoBar).TypeHandle);
        }

        private void StaticInitializer_72_InfoBarSeverity()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.InfoBarSeverity).TypeHandle);
        }

        private void StaticInitializer_73_InfoBarTemplateSettings()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings).TypeHandle);
        }

        private void StaticInitializer_74_ListViewStyleSelector()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PRIDARA.WinUI.FindMyDevice.Helpers.ListViewStyleSelector).TypeHandle);
        }

        private void StaticInitializer_75_AddDevicePage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PRIDARA.WinUI.FindMyDevice.Pages.AddDevice.AddDevicePage).TypeHandle);
        }

        private void StaticInitializer_77_LoginPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PRIDARA.WinUI.FindMyDevice.Pages.Login.LoginPage).TypeHandle);
        }

        private void StaticInitializer_78_MessagePage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PRIDARA.WinUI.FindMyDevice.Pages.Message.MessagePage).TypeHandle);
        }

        private void StaticInitializer_79_ResultsMapPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PRIDARA.WinUI.FindMyDevice.Pages.ResultsMap.ResultsMapPage).TypeHandle);
        }

        private void StaticInitializer_80_ResultsSummaryPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PRIDARA.WinUI.FindMyDevice.Pages.ResultsSummary.ResultsSummaryPage).TypeHandle);
        }

        private void StaticInitializer_81_BoolNegationConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.Converters.BoolNegationConverter).TypeHandle);
        }

        private void StaticInitializer_82_SelectDevicePage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PRIDARA.WinUI.FindMyDevice.Pages.SelectDevice.SelectDevicePage).TypeHandle);
        }

        private void StaticInitializer_83_TrackPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PRIDARA.WinUI.FindMyDevice.Pages.Track.TrackPage).TypeHandle);
        }

        private void StaticInitializer_84_Color()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Windows.UI.Color).TypeHandle);
        }

        private void StaticInitializer_85_Byte()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(byte).TypeHandle);
        }

        private void StaticInitializer_87_WindowEx()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::WinUIEx.WindowEx).TypeHandle);
        }

        private void StaticInitializer_89_AppWindow()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Windowing.AppWindow).TypeHandle);
        }

        private void StaticInitializer_90_Icon()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::WinUIEx.Icon).TypeHandle);
        }

        private void StaticInitializer_91_WindowState()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::WinUIEx.WindowState).TypeHandle);
        }

        private void StaticInitializer_92_AppWindowPresenter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Windowing.AppWindowPresenter).TypeHandle);
        }

        private void StaticInitializer_93_AppWindowPresenterKind()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Windowing.AppWindowPresenterKind).TypeHandle);
        }

        private void StaticInitializer_94_SystemBackdrop()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::WinUIEx.SystemBackdrop).TypeHandle);
        }

        private void StaticInitializer_95_MainWindow()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PRIDARA.WinUI.MainWindow).TypeHandle);
        }

        private void StaticInitializer_96_AnalysisProfilePage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PRIDARA.WinUI.Pages.AnalysisProfile.AnalysisProfilePage).TypeHandle);
        }

        private void StaticInitializer_97_ConfigPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PRIDARA.WinUI.Pages.Configuration.ConfigPage).TypeHandle);
        }

        private void StaticInitializer_98_DataGrid()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGrid).TypeHandle);
        }

        private void StaticInitializer_99_DataGridClipboardCopyMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridClipboardCopyMode).TypeHandle);
        }

        private void StaticInitializer_100_DataGridLength()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridLength).TypeHandle);
        }

        private void StaticInitializer_101_DataGridGridLinesVisibility()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridGridLinesVisibility).TypeHandle);
        }

        private void StaticInitializer_102_DataGridHeadersVisibility()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridHeadersVisibility).TypeHandle);
        }

        private void StaticInitializer_105_DataGridRowDetailsVisibilityMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridRowDetailsVisibilityMode).TypeHandle);
        }

        private void StaticInitializer_106_DataGridSelectionMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridSelectionMode).TypeHandle);
        }

        private void StaticInitializer_107_ObservableCollection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.ObservableCollection<global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn>).TypeHandle);
        }

        private void StaticInitializer_108_Collection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.Collection<global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn>).TypeHandle);
        }

        private void StaticInitializer_109_DataGridColumn()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn).TypeHandle);
        }

        private void StaticInitializer_111_Nullable()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Nullable<global::CommunityToolkit.WinUI.UI.Controls.DataGridSortDirection>).TypeHandle);
        }

        private void StaticInitializer_112_DataGridSortDirection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridSortDirection).TypeHandle);
        }

        private void StaticInitializer_113_ObservableCollection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.ObservableCollection<global::Microsoft.UI.Xaml.Style>).TypeHandle);
        }

        private void StaticInitializer_114_Collection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.Collection<global::Microsoft.UI.Xaml.Style>).TypeHandle);
        }

        private void StaticInitializer_115_IList()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.IList).TypeHandle);
        }

        private void StaticInitializer_116_DatabasePage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PRIDARA.WinUI.Pages.DB.DatabasePage).TypeHandle);
        }

        private void StaticInitializer_117_DiagnosticsPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PRIDARA.WinUI.Pages.Diagnostics.DiagnosticsPage).TypeHandle);
        }

        private void StaticInitializer_118_HomePage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PRIDARA.WinUI.Pages.Home.HomePage).TypeHandle);
        }

        private void StaticInitializer_119_LiveViewPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PRIDARA.WinUI.Pages.LiveView.LiveViewPage).TypeHandle);
        }

        private void StaticInitializer_120_WatchlistPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PRIDARA.WinUI.Pages.Watchlist.WatchlistPage).TypeHandle);
        }

        private void StaticInitializer_121_XTSocketPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PRIDARA.WinUI.Pages.XTSocket.XTSocketPage).TypeHandle);
        }

        private void StaticInitializer_124_DataGridCell()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.DataGridCell).TypeHandle);
        }

        private void StaticInitializer_125_DataGridColumnHeader()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CommunityToolkit.WinUI.UI.Controls.Primitives.DataGridColumnHeader).TypeHandle);
        }

        private void MapAdd_0_XamlControlsResources(object instance, object key, object item)
        {
            global::System.Collections.Generic.IDictionary<object,object> collection = (global::System.Collections.Generic.IDictionary<object,object>)instance;
            object newKey = key;
            object newItem = item;
            collection.Add(newKey, newItem);
        }

        private void VectorAdd_24_IList(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Controls.TreeViewNode> collection = (global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Controls.TreeViewNode>)instance;
            global::Microsoft.UI.Xaml.Controls.TreeViewNode newItem = (global::Microsoft.UI.Xaml.Controls.TreeViewNode)item;
            collection.Add(newItem);
        }

        private void VectorAdd_27_IList(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<object> collection = (global::System.Collections.Generic.ICollection<object>)instance;
            object newItem = item;
            collection.Add(newItem);
        }

        private void VectorAdd_48_ObservableCollection(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<string> collection = (global::System.Collections.Generic.ICollection<string>)instance;
            string newItem = (string)item;
            collection.Add(newItem);
        }

        private void VectorAdd_49_Collection(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<string> collection = (global::System.Collections.Generic.ICollection<string>)instance;
            string newItem = (string)item;
            collection.Add(newItem);
        }

        private void VectorAdd_56_ObservableCollection(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<global::PRIDARA.WinUI.FindMyDevice.Components.ActionTile> collection = (global::System.Collections.Generic.ICollection<global::PRIDARA.WinUI.FindMyDevice.Components.ActionTile>)instance;
            global::PRIDARA.WinUI.FindMyDevice.Components.ActionTile newItem = (global::PRIDARA.WinUI.FindMyDevice.Components.ActionTile)item;
            collection.Add(newItem);
        }

        private void VectorAdd_57_Collection(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<global::PRIDARA.WinUI.FindMyDevice.Components.ActionTile> collection = (global::System.Collections.Generic.ICollection<global::PRIDARA.WinUI.FindMyDevice.Components.ActionTile>)instance;
            global::PRIDARA.WinUI.FindMyDevice.Components.ActionTile newItem = (global::PRIDARA.WinUI.FindMyDevice.Components.ActionTile)item;
            collection.Add(newItem);
        }

        private void VectorAdd_107_ObservableCollection(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn> collection = (global::System.Collections.Generic.ICollection<global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn>)instance;
            global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn newItem = (global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)item;
            collection.Add(newItem);
        }

        private void VectorAdd_108_Collection(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn> collection = (global::System.Collections.Generic.ICollection<global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn>)instance;
            global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn newItem = (global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)item;
            collection.Add(newItem);
        }

        private void VectorAdd_113_ObservableCollection(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Style> collection = (global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Style>)instance;
            global::Microsoft.UI.Xaml.Style newItem = (global::Microsoft.UI.Xaml.Style)item;
            collection.Add(newItem);
        }

        private void VectorAdd_114_Collection(object instance, object item)
        {
            global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Style> collection = (global::System.Collections.Generic.ICollection<global::Microsoft.UI.Xaml.Style>)instance;
            global::Microsoft.UI.Xaml.Style newItem = (global::Microsoft.UI.Xaml.Style)item;
            collection.Add(newItem);
        }
    }
}
