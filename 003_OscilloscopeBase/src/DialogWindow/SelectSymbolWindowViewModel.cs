/*
 * View model of the symbol picker. Assigning SymbolInfoesFromISPSoft fills SymbolNameList with one
 * ComboData per entry, using the entry's ID as both display text and value, and selects the first
 * ID. The selection is held as plain text in SymbolNameSelection. OK finds the first entry whose
 * ID matches that text, ignoring case and surrounding spaces, copies its address, data type and
 * auto-allocation flag into SelectedSymbolData, and sets ViewModel_DialogResultConfig to
 * DialogResultTrue. Cancel sets DialogResultFalse.
 */
using System;
using System.Collections.Generic;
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
    public class SelectSymbolWindowViewModel : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// Kept for the lookup on OK; it may be null, and then OK copies nothing.
        /// </summary>
        private List<DeviceTableData> symbolInfoesFromISPSoft = null;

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

        /// <summary>
        /// 陣列組成的Symbol下拉清單資料來源
        /// </summary>
        private List<ComboData> symbolNameList = new List<ComboData>();
        /// <summary>
        /// This setter raises a change notification, but the SymbolInfoesFromISPSoft setter clears
        /// and refills the existing list in place, which raises none for SymbolNameList.
        /// </summary>
        public List<ComboData> SymbolNameList
        {
            get
            {
                return symbolNameList;
            }
            set
            {
                symbolNameList = value;
                OnPropertyChanged(() => SymbolNameList);
            }
        }

        
        public List<DeviceTableData> SymbolInfoesFromISPSoft
        {
            // The getter is private, so code outside this class can only assign the list.
            private get
            {
                return symbolInfoesFromISPSoft;
            }
            set
            {
                symbolInfoesFromISPSoft = value;

                // A null or empty input is stored but leaves SymbolNameList and the selection
                // unchanged. With entries whose IDs are "A" and "B", the list gets two items and
                // the selection becomes "A".
                if ((symbolInfoesFromISPSoft != null) && (symbolInfoesFromISPSoft.Count > 0))
                {
                    SymbolNameList.Clear();
                    foreach (DeviceTableData item in symbolInfoesFromISPSoft)
                    {
                        SymbolNameList.Add(new ComboData()
                        {
                            DisplayString = item.ID,
                            Value = item.ID
                        });
                    }

                    // Preselecting the first ID means pressing OK without choosing returns the
                    // first entry's data.
                    SymbolNameSelection = symbolInfoesFromISPSoft[0].ID;
                }
            }
        }

        /// <summary>
        /// OK writes only Addr, DataType and IsAutoAllocRegister here and never its ID, so the
        /// chosen name is read from SymbolNameSelection instead.
        /// </summary>
        private DeviceTableData selectedSymbolData = new DeviceTableData();
        public DeviceTableData SelectedSymbolData
        {
            get
            {
                return selectedSymbolData;
            }
            private set
            {
                selectedSymbolData = value;
            }
        }

        /// <summary>
        /// 變數下拉選單選定的暫存變數
        /// </summary>
        private String symbolNameSelection = "";
        public String SymbolNameSelection
        {
            get
            {
                return symbolNameSelection;
            }
            set
            {
                symbolNameSelection = value;
                OnPropertyChanged(() => SymbolNameSelection);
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

        private CulturesHelper culturesHelper = new CulturesHelper(new LangResources());

        #endregion


        #region 建構子

        public SelectSymbolWindowViewModel()
        {
            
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
        /// A selection of " abc " matches an entry with ID "ABC". If nothing matches,
        /// SelectedSymbolData keeps its earlier values and the result is still set to
        /// DialogResultTrue. An entry with a null ID throws during the comparison, and the catch
        /// then shows the message and leaves the result unset.
        /// </summary>
        private void ClickOkProcess(object obj)
        {
            try
            {
                if (symbolInfoesFromISPSoft != null)
                {
                    foreach (DeviceTableData item in symbolInfoesFromISPSoft)
                    {
                        if (item.ID.Trim().Equals(SymbolNameSelection.Trim(), StringComparison.OrdinalIgnoreCase))
                        {
                            SelectedSymbolData.Addr = item.Addr;
                            SelectedSymbolData.DataType = item.DataType;
                            SelectedSymbolData.IsAutoAllocRegister = item.IsAutoAllocRegister;
                            // Stops at the first match, so when IDs repeat, the earliest entry
                            // wins.
                            break;
                        }
                    }
                }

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
