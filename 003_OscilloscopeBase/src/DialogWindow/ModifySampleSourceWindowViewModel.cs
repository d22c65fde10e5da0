/*
 * Backs the dialog that adds or edits a sampling source, holding the symbol name, device name,
 * data type, comment and auto-allocation flag for the view. The parent first calls Init_ForAddNew
 * or Init_ForModify. Either one stores the dialog window, the device entries offered for picking
 * and the parent's OK callback, and the modify variant also copies in the fields of the current
 * entry. The select-symbol command opens SelectSymbolWindow over a copy of that list and writes
 * the picked values back into these properties. OK hands SymbolName and DeviceName to the parent
 * callback and then sets ViewModel_DialogResultConfig, while Cancel only sets that result.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;

using OscilloscopeBase.Mvvm;
using OscilloscopeBase.Model;
using OscilloscopeBase.Model.DataClass;
using OscilloscopeBase.Properties;
using OscilloscopeBase.Helper;
using OscilloscopeBase.CustomizedException;


namespace OscilloscopeBase.DialogWindow
{
    public class ModifySampleSourceWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Tells a new entry apart from an edited one; Action is set only by the two Init methods,
        /// since its setter is private.
        /// </summary>
        public enum EnumModifySampleSrc
        {
            AddNew,
            Modify
        }

        #region Properties

        /// <summary>
        /// Kept so SelectSymbolWindow can be opened with this dialog as its owner.
        /// </summary>
        private Window _wndOfThisViewModel = null;

        private EnumModifySampleSrc action = EnumModifySampleSrc.AddNew;
        public EnumModifySampleSrc Action
        {
            get 
            {
                return action; 
            }
            private set
            {
                action = value;
                OnPropertyChanged(() => Action);
            }
        }

        private String symbolName = "";
        public String SymbolName
        {
            get 
            {
                return symbolName; 
            }
            set
            {
                symbolName = value;
                OnPropertyChanged(() => SymbolName);
            }
        }

        private String deviceName = "";
        public String DeviceName
        {
            get 
            {
                // The getter returns the stored text trimmed and upper-cased, so " d100 " reads
                // back as "D100". The backing field keeps the raw text, so every read, including
                // the one passed to the OK callback, gets the normalized form.
                return deviceName.Trim().ToUpper(); 
            }
            set
            {
                deviceName = value;
                OnPropertyChanged(() => DeviceName);
            }
        }

        private Boolean deviceIsAutoAlloc = false;
        public Boolean DeviceIsAutoAlloc
        {
            get
            {
                return deviceIsAutoAlloc;
            }
            set
            {
                deviceIsAutoAlloc = value;
                OnPropertyChanged(() => DeviceIsAutoAlloc);
            }
        }

        /// <summary>
        /// Both are plain auto-properties that raise no change notification, so setting them from
        /// code, as a symbol pick does for DataType, does not notify a bound view.
        /// </summary>
        public String DataType { get; set; }
        public String Comment { get; set; }


        /// <summary>
        /// Called on OK with the symbol name and the normalized device name; when null, OK only
        /// sets the dialog result.
        /// </summary>
        private ModSampleSrc_OkAction btnOKActionOfParentWnd = null;

        /// <summary>
        /// Entries offered in the symbol picker; when null, the picker is opened with an empty
        /// list.
        /// </summary>
        private List<DeviceTableData> symbolInfoes = null;


        /// <summary>
        /// Starts as DoNothing; OK sets DialogResultTrue and Cancel sets DialogResultFalse.
        /// </summary>
        private EnumDialogResult vm_DialogResultConfig = EnumDialogResult.DoNothing;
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
            // Each read builds a new DelegateCommand, and CanExecute always returns true, so the
            // command is always enabled.
            get { return new DelegateCommand(ClickOkProcess, CanExecute); }
        }

        #endregion


        #region Click Cancel

        public ICommand ClickCancel
        {
            get { return new DelegateCommand(ClickCancelProcess, CanExecute); }
        }

        #endregion


        #region Click Select Symbol

        public ICommand ClickSelectSymbol
        {
            get { return new DelegateCommand(ClickSelectSymbolProcess, CanExecute); }
        }

        #endregion

        #endregion


        #region Local Variable

        private CulturesHelper culturesHelper = new CulturesHelper(new LangResources());

        #endregion

        #region 建構子

        public ModifySampleSourceWindowViewModel()
        {
        }

        #endregion


        #region 開啟 RegAddrData 視窗時初始化執行

        public void Init_ForAddNew(Window wnd, List<DeviceTableData> symbolInfoes, ModSampleSrc_OkAction okActionOfParentWnd)
        {
            _wndOfThisViewModel = wnd;
            Action = EnumModifySampleSrc.AddNew;
            this.symbolInfoes = symbolInfoes;
            btnOKActionOfParentWnd = okActionOfParentWnd;
        }

        /// <summary>
        /// With a null currentData the fields keep their current values, which are empty strings
        /// and false on a fresh instance, but the dialog still runs in Modify mode.
        /// </summary>
        public void Init_ForModify(Window wnd, List<DeviceTableData> symbolInfoes, Table_SamplingSource currentData, ModSampleSrc_OkAction okActionOfParentWnd)
        {
            _wndOfThisViewModel = wnd;
            Action = EnumModifySampleSrc.Modify;
            this.symbolInfoes = symbolInfoes;
            if (currentData != null)
            {
                SymbolName = currentData.SymbolName;
                // Goes through the DeviceName setter, so later reads return the trimmed,
                // upper-cased form of the stored name.
                DeviceName = currentData.DeviceName;
                DataType = currentData.OriginDataType;
                Comment = currentData.Comment;
                DeviceIsAutoAlloc = currentData.DeviceIsAutoAlloc;
            }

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
        /// The callback runs before the result is set, so if it throws, the message box is shown
        /// and ViewModel_DialogResultConfig keeps its earlier value. A ScopeApException shows its
        /// MsgInCurrentLanguage text, and any other exception shows its Message.
        /// </summary>
        private void ClickOkProcess(object obj)
        {
            try
            {
                if (btnOKActionOfParentWnd != null)
                    btnOKActionOfParentWnd(SymbolName, DeviceName);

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


        #region Slect Symbol Method

        private void ClickSelectSymbolProcess(object obj)
        {
            try
            {
                // The picker gets a new list object holding the same entries, so changes to that
                // list do not touch symbolInfoes.
                List<DeviceTableData> sInfoes = new List<DeviceTableData>();

                if (symbolInfoes != null)
                {
                    foreach (DeviceTableData sInfo in symbolInfoes)
                    {
                        sInfoes.Add(sInfo);
                    }
                }

                SelectSymbolWindow selSymbolWin = new SelectSymbolWindow(_wndOfThisViewModel, sInfoes);
                // ShowDialog returns a nullable bool, and only an explicit true copies the picked
                // values. Cancel or closing the window leaves every field as it was, and Comment
                // is never changed by a pick.
                if(selSymbolWin.ShowDialog() == true)
                {
                    SymbolName = selSymbolWin.SelectedSymbolName;
                    DeviceName = selSymbolWin.DeviceNameOfSelectedSymbolName;
                    DataType = selSymbolWin.DataTypeOfSelectedSymbolName;
                    DeviceIsAutoAlloc = selSymbolWin.SelectedSymbolIsAutoAlloc;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion
        #endregion
    }
}
