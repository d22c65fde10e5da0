/*
 * Code-behind of the dialog that picks one symbol from a list of device entries. The constructor
 * sets the owner, takes the view model from DataContext and assigns the list, which fills the view
 * model's dropdown. Once ShowDialog returns true, the caller reads the selected name together with
 * the address, data type and auto-allocation flag that the view model's OK step copied into
 * SelectedSymbolData. Changes to DialogResultConfig are turned into the window's DialogResult.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using OscilloscopeBase.Model;
using OscilloscopeBase.Model.DataClass;

namespace OscilloscopeBase.DialogWindow
{
    public partial class SelectSymbolWindow : Window
    {
        #region 提供可供外部取用的屬性

        public String SelectedSymbolName
        {
            get 
            {
                // Returns the current selection text even when OK found no entry with that ID.
                if (selSymbolWndViewModel != null)
                    return selSymbolWndViewModel.SymbolNameSelection;
                else
                    return "";
            }
        }


        public String DeviceNameOfSelectedSymbolName
        {
            get
            {
                // Reads SelectedSymbolData, which keeps the values from new DeviceTableData()
                // unless OK matched an entry.
                if (selSymbolWndViewModel != null)
                    return selSymbolWndViewModel.SelectedSymbolData.Addr;
                else
                    return "";
            }
        }


        public String DataTypeOfSelectedSymbolName
        {
            get
            {
                if (selSymbolWndViewModel != null)
                    return selSymbolWndViewModel.SelectedSymbolData.DataType;
                else
                    return "";
            }
        }


        public Boolean SelectedSymbolIsAutoAlloc
        {
            get
            {
                // Falls back to true when the view model is missing, whereas the string getters
                // fall back to "".
                if (selSymbolWndViewModel != null)
                    return selSymbolWndViewModel.SelectedSymbolData.IsAutoAllocRegister;
                else
                    return true;
            }
        }

        #endregion

        #region 建構子

        /// <summary>
        /// 建構子(新增)
        /// </summary>
        /// <param name="parent">呼叫來源視窗</param>
        public SelectSymbolWindow(Window parent, List<DeviceTableData> symbolInfoesFromISPSoft)
        {
            InitializeComponent();

            this.Owner = parent;

            selSymbolWndViewModel = this.DataContext as SelectSymbolWindowViewModel;

            // Assigning rebuilds SymbolNameList and preselects the first entry when the list is
            // non-empty. A null or empty list leaves the dropdown and selection as they were.
            selSymbolWndViewModel.SymbolInfoesFromISPSoft = symbolInfoesFromISPSoft;
        }

        #endregion


        #region Local Variable

        SelectSymbolWindowViewModel selSymbolWndViewModel = null;

        #endregion


        #region 設定控制OPen Window Result and Close Window

        /// <summary>
        /// 參考 "DialogResultConfig" 於SelectSymbolWindow.xaml
        /// </summary>
        public EnumDialogResult DialogResultConfig
        {
            get { return (EnumDialogResult)GetValue(DialogResultConfigProperty); }
            set { SetValue(DialogResultConfigProperty, value); }
        }

        public static readonly DependencyProperty DialogResultConfigProperty =
            DependencyProperty.Register("DialogResultConfig", typeof(EnumDialogResult), typeof(SelectSymbolWindow),
            new PropertyMetadata(OnDialogResultConfigChanged));

        /// <summary>
        /// DoNothing, the starting value, is ignored. DialogResultTrue and DialogResultFalse set
        /// DialogResult, which closes a window shown with ShowDialog and becomes its return value,
        /// and the false branch also calls Close.
        /// </summary>
        private static void OnDialogResultConfigChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            SelectSymbolWindow selSymbolWnd = dp as SelectSymbolWindow;
            if (selSymbolWnd != null)
            {
                EnumDialogResult result = (EnumDialogResult)e.NewValue;
                if (result == EnumDialogResult.DoNothing)
                {
                    //開啟過後,rac送值為 DoNothing,故先做此判別
                }
                else if (result == EnumDialogResult.DialogResultTrue)
                {
                    selSymbolWnd.DialogResult = true;
                }
                else if (result == EnumDialogResult.DialogResultFalse)
                {
                    selSymbolWnd.DialogResult = false;
                    selSymbolWnd.Close();
                }
            }
        }

        #endregion
    }
}
