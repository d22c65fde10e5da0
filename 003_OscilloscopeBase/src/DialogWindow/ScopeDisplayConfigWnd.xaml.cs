/*
 * Code-behind of the dialog for choosing scope display colors. The constructor sets the owner,
 * takes the view model from DataContext after InitializeComponent and passes it the current colors
 * and the parent's OK callback. Callers read ColorItems afterwards to get the edited colors.
 * Changes to the DialogResultConfig dependency property are turned by its change handler into the
 * window's DialogResult.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using OscilloscopeBase.Model;
using OscilloscopeBase.Model.DataClass;



namespace OscilloscopeBase.DialogWindow
{
    public partial class ScopeDisplayConfigWnd : Window
    {
        #region 提供可供外部呼叫的屬性
        /// <summary>
        /// 顏色項目設定集合
        /// </summary>
        public ScopeDisplayItemsColor ColorItems
        {
            get 
            {
                // Returns the view model's own color object rather than a copy, and null only when
                // DataContext was not a ScopeDisplayConfigWndViewModel.
                if (scopeDispConfigViewModel != null)
                    return scopeDispConfigViewModel.ColorItems;
                else
                    return null;
            }
        }
        #endregion


        #region 建構子

        /// <summary>
        /// 建構子(新增)
        /// </summary>
        /// <param name="parent">呼叫來源視窗</param>
        /// <param name="currentColorItems">目前設定的集合</param>
        /// <param name="okActionOfParentWnd">可夾帶的事件Methol</param>
        public ScopeDisplayConfigWnd(Window parent, ScopeDisplayItemsColor currentColorItems, Action<ScopeDisplayItemsColor> okActionOfParentWnd)
        {
            InitializeComponent();

            this.Owner = parent;

            // Has to follow InitializeComponent, which sets up the DataContext read here. If
            // DataContext is not a ScopeDisplayConfigWndViewModel, the cast yields null and the
            // Init call below throws NullReferenceException.
            scopeDispConfigViewModel = this.DataContext as ScopeDisplayConfigWndViewModel;

            scopeDispConfigViewModel.Init(currentColorItems, okActionOfParentWnd);
        }

        #endregion


        #region Local Variable
        ScopeDisplayConfigWndViewModel scopeDispConfigViewModel = null;
        #endregion


        #region 設定控制OPen Window Result and Close Window

        /// <summary>
        /// 參考 "DialogResultConfig" 於ScopeDisplayConfigWnd.xaml
        /// </summary>
        public EnumDialogResult DialogResultConfig
        {
            get { return (EnumDialogResult)GetValue(DialogResultConfigProperty); }
            set { SetValue(DialogResultConfigProperty, value); }
        }

        public static readonly DependencyProperty DialogResultConfigProperty =
            DependencyProperty.Register("DialogResultConfig", typeof(EnumDialogResult), typeof(ScopeDisplayConfigWnd),
            new PropertyMetadata(OnDialogResultConfigChanged));

        /// <summary>
        /// DoNothing, the value a fresh view model starts with, is ignored. The callback only runs
        /// when the value actually changes, so setting the same result twice has no further effect.
        /// Setting DialogResult on a window shown with ShowDialog closes it and makes ShowDialog
        /// return that value.
        /// </summary>
        private static void OnDialogResultConfigChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            ScopeDisplayConfigWnd scopeDispConfigWnd = dp as ScopeDisplayConfigWnd;
            if (scopeDispConfigWnd != null)
            {
                EnumDialogResult result = (EnumDialogResult)e.NewValue;
                if (result == EnumDialogResult.DoNothing)
                {
                    //開啟過後,rac送值為 DoNothing,故先做此判別
                }
                else if (result == EnumDialogResult.DialogResultTrue)
                {
                    scopeDispConfigWnd.DialogResult = true;
                }
                else if (result == EnumDialogResult.DialogResultFalse)
                {
                    scopeDispConfigWnd.DialogResult = false;
                    scopeDispConfigWnd.Close();
                }
            }
        }

        #endregion
    }
}
