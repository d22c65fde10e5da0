/*
 * Lists the files that failed to import in a grid. Each row holds a 1-based number, the file name
 * and the reason. The constructor only stores the two parallel lists, and Window_Loaded turns them
 * into rows once the window is shown.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace FENLATOR
{
    /// <summary>
    /// Row object for the grid; each of the three values, the row number included, is a plain
    /// string.
    /// </summary>
    public class ErrorReportData
    {
        private string _RowCount;
        public string RowCount
        {
            get { return _RowCount; }
            set { _RowCount = value; }
        }

        private string _FileName;
        public string FileName
        {
            get { return _FileName; }
            set { _FileName = value; }
        }

        private string _ErrorReason;
        public string ErrorReason
        {
            get { return _ErrorReason; }
            set { _ErrorReason = value; }
        }
    }

    /// <summary>
    /// FailedImportWindow.xaml 的互動邏輯
    /// </summary>
    public partial class FailedImportWindow : Window
    {
        private List<string> theFileNameList;
        private List<string> theErrorReportList;

        public FailedImportWindow(List<string> fileNameList, List<string> errorReportList)
        {
            this.InitializeComponent();

            // The lists are kept by reference, so changes the caller makes before Loaded fires
            // still show up in the grid.
            theFileNameList = fileNameList;
            theErrorReportList = errorReportList;
        }

        private void my_Button_OK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Both lists must be non-null and paired by index. Index 0 becomes row "1". Reasons
            // beyond the name count are ignored, and a shorter reason list throws
            // ArgumentOutOfRangeException.
            for (int index = 0; index < theFileNameList.Count; index++)
             {
                 myDataGrid.Items.Add(new ErrorReportData()
                 {
                     RowCount = (index + 1).ToString(),
                     FileName = theFileNameList[index],
                     ErrorReason = theErrorReportList[index]
                 });
             }
        }
    }
}
