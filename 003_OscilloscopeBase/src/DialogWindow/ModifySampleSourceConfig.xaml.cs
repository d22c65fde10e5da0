/*
 * A dialog for adding or changing a sampling source, with its work handed to a view model taken
 * from DataContext. One constructor starts the add path and the other the modify path, passing the
 * window, the symbol list and the parent's callback. The view model closes the dialog by setting
 * DialogResultConfig. The change handler maps that enum onto the window's DialogResult, and the
 * SymbolName, DeviceName and DataType getters read back from the same view model.
 */
using System.Collections.Generic;
using System.Windows;
using OscilloscopeBase.Model;
using OscilloscopeBase.Model.DataClass;
using OscilloscopeBase.Utilities;

namespace OscilloscopeBase.DialogWindow
{
	/// <summary>
	/// The parent supplies this callback and the window passes it on to the view model without
	/// calling it itself.
	/// </summary>
	public delegate void ModSampleSrc_OkAction(string symbolName, string deviceName);

	/// <summary>
	/// Interaction logic for ModifySampleSourceWindow.xaml
	/// </summary>
	public partial class ModifySampleSrcWnd : Window
	{
		public string SymbolName
		{
			get
			{
				// When no view model was found, these getters return an empty string instead of
				// throwing.
				return modSrcWndViewModel != null ? modSrcWndViewModel.SymbolName : "";
			}
		}
		public string DeviceName
		{
			get
			{
				return modSrcWndViewModel != null ? modSrcWndViewModel.DeviceName : "";
			}
		}
		public string DataType
		{
			get
			{
				return modSrcWndViewModel != null ? modSrcWndViewModel.DataType : "";
			}
		}

		private ModifySampleSourceWindowViewModel modSrcWndViewModel = null;
		public ModifySampleSrcWnd(Window parent, List<DeviceTableData> symbolInfoes, ModSampleSrc_OkAction okActionOfParentWnd)
		{
			// InitializeComponent must run first, because it loads the markup before DataContext
			// is read and cast.
			InitializeComponent();

			Owner = parent;
			this.modSrcWndViewModel = DataContext as ModifySampleSourceWindowViewModel;
			modSrcWndViewModel.Init_ForAddNew (this, symbolInfoes, okActionOfParentWnd);
		}

		public ModifySampleSrcWnd(Window parent, List<DeviceTableData> symbolInfoes, Table_SamplingSource currentData, ModSampleSrc_OkAction okActionOfParentWnd)
		{
			InitializeComponent();
			
			Owner = parent;
			this.modSrcWndViewModel = DataContext as ModifySampleSourceWindowViewModel;
			modSrcWndViewModel.Init_ForModify(this, symbolInfoes, currentData, okActionOfParentWnd);
		}


		#region Other Properties
		public EnumDialogResult DialogResultConfig
		{
			get { return (EnumDialogResult)GetValue(DialogResultConfigProperty); }
			set { SetValue(DialogResultConfigProperty, value); }
		}




		public static readonly DependencyProperty DialogResultConfigProperty =
			DependencyProperty.Register("DialogResultConfig", typeof(EnumDialogResult), typeof(ModifySampleSrcWnd),
			new PropertyMetadata(OnDialogResultConfigChanged));


		/// <summary>
		/// This runs only when the value actually changes. Because DoNothing is 0 and the default,
		/// it never fires initially. Setting DialogResult on a window opened with ShowDialog closes
		/// it, and the false branch also calls Close.
		/// </summary>
		private static void OnDialogResultConfigChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
		{
			ModifySampleSrcWnd conf = dp as ModifySampleSrcWnd;
			if (conf != null)
			{
				EnumDialogResult result = (EnumDialogResult)e.NewValue;
				if (result == EnumDialogResult.DoNothing)
				{
					return;
				}
				else if (result == EnumDialogResult.DialogResultTrue)
				{
					conf.DialogResult = true;
					return;
				}
				else if (result == EnumDialogResult.DialogResultFalse)
				{
					conf.DialogResult = false;
					conf.Close();
					return;
				}
			}
		}
		#endregion



	}
}
