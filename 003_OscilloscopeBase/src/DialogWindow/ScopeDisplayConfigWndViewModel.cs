/*
 * View model of the display-color dialog. It keeps one ScopeDisplayItemsColor instance for its
 * whole life. Assigning ColorItems copies the nine color fields into that instance rather than
 * replacing it, so the object the parent passed in is never the one edited. OK sends that same
 * instance to the parent's callback and then sets ViewModel_DialogResultConfig to
 * DialogResultTrue. Cancel sets DialogResultFalse without calling back.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using OscilloscopeBase.Mvvm;
using OscilloscopeBase.Model;
using OscilloscopeBase.Model.DataClass;
using OscilloscopeBase.Properties;
using OscilloscopeBase.Helper;
using OscilloscopeBase.CustomizedException;



namespace OscilloscopeBase.DialogWindow
{
    public class ScopeDisplayConfigWndViewModel : ViewModelBase
    {
        #region Properties

        public ScopeDisplayItemsColor ColorItems
        {
            get { return colorItems; }
            set 
            {
                // Copying field by field keeps colorItems as the same reference that the getter
                // and the window's ColorItems property hand out. A null value throws
                // NullReferenceException on this first line.
                colorItems.TriggLine = value.TriggLine;
                colorItems.BaseLine = value.BaseLine;
                colorItems.GridLine = value.GridLine;
                colorItems.Background = value.Background;

                colorItems.XcVertLine = value.XcVertLine;
                colorItems.X1VertLine = value.X1VertLine;
                colorItems.X2VertLine = value.X2VertLine;
                colorItems.Y1HorizLine = value.Y1HorizLine;
                colorItems.Y2HorizLine = value.Y2HorizLine;
            }
        }


        public EnumDialogResult ViewModel_DialogResultConfig
        {
            get 
            {
                return vm_DialogResultConfig; 
            }
            set
            {
                vm_DialogResultConfig = value;
                OnPropertyChanged(() => ViewModel_DialogResultConfig);
            }
        }


        #endregion


        #region Interface

        #region Click OK

        public ICommand ClickOK
        {
            get { return new DelegateCommand(ClickOkProcess, CanExecute); }
        }

        #endregion


        #region Click Cancel

        public ICommand ClickCancel
        {
            get { return new DelegateCommand(ClickCancelProcess, CanExecute); }
        }

        #endregion

        #endregion


        #region Local Variable

        /// <summary>
        /// Created once and never replaced: Init copies into it, and OK passes this very object to
        /// the parent.
        /// </summary>
        private ScopeDisplayItemsColor colorItems = new ScopeDisplayItemsColor();
        private Action<ScopeDisplayItemsColor> btnOKActionOfParentWnd = null;

        /// <summary>
        /// Stays DoNothing until OK or Cancel sets a result.
        /// </summary>
        private EnumDialogResult vm_DialogResultConfig = EnumDialogResult.DoNothing;
        private CulturesHelper culturesHelper = new CulturesHelper(new LangResources());

        #endregion


        #region 建構子

        public ScopeDisplayConfigWndViewModel()
        {
        }

        #endregion


        #region 初始化時傳入顏色項目資料

        public void Init(ScopeDisplayItemsColor currentColorItems, Action<ScopeDisplayItemsColor> okActionOfParentWnd)
        {
            // A null argument keeps the defaults of a newly created ScopeDisplayItemsColor.
            if (currentColorItems != null)
                ColorItems = currentColorItems;

            btnOKActionOfParentWnd = okActionOfParentWnd;
        }

        #endregion


        #region 按鈕 "取消",  "確定", "Apply", 後端 "執行" 相關功能

        #region 按鈕 "取消",  "確定", "Apply" 後端 "執行" 判斷式

        private bool CanExecute(object obj)
        {
            return true;
        }

        #endregion


        #region OK Position Method

        /// <summary>
        /// The callback receives the view model's own instance, not a copy. If the callback throws,
        /// the message box is shown and the result is left unset.
        /// </summary>
        private void ClickOkProcess(object obj)
        {
            try
            {
                if (btnOKActionOfParentWnd != null)
                    btnOKActionOfParentWnd(colorItems);

                ViewModel_DialogResultConfig = EnumDialogResult.DialogResultTrue;
            }
            catch (ScopeApException appExp)
            {
                MessageBox.Show(appExp.MsgInCurrentLanguage);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion


        #region Cancel Position Method

        private void ClickCancelProcess(object obj)
        {
            ViewModel_DialogResultConfig = EnumDialogResult.DialogResultFalse;
        }

        #endregion

        #endregion
    }
}
