#pragma warning disable 1591

namespace PRIDARA.WinUI.PRIDARA_WinUI_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private void set_84_InfoBar_CloseButtonStyle(object instance, object Value)
        {
            (( global::Microsoft.UI.Xaml.Controls.InfoBar)instance).CloseButtonStyle = ( global::Microsoft.UI.Xaml.Style) Value;
        }

        private object get_85_InfoBar_ContentTemplate(object instance)
        {
            return (( global::Microsoft.UI.Xaml.Controls.InfoBar)instance).ContentTemplate;
        }

        private void set_85_InfoBar_ContentTemplate(object instance, object Value)
        {
            (( global::Microsoft.UI.Xaml.Controls.InfoBar)instance).ContentTemplate = ( global::Microsoft.UI.Xaml.DataTemplate) Value;
        }

        private object get_86_InfoBar_IconSource(object instance)
        {
            return (( global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IconSource;
        }

        private void set_86_InfoBar_IconSource(object instance, object Value)
        {
            (( global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IconSource = ( global::Microsoft.UI.Xaml.Controls.IconSource) Value;
        }

        private object get_87_InfoBar_IsIconVisible(object instance)
        {
            return (( global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IsIconVisible;
        }

        private void set_87_InfoBar_IsIconVisible(object instance, object Value)
        {
            (( global::Microsoft.UI.Xaml.Controls.InfoBar)instance).IsIconVisible =  (bool) Value;
        }

        private object get_88_InfoBar_Message(object instance)
        {
            return (( global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Message;
        }

        private void set_88_InfoBar_Message(object instance, object Value)
        {
            (( global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Message = ( string) Value;
        }

        private object get_89_InfoBar_Severity(object instance)
        {
            return (( global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Severity;
        }

        private void set_89_InfoBar_Severity(object instance, object Value)
        {
            (( global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Severity = ( global::Microsoft.UI.Xaml.Controls.InfoBarSeverity) Value;
        }

        private object get_90_InfoBar_TemplateSettings(object instance)
        {
            return (( global::Microsoft.UI.Xaml.Controls.InfoBar)instance).TemplateSettings;
        }

        private object get_91_InfoBar_Title(object instance)
        {
            return (( global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Title;
        }

        private void set_91_InfoBar_Title(object instance, object Value)
        {
            (( global::Microsoft.UI.Xaml.Controls.InfoBar)instance).Title = ( string) Value;
        }

        private object get_92_ListViewStyleSelector_NormalStyle(object instance)
        {
            return (( global::PRIDARA.WinUI.FindMyDevice.Helpers.ListViewStyleSelector)instance).NormalStyle;
        }

        private void set_92_ListViewStyleSelector_NormalStyle(object instance, object Value)
        {
            (( global::PRIDARA.WinUI.FindMyDevice.Helpers.ListViewStyleSelector)instance).NormalStyle = ( global::Microsoft.UI.Xaml.Style) Value;
        }

        private object get_93_ListViewStyleSelector_HuntedStyle(object instance)
        {
            return (( global::PRIDARA.WinUI.FindMyDevice.Helpers.ListViewStyleSelector)instance).HuntedStyle;
        }

        private void set_93_ListViewStyleSelector_HuntedStyle(object instance, object Value)
        {
            (( global::PRIDARA.WinUI.FindMyDevice.Helpers.ListViewStyleSelector)instance).HuntedStyle = ( global::Microsoft.UI.Xaml.Style) Value;
        }

        private object get_94_Color_A(object instance)
        {
            return (( global::Windows.UI.Color)instance).A;
        }

        private void set_94_Color_A(object instance, object Value)
        {
            global::Windows.UI.Color __tobj = (global::Windows.UI.Color)instance;
            __tobj.A =  (byte) Value;
        }

        private object get_95_Color_R(object instance)
        {
            return (( global::Windows.UI.Color)instance).R;
        }

        private void set_95_Color_R(object instance, object Value)
        {
            global::Windows.UI.Color __tobj = (global::Windows.UI.Color)instance;
            __tobj.R =  (byte) Value;
        }

        private object get_96_Color_G(object instance)
        {
            return (( global::Windows.UI.Color)instance).G;
        }

        private void set_96_Color_G(object instance, object Value)
        {
            global::Windows.UI.Color __tobj = (global::Windows.UI.Color)instance;
            __tobj.G =  (byte) Value;
        }

        private object get_97_Color_B(object instance)
        {
            return (( global::Windows.UI.Color)instance).B;
        }

        private void set_97_Color_B(object instance, object Value)
        {
            global::Windows.UI.Color __tobj = (global::Windows.UI.Color)instance;
            __tobj.B =  (byte) Value;
        }

        private object get_98_WindowEx_WindowContent(object instance)
        {
            return (( global::WinUIEx.WindowEx)instance).WindowContent;
        }

        private void set_98_WindowEx_WindowContent(object instance, object Value)
        {
            (( global::WinUIEx.WindowEx)instance).WindowContent = ( object) Value;
        }

        private object get_99_WindowEx_AppWindow(object instance)
        {
            return (( global::WinUIEx.WindowEx)instance).AppWindow;
        }

        private object get_100_WindowEx_TaskBarIcon(object instance)
        {
            return (( global::WinUIEx.WindowEx)instance).TaskBarIcon;
        }

        private void set_100_WindowEx_TaskBarIcon(object instance, object Value)
        {
            (( global::WinUIEx.WindowEx)instance).TaskBarIcon = ( global::WinUIEx.Icon) Value;
        }

        private object get_101_WindowEx_Title(object instance)
        {
            return (( global::WinUIEx.WindowEx)instance).Title;
        }

        private void set_101_WindowEx_Title(object instance, object Value)
        {
            (( global::WinUIEx.WindowEx)instance).Title = ( string) Value;
        }

        private object get_102_WindowEx_PersistenceId(object instance)
        {
            return (( global::WinUIEx.WindowEx)instance).PersistenceId;
        }

        private void set_102_WindowEx_PersistenceId(object instance, object Value)
        {
            (( global::WinUIEx.WindowEx)instance).PersistenceId = ( string) Value;
        }

        private object get_103_WindowEx_IsTitleBarVisible(object instance)
        {
            return (( global::WinUIEx.WindowEx)instance).IsTitleBarVisible;
        }

        private void set_103_WindowEx_IsTitleBarVisible(object instance, object Value)
        {
            (( global::WinUIEx.WindowEx)instance).IsTitleBarVisible =  (bool) Value;
        }

        private object get_104_WindowEx_IsMinimizable(object instance)
        {
            return (( global::WinUIEx.WindowEx)instance).IsMinimizable;
        }

        private void set_104_WindowEx_IsMinimizable(object instance, object Value)
        {
            (( global::WinUIEx.WindowEx)instance).IsMinimizable =  (bool) Value;
        }

        private object get_105_WindowEx_IsMaximizable(object instance)
        {
            return (( global::WinUIEx.WindowEx)instance).IsMaximizable;
        }

        private void set_105_WindowEx_IsMaximizable(object instance, object Value)
        {
            (( global::WinUIEx.WindowEx)instance).IsMaximizable =  (bool) Value;
        }

        private object get_106_WindowEx_IsResizable(object instance)
        {
            return (( global::WinUIEx.WindowEx)instance).IsResizable;
        }

        private void set_106_WindowEx_IsResizable(object instance, object Value)
        {
            (( global::WinUIEx.WindowEx)instance).IsResizable =  (bool) Value;
        }

        private object get_107_WindowEx_IsVisibleInTray(object instance)
        {
            return (( global::WinUIEx.WindowEx)instance).IsVisibleInTray;
        }

        private void set_107_WindowEx_IsVisibleInTray(object instance, object Value)
        {
            (( global::WinUIEx.WindowEx)instance).IsVisibleInTray =  (bool) Value;
        }

        private object get_108_WindowEx_WindowState(object instance)
        {
            return (( global::WinUIEx.WindowEx)instance).WindowState;
        }

        private void set_108_WindowEx_WindowState(object instance, object Value)
        {
            (( global::WinUIEx.WindowEx)instance).WindowState = ( global::WinUIEx.WindowState) Value;
        }

        private object get_109_WindowEx_IsShownInSwitchers(object instance)
        {
            return (( global::WinUIEx.WindowEx)instance).IsShownInSwitchers;
        }

        private void set_109_WindowEx_IsShownInSwitchers(object instance, object Value)
        {
            (( global::WinUIEx.WindowEx)instance).IsShownInSwitchers =  (bool) Value;
        }

        private object get_110_WindowEx_IsAlwaysOnTop(object instance)
        {
            return (( global::WinUIEx.WindowEx)instance).IsAlwaysOnTop;
        }

        private void set_110_WindowEx_IsAlwaysOnTop(object instance, object Value)
        {
            (( global::WinUIEx.WindowEx)instance).IsAlwaysOnTop =  (bool) Value;
        }

        private object get_111_WindowEx_Presenter(object instance)
        {
            return (( global::WinUIEx.WindowEx)instance).Presenter;
        }

        private object get_112_WindowEx_PresenterKind(object instance)
        {
            return (( global::WinUIEx.WindowEx)instance).PresenterKind;
        }

        private void set_112_WindowEx_PresenterKind(object instance, object Value)
        {
            (( global::WinUIEx.WindowEx)instance).PresenterKind = ( global::Microsoft.UI.Windowing.AppWindowPresenterKind) Value;
        }

        private object get_113_WindowEx_Width(object instance)
        {
            return (( global::WinUIEx.WindowEx)instance).Width;
        }

        private void set_113_WindowEx_Width(object instance, object Value)
        {
            (( global::WinUIEx.WindowEx)instance).Width =  (double) Value;
        }

        private object get_114_WindowEx_Height(object instance)
        {
            return (( global::WinUIEx.WindowEx)instance).Height;
        }

        private void set_114_WindowEx_Height(object instance, object Value)
        {
            (( global::WinUIEx.WindowEx)instance).Height =  (double) Value;
        }

        private object get_115_WindowEx_MinWidth(object instance)
        {
            return (( global::WinUIEx.WindowEx)instance).MinWidth;
        }

        private void set_115_WindowEx_MinWidth(object instance, object Value)
        {
            (( global::WinUIEx.WindowEx)instance).MinWidth =  (double) Value;
        }

        private object get_116_WindowEx_MinHeight(object instance)
        {
            return (( global::WinUIEx.WindowEx)instance).MinHeight;
        }

        private void set_116_WindowEx_MinHeight(object instance, object Value)
        {
            (( global::WinUIEx.WindowEx)instance).MinHeight =  (double) Value;
        }

        private object get_117_WindowEx_MaxWidth(object instance)
        {
            return (( global::WinUIEx.WindowEx)instance).MaxWidth;
        }

        private void set_117_WindowEx_MaxWidth(object instance, object Value)
        {
            (( global::WinUIEx.WindowEx)instance).MaxWidth =  (double) Value;
        }

        private object get_118_WindowEx_MaxHeight(object instance)
        {
            return (( global::WinUIEx.WindowEx)instance).MaxHeight;
        }

        private void set_118_WindowEx_MaxHeight(object instance, object Value)
        {
            (( global::WinUIEx.WindowEx)instance).MaxHeight =  (double) Value;
        }

        private object get_119_WindowEx_Backdrop(object instance)
        {
            return (( global::WinUIEx.WindowEx)instance).Backdrop;
        }

        private void set_119_WindowEx_Backdrop(object instance, object Value)
        {
            (( global::WinUIEx.WindowEx)instance).Backdrop = ( global::WinUIEx.SystemBackdrop) Value;
        }

        private object get_120_DataGrid_AutoGenerateColumns(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).AutoGenerateColumns;
        }

        private void set_120_DataGrid_AutoGenerateColumns(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).AutoGenerateColumns =  (bool) Value;
        }

        private object get_121_DataGrid_CellStyle(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).CellStyle;
        }

        private void set_121_DataGrid_CellStyle(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).CellStyle = ( global::Microsoft.UI.Xaml.Style) Value;
        }

        private object get_122_DataGrid_ColumnHeaderStyle(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).ColumnHeaderStyle;
        }

        private void set_122_DataGrid_ColumnHeaderStyle(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).ColumnHeaderStyle = ( global::Microsoft.UI.Xaml.Style) Value;
        }

        private object get_123_DataGrid_AlternatingRowBackground(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).AlternatingRowBackground;
        }

        private void set_123_DataGrid_AlternatingRowBackground(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).AlternatingRowBackground = ( global::Microsoft.UI.Xaml.Media.Brush) Value;
        }

        private object get_124_DataGrid_AlternatingRowForeground(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).AlternatingRowForeground;
        }

        private void set_124_DataGrid_AlternatingRowForeground(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).AlternatingRowForeground = ( global::Microsoft.UI.Xaml.Media.Brush) Value;
        }

        private object get_125_DataGrid_AreRowDetailsFrozen(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).AreRowDetailsFrozen;
        }

        private void set_125_DataGrid_AreRowDetailsFrozen(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).AreRowDetailsFrozen =  (bool) Value;
        }

        private object get_126_DataGrid_AreRowGroupHeadersFrozen(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).AreRowGroupHeadersFrozen;
        }

        private void set_126_DataGrid_AreRowGroupHeadersFrozen(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).AreRowGroupHeadersFrozen =  (bool) Value;
        }

        private object get_127_DataGrid_CanUserReorderColumns(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).CanUserReorderColumns;
        }

        private void set_127_DataGrid_CanUserReorderColumns(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).CanUserReorderColumns =  (bool) Value;
        }

        private object get_128_DataGrid_CanUserResizeColumns(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).CanUserResizeColumns;
        }

        private void set_128_DataGrid_CanUserResizeColumns(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).CanUserResizeColumns =  (bool) Value;
        }

        private object get_129_DataGrid_CanUserSortColumns(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).CanUserSortColumns;
        }

        private void set_129_DataGrid_CanUserSortColumns(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).CanUserSortColumns =  (bool) Value;
        }

        private object get_130_DataGrid_ClipboardCopyMode(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).ClipboardCopyMode;
        }

        private void set_130_DataGrid_ClipboardCopyMode(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).ClipboardCopyMode = ( global::CommunityToolkit.WinUI.UI.Controls.DataGridClipboardCopyMode) Value;
        }

        private object get_131_DataGrid_ColumnHeaderHeight(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).ColumnHeaderHeight;
        }

        private void set_131_DataGrid_ColumnHeaderHeight(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).ColumnHeaderHeight =  (double) Value;
        }

        private object get_132_DataGrid_ColumnWidth(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).ColumnWidth;
        }

        private void set_132_DataGrid_ColumnWidth(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).ColumnWidth = ( global::CommunityToolkit.WinUI.UI.Controls.DataGridLength) Value;
        }

        private object get_133_DataGrid_DataFetchSize(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).DataFetchSize;
        }

        private void set_133_DataGrid_DataFetchSize(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).DataFetchSize =  (double) Value;
        }

        private object get_134_DataGrid_DragIndicatorStyle(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).DragIndicatorStyle;
        }

        private void set_134_DataGrid_DragIndicatorStyle(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).DragIndicatorStyle = ( global::Microsoft.UI.Xaml.Style) Value;
        }

        private object get_135_DataGrid_DropLocationIndicatorStyle(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).DropLocationIndicatorStyle;
        }

        private void set_135_DataGrid_DropLocationIndicatorStyle(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).DropLocationIndicatorStyle = ( global::Microsoft.UI.Xaml.Style) Value;
        }

        private object get_136_DataGrid_FrozenColumnCount(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).FrozenColumnCount;
        }

        private void set_136_DataGrid_FrozenColumnCount(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).FrozenColumnCount =  (int) Value;
        }

        private object get_137_DataGrid_GridLinesVisibility(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).GridLinesVisibility;
        }

        private void set_137_DataGrid_GridLinesVisibility(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).GridLinesVisibility = ( global::CommunityToolkit.WinUI.UI.Controls.DataGridGridLinesVisibility) Value;
        }

        private object get_138_DataGrid_HeadersVisibility(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).HeadersVisibility;
        }

        private void set_138_DataGrid_HeadersVisibility(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).HeadersVisibility = ( global::CommunityToolkit.WinUI.UI.Controls.DataGridHeadersVisibility) Value;
        }

        private object get_139_DataGrid_HorizontalGridLinesBrush(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).HorizontalGridLinesBrush;
        }

        private void set_139_DataGrid_HorizontalGridLinesBrush(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).HorizontalGridLinesBrush = ( global::Microsoft.UI.Xaml.Media.Brush) Value;
        }

        private object get_140_DataGrid_HorizontalScrollBarVisibility(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).HorizontalScrollBarVisibility;
        }

        private void set_140_DataGrid_HorizontalScrollBarVisibility(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).HorizontalScrollBarVisibility = ( global::Microsoft.UI.Xaml.Controls.ScrollBarVisibility) Value;
        }

        private object get_141_DataGrid_IsReadOnly(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).IsReadOnly;
        }

        private void set_141_DataGrid_IsReadOnly(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).IsReadOnly =  (bool) Value;
        }

        private object get_142_DataGrid_IsValid(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).IsValid;
        }

        private object get_143_DataGrid_IncrementalLoadingThreshold(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).IncrementalLoadingThreshold;
        }

        private void set_143_DataGrid_IncrementalLoadingThreshold(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).IncrementalLoadingThreshold =  (double) Value;
        }

        private object get_144_DataGrid_IncrementalLoadingTrigger(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).IncrementalLoadingTrigger;
        }

        private void set_144_DataGrid_IncrementalLoadingTrigger(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).IncrementalLoadingTrigger = ( global::Microsoft.UI.Xaml.Controls.IncrementalLoadingTrigger) Value;
        }

        private object get_145_DataGrid_ItemsSource(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).ItemsSource;
        }

        private void set_145_DataGrid_ItemsSource(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).ItemsSource = ( global::System.Collections.IEnumerable) Value;
        }

        private object get_146_DataGrid_MaxColumnWidth(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).MaxColumnWidth;
        }

        private void set_146_DataGrid_MaxColumnWidth(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).MaxColumnWidth =  (double) Value;
        }

        private object get_147_DataGrid_MinColumnWidth(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).MinColumnWidth;
        }

        private void set_147_DataGrid_MinColumnWidth(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).MinColumnWidth =  (double) Value;
        }

        private object get_148_DataGrid_RowBackground(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).RowBackground;
        }

        private void set_148_DataGrid_RowBackground(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).RowBackground = ( global::Microsoft.UI.Xaml.Media.Brush) Value;
        }

        private object get_149_DataGrid_RowDetailsTemplate(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).RowDetailsTemplate;
        }

        private void set_149_DataGrid_RowDetailsTemplate(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).RowDetailsTemplate = ( global::Microsoft.UI.Xaml.DataTemplate) Value;
        }

        private object get_150_DataGrid_RowDetailsVisibilityMode(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).RowDetailsVisibilityMode;
        }

        private void set_150_DataGrid_RowDetailsVisibilityMode(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).RowDetailsVisibilityMode = ( global::CommunityToolkit.WinUI.UI.Controls.DataGridRowDetailsVisibilityMode) Value;
        }

        private object get_151_DataGrid_RowForeground(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).RowForeground;
        }

        private void set_151_DataGrid_RowForeground(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).RowForeground = ( global::Microsoft.UI.Xaml.Media.Brush) Value;
        }

        private object get_152_DataGrid_RowHeight(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).RowHeight;
        }

        private void set_152_DataGrid_RowHeight(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).RowHeight =  (double) Value;
        }

        private object get_153_DataGrid_RowHeaderWidth(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).RowHeaderWidth;
        }

        private void set_153_DataGrid_RowHeaderWidth(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).RowHeaderWidth =  (double) Value;
        }

        private object get_154_DataGrid_RowHeaderStyle(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).RowHeaderStyle;
        }

        private void set_154_DataGrid_RowHeaderStyle(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).RowHeaderStyle = ( global::Microsoft.UI.Xaml.Style) Value;
        }

        private object get_155_DataGrid_RowStyle(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).RowStyle;
        }

        private void set_155_DataGrid_RowStyle(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).RowStyle = ( global::Microsoft.UI.Xaml.Style) Value;
        }

        private object get_156_DataGrid_SelectionMode(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).SelectionMode;
        }

        private void set_156_DataGrid_SelectionMode(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).SelectionMode = ( global::CommunityToolkit.WinUI.UI.Controls.DataGridSelectionMode) Value;
        }

        private object get_157_DataGrid_SelectedIndex(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).SelectedIndex;
        }

        private void set_157_DataGrid_SelectedIndex(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).SelectedIndex =  (int) Value;
        }

        private object get_158_DataGrid_SelectedItem(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).SelectedItem;
        }

        private void set_158_DataGrid_SelectedItem(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).SelectedItem =  Value;
        }

        private object get_159_DataGrid_VerticalGridLinesBrush(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).VerticalGridLinesBrush;
        }

        private void set_159_DataGrid_VerticalGridLinesBrush(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).VerticalGridLinesBrush = ( global::Microsoft.UI.Xaml.Media.Brush) Value;
        }

        private object get_160_DataGrid_VerticalScrollBarVisibility(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).VerticalScrollBarVisibility;
        }

        private void set_160_DataGrid_VerticalScrollBarVisibility(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).VerticalScrollBarVisibility = ( global::Microsoft.UI.Xaml.Controls.ScrollBarVisibility) Value;
        }

        private object get_161_DataGrid_Columns(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGrid)instance).Columns;
        }

        private object get_162_DataGridColumn_ActualWidth(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).ActualWidth;
        }

        private object get_163_DataGridColumn_CanUserReorder(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).CanUserReorder;
        }

        private void set_163_DataGridColumn_CanUserReorder(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).CanUserReorder =  (bool) Value;
        }

        private object get_164_DataGridColumn_CanUserResize(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).CanUserResize;
        }

        private void set_164_DataGridColumn_CanUserResize(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).CanUserResize =  (bool) Value;
        }

        private object get_165_DataGridColumn_CanUserSort(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).CanUserSort;
        }

        private void set_165_DataGridColumn_CanUserSort(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).CanUserSort =  (bool) Value;
        }

        private object get_166_DataGridColumn_CellStyle(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).CellStyle;
        }

        private void set_166_DataGridColumn_CellStyle(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).CellStyle = ( global::Microsoft.UI.Xaml.Style) Value;
        }

        private object get_167_DataGridColumn_ClipboardContentBinding(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).ClipboardContentBinding;
        }

        private void set_167_DataGridColumn_ClipboardContentBinding(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).ClipboardContentBinding = ( global::Microsoft.UI.Xaml.Data.Binding) Value;
        }

        private object get_168_DataGridColumn_DisplayIndex(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).DisplayIndex;
        }

        private void set_168_DataGridColumn_DisplayIndex(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).DisplayIndex =  (int) Value;
        }

        private object get_169_DataGridColumn_DragIndicatorStyle(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).DragIndicatorStyle;
        }

        private void set_169_DataGridColumn_DragIndicatorStyle(object instance, object Value)
        {
            (( global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).DragIndicatorStyle = ( global::Microsoft.UI.Xaml.Style) Value;
        }

        private object get_170_DataGridColumn_HeaderStyle(object instance)
        {
            return (( global::CommunityToolkit.WinUI.UI.Controls.DataGridColumn)instance).HeaderStyle;
        }
    }
}
