/*
 * Imports device description files into an installed studio folder that is found through the
 * registry, and keeps that folder's product catalog XML in step with them. A click on OK calls
 * selectDDF, which stages the chosen .ddf files (or the contents of one .ddp package) in a temp
 * folder and hands that folder to DDFImportProcess. DDFImportProcess first filters the staged
 * files by name or revision. It then installs each accepted file, rewrites its catalog entry and
 * copies its icons, and finally moves newer AuxiliaryData folders into place. Files that are
 * turned down are collected in two parallel lists, which the OK handler shows as a failure report
 * when selectDDF returns -2.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Xml;
using System.Collections;
using Microsoft.Win32;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.Generic;
using Ionic.Zip;
using Microsoft.VisualBasic.FileIO;
using SearchOption = System.IO.SearchOption;

namespace FENLATOR
{
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Used only as the Version attribute of a catalog that DDFImportProcess creates from
        /// scratch; a catalog already on disk keeps its own version.
        /// </summary>
        private string prodCatalogVer_DDF = "1.0";

        /// <summary>
        /// Null until getTempDeviceDataDir fills it from the registry; DDFImportProcess sets it
        /// again from its parameter, which selectDDF passes as this same field.
        /// </summary>
        private String lorleriaStudioPath;
        /// <summary>
        /// Kept the same length as errorReasonList through addErrorReport, so entry i of both lists
        /// describes one rejected file.
        /// </summary>
        private List<String> fileNameList;      // 記錄無法匯入的檔案清單
        private List<String> errorReasonList;   // 記錄無法匯入的原因清單

        public MainWindow()
        {
            InitializeComponent();
            this.lorleriaStudioPath = null;
            this.fileNameList = new List<String>();
            this.errorReasonList = new List<String>();
        }

        /// <summary>
        /// Returns 1 when every staged file imported, 0 when the dialog is cancelled, -2 when the
        /// import finished but some files were rejected, and -1 on any failure. A -1 comes from a
        /// missing registry path, a failed import step or any exception thrown here.
        /// </summary>
        public int selectDDF()
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.RestoreDirectory = true;
                openFileDialog.Filter = "Device Description File(*.ddf)|*.ddf|Device Description Package(*.ddp)|*.ddp;";
                openFileDialog.Multiselect = true;
                if (openFileDialog.ShowDialog() == true)
                {
                    // Showing the progress bar also marks the window as busy: the OK handler and
                    // Window_Closing both ignore input while it is visible.
                    my_ProgressBarWait.Visibility = Visibility.Visible;
                    my_ProgressBarWait.Value = 5;
                    this.my_LabelWait.Content = (String)Application.Current.FindResource("LabelWait");
                    // An empty delegate run at ContextIdle makes the dispatcher finish its pending
                    // layout and render work first, so the new progress value is drawn before the
                    // long, blocking work on this thread continues.
                    this.Dispatcher.Invoke(new Action
                    (
                        delegate
                        {
                            /* Do nothing, just update UI */
                        }
                    ), System.Windows.Threading.DispatcherPriority.ContextIdle, null);

                    String tempDeviceDataPath;
                    // getTempDeviceDataDir also fills lorleriaStudioPath, which is passed to
                    // DDFImportProcess below.
                    if (getTempDeviceDataDir(out tempDeviceDataPath) < 0) return -1;

                    // Only the first file's extension picks the branch, in any case. The dialog
                    // filter offers .ddf and .ddp as separate choices.
                    String extName = Path.GetExtension(openFileDialog.FileNames[0]).ToLowerInvariant();

                    if (extName == ".ddf")  //選取格式為ddf
                    {
                        // 將檔案複製到tempDeviceDataPath
                        for (int index = 0; index < openFileDialog.FileNames.Length; index++)
                        {
                            // The temp folder is recreated empty by getTempDeviceDataDir, so this
                            // copy without overwrite only throws when two selected files share a
                            // name.
                            File.Copy(openFileDialog.FileNames[index], tempDeviceDataPath + "\\" + openFileDialog.SafeFileNames[index]);

                            // 複製ProdIcon
                            string[] pathArray1 = Directory.GetFiles(Path.GetDirectoryName(openFileDialog.FileNames[index]), Path.GetFileNameWithoutExtension(openFileDialog.SafeFileNames[index]) + "_ProdIcon.*", SearchOption.AllDirectories);
                            // The icon search covers the selected file's folder and all of its
                            // subfolders, but every match is copied flat into the temp folder
                            // root. A second icon with the same file name in another subfolder
                            // makes File.Copy throw, and the outer catch turns that into -1.
                            foreach (string sourceFileName in pathArray1)
                            {
                                File.Copy(sourceFileName, tempDeviceDataPath + "\\" + Path.GetFileName(sourceFileName));
                            }

                            // 複製ProdNetIcon
                            string[] pathArray2 = Directory.GetFiles(Path.GetDirectoryName(openFileDialog.FileNames[index]), Path.GetFileNameWithoutExtension(openFileDialog.SafeFileNames[index]) + "_ProdNetIcon.*", SearchOption.AllDirectories);
                            foreach (string sourceFileName in pathArray2)
                            {
                                File.Copy(sourceFileName, tempDeviceDataPath + "\\" + Path.GetFileName(sourceFileName));
                            }

                            // 複製ProdSimIcon
                            string[] pathArray3 = Directory.GetFiles(Path.GetDirectoryName(openFileDialog.FileNames[index]), Path.GetFileNameWithoutExtension(openFileDialog.SafeFileNames[index]) + "_ProdSimIcon.*", SearchOption.AllDirectories);
                            foreach (string sourceFileName in pathArray3)
                            {
                                File.Copy(sourceFileName, tempDeviceDataPath + "\\" + Path.GetFileName(sourceFileName));
                            }
                        }

                        // 複製AuxiliaryData
                        string[] sourceAuxiliaryData = Directory.GetDirectories(openFileDialog.FileNames[0].Replace(openFileDialog.SafeFileNames[0], ""), "*AuxiliaryData_V*", SearchOption.AllDirectories);
                        foreach (string pathAuxiliaryData in sourceAuxiliaryData)
                        {
                            // Two matching folders with the same name at different depths map to
                            // one staging folder, so the one found later replaces the earlier one.
                            if (Directory.Exists(tempDeviceDataPath + "\\" + Path.GetFileName(pathAuxiliaryData)))
                                Directory.Delete(tempDeviceDataPath + "\\" + Path.GetFileName(pathAuxiliaryData), true);

                            FileSystem.CopyDirectory(pathAuxiliaryData, tempDeviceDataPath + "\\" + Path.GetFileName(pathAuxiliaryData));
                        }
                    }
                    else if (extName == ".ddp") //選取格式為ddp
                    {
                        // FileName is the first selected path, so only one package is extracted
                        // even when several were selected.
                        ZipFile theZipFile = new ZipFile(openFileDialog.FileName);
                        // The trailing separator keeps a sibling folder such as "TempDeviceData2"
                        // from passing the prefix test that "TempDeviceData" alone would pass.
                        String extractBasePath = Path.GetFullPath(tempDeviceDataPath).TrimEnd('\\') + "\\";
                        using (theZipFile)
                        {
                            foreach (ZipEntry entry in theZipFile)
                            {
                                // An entry name containing ".." that resolves outside the temp
                                // folder fails the test below and is skipped, not extracted.
                                String entryFullPath = Path.GetFullPath(Path.Combine(tempDeviceDataPath, entry.FileName));
                                if (!entryFullPath.StartsWith(extractBasePath, StringComparison.OrdinalIgnoreCase))
                                    continue;
                                entry.Extract(tempDeviceDataPath);
                            }
                        }
                    }

                    my_ProgressBarWait.Value = 10;
                    this.Dispatcher.Invoke(new Action
                    (
                        delegate
                        {
                            /* Do nothing, just update UI */
                        }
                    ), System.Windows.Threading.DispatcherPriority.ContextIdle, null);

                    //tempDeviceDataPath目錄中的檔案進行處理 
                    if (DDFImportProcess(tempDeviceDataPath, lorleriaStudioPath) < 0) return -1;

                    my_ProgressBarWait.Value = 95;
                    this.Dispatcher.Invoke(new Action
                    (
                        delegate
                        {
                            /* Do nothing, just update UI */
                        }
                    ), System.Windows.Threading.DispatcherPriority.ContextIdle, null);

                    if (fileNameList.Count != 0 || errorReasonList.Count != 0)  // 因為並非所有DDF檔匯入失敗之錯誤訊息都會立即放入ErrorReportList, 故只需判斷ErrorReportList是否有錯誤訊息即可
                        return -2;
                    else
                        return 1;
                }
                else
                    return 0;
            }
            catch
            {
                // An exception here leaves the temp folder behind; getTempDeviceDataDir deletes it
                // at the start of the next run.
                return -1;
            }
        }

        /// <summary>
        /// Works in three passes over the staged folder: filtering, installing with catalog
        /// updates, and AuxiliaryData moves. The catalog file is saved after each installed file.
        /// If any exception escapes, the catalog backup taken at the start is copied back. Returns
        /// 1 or -1; the temp folder is deleted on both paths.
        /// </summary>
        private int DDFImportProcess(String tempFolderPath, String lorleriaStudioFolderPath)
        {
            int status = 0;

            try
            {
                this.lorleriaStudioPath = lorleriaStudioFolderPath;

                // Only .ddf files at the top level of the staged folder are considered. Package
                // entries that extract into subfolders are not picked up here.
                string[] ddfPathList = Directory.GetFiles(tempFolderPath, "*.ddf");
                // Step 1 fills this array by staged-file index. Step 2 overwrites it by
                // eligible-file index, which is safe because there are never more eligible files
                // than staged ones.
                string[] lorleriaDDFpathList = new string[ddfPathList.Length];

                // Holds the full staged paths of accepted files as strings; step 2 reads them back
                // with ToString.
                ArrayList eligibleFilePaths = new ArrayList();

                XmlDocument xmlDDFProfile = new XmlDocument();
                XmlDocument xmlProdCatalog = new XmlDocument();
                // With no resolver, external DTDs and entities named in the catalog are not
                // fetched while it loads.
                xmlProdCatalog.XmlResolver = null;


                XmlNode tmpNode, Content, ProdClassNode, ProdNode;
                XmlElement tmpElement, newElement;
                XmlAttribute attribute;
                String PC, PS, PT, PG, TN, PC_Ori, PT_Ori, ProdFuncName, NT;
                string[] PB;
                Version NowFWVer;

                if (!Directory.Exists(this.lorleriaStudioPath + @"\DDF\Index_Table"))
                    Directory.CreateDirectory(this.lorleriaStudioPath + @"\DDF\Index_Table");
                if (!Directory.Exists(this.lorleriaStudioPath + @"\Image\ProdIcon"))
                    Directory.CreateDirectory(this.lorleriaStudioPath + @"\Image\ProdIcon");
                if (!Directory.Exists(this.lorleriaStudioPath + @"\Image\ProdNetIcon"))
                    Directory.CreateDirectory(this.lorleriaStudioPath + @"\Image\ProdNetIcon");
                if (!Directory.Exists(this.lorleriaStudioPath + @"\Image\ProdSimIcon"))
                    Directory.CreateDirectory(this.lorleriaStudioPath + @"\Image\ProdSimIcon");

                my_ProgressBarWait.Value = 20;
                this.Dispatcher.Invoke(new Action
                (
                    delegate
                    {
                        /* Do nothing, just update UI */
                    }
                ), System.Windows.Threading.DispatcherPriority.ContextIdle, null);

                // A new catalog starts with version prodCatalogVer_DDF and a fixed set of class
                // nodes. It is saved at once, so the backup copy below and the file left when no
                // file gets imported are a valid catalog.
                if (System.IO.File.Exists(this.lorleriaStudioPath + @"\DDF\Index_Table\ProdCatalog.ddfit")) // 若DDF索引表存在，則讀入；否則新產生DDF索引表
                    xmlProdCatalog.Load(this.lorleriaStudioPath + @"\DDF\Index_Table\ProdCatalog.ddfit");
                else
                {
                    //建立『ProdCatalog』node
                    newElement = xmlProdCatalog.CreateElement("ProdCatalog");
                    attribute = xmlProdCatalog.CreateAttribute("Version");
                    attribute.Value = prodCatalogVer_DDF;
                    newElement.Attributes.Append(attribute);
                    xmlProdCatalog.AppendChild(newElement);

                    //建立『Class Level』node
                    tmpElement = xmlProdCatalog.CreateElement("ProdClass0001");
                    attribute = xmlProdCatalog.CreateAttribute("ClassName");
                    attribute.Value = "PLC";
                    tmpElement.Attributes.Append(attribute);
                    newElement.AppendChild(tmpElement);
                    tmpElement = xmlProdCatalog.CreateElement("ProdClass0003");
                    attribute = xmlProdCatalog.CreateAttribute("ClassName");
                    attribute.Value = "ASDA";
                    tmpElement.Attributes.Append(attribute);
                    newElement.AppendChild(tmpElement);
                    tmpElement = xmlProdCatalog.CreateElement("ProdClass0004");
                    attribute = xmlProdCatalog.CreateAttribute("ClassName");
                    attribute.Value = "HMI";
                    tmpElement.Attributes.Append(attribute);
                    newElement.AppendChild(tmpElement);
                    tmpElement = xmlProdCatalog.CreateElement("ProdClass0006");
                    attribute = xmlProdCatalog.CreateAttribute("ClassName");
                    attribute.Value = "VFD";
                    tmpElement.Attributes.Append(attribute);
                    newElement.AppendChild(tmpElement);
                    tmpElement = xmlProdCatalog.CreateElement("ProdClass0007");
                    attribute = xmlProdCatalog.CreateAttribute("ClassName");
                    attribute.Value = "PQ";
                    tmpElement.Attributes.Append(attribute);
                    newElement.AppendChild(tmpElement);
                    tmpElement = xmlProdCatalog.CreateElement("ProdClass000B");
                    attribute = xmlProdCatalog.CreateAttribute("ClassName");
                    attribute.Value = "DPM";
                    tmpElement.Attributes.Append(attribute);
                    newElement.AppendChild(tmpElement);

                    //建立檔案
                    using (System.IO.TextWriter TW = new System.IO.StreamWriter(this.lorleriaStudioPath + @"\DDF\Index_Table\ProdCatalog.ddfit", false, Encoding.UTF8))
                    {
                        xmlProdCatalog.Save(TW);
                    }
                }

                // The backup sits in the temp folder, so it is deleted along with that folder once
                // the import ends. It is only read back by the outer catch.
                File.Copy(this.lorleriaStudioPath + @"\DDF\Index_Table\ProdCatalog.ddfit", tempFolderPath + "\\ProdCatalog_temp.ddfit", true);    // Create a backup of ProdCatalog.ddfit

                my_ProgressBarWait.Value = 30;
                this.Dispatcher.Invoke(new Action
                (
                    delegate
                    {
                        /* Do nothing, just update UI */
                    }
                ), System.Windows.Threading.DispatcherPriority.ContextIdle, null);

                // Step 1: 過濾出符合格式、版本較高之檔案
                for (int DDFFileIndex = 0; DDFFileIndex < ddfPathList.Length; DDFFileIndex++)
                {
                    string DDFFileName = Path.GetFileName(ddfPathList[DDFFileIndex]);
                    lorleriaDDFpathList[DDFFileIndex] = this.lorleriaStudioPath + "\\DDF\\" + DDFFileName;

                    // A file already installed under the same name is judged by revision alone;
                    // the file name checks in the other branch apply only to new files.
                    if (File.Exists(lorleriaDDFpathList[DDFFileIndex])) // 若快捷路徑已有檔案，則判斷更新檔檔案內Revision與快捷路徑下既有檔案Revision高低
                    {
                        xmlDDFProfile = new XmlDocument();
                        xmlDDFProfile.XmlResolver = null;
                        // Installed files are in the same protected format as new ones and are
                        // read through getOriginalXMLContent before they are parsed.
                        String originalXMLContent = this.getOriginalXMLContent(lorleriaDDFpathList[DDFFileIndex]);
                        if (originalXMLContent != "Error")
                            xmlDDFProfile.LoadXml(originalXMLContent);
                        else
                        {
                            addErrorReport(DDFFileName, this.FindResource("ErrorReason4") as String);
                            continue;
                        }

                        // The Revision attribute is read as a dotted version and compared part by
                        // part, so "1.10" is newer than "1.9". The installed file's revision is
                        // kept in NowFWVer for the comparison below.
                        if (!TryParseRevision(((XmlElement)xmlDDFProfile.SelectSingleNode("DeviceProfile/File/Content/BuilderDescr"))?.GetAttribute("Revision"), out NowFWVer))   // read the file FW version
                        {
                            addErrorReport(DDFFileName, this.FindResource("ErrorReason4") as String);
                            continue;
                        }

                        String originalXMLContent2 = this.getOriginalXMLContent(ddfPathList[DDFFileIndex]);
                        if (originalXMLContent2 != "Error")
                        {
                            xmlDDFProfile.LoadXml(originalXMLContent2);
                            Version NewFWVer;
                            if (TryParseRevision(((XmlElement)xmlDDFProfile.SelectSingleNode("DeviceProfile/File/Content/BuilderDescr"))?.GetAttribute("Revision"), out NewFWVer))
                            {
                                // An equal revision also passes, so a file can be installed again
                                // with the same revision.
                                if (NewFWVer >= NowFWVer)
                                    eligibleFilePaths.Add(ddfPathList[DDFFileIndex]);
                                else
                                    addErrorReport(DDFFileName, this.FindResource("ErrorReason1") as String);
                            }
                            else
                                addErrorReport(DDFFileName, this.FindResource("ErrorReason2") as String);
                        }
                        else
                            addErrorReport(DDFFileName, this.FindResource("ErrorReason2") as String);
                    }
                    else
                    {
                        //判斷檔名長度，並進行相關錯誤訊息處理
                        if (DDFFileName.Length != 20)
                        {
                            addErrorReport(DDFFileName, this.FindResource("ErrorReason3") as String);
                            continue;
                        }
                        string PC_HEX = DDFFileName.Substring(0, 4);
                        string PT_HEX = DDFFileName.Substring(4, 12);

                        // New files are accepted only for these five class codes, although a new
                        // catalog also creates a ProdClass0007 node.
                        if (PC_HEX != "0001" && PC_HEX != "0003" && PC_HEX != "0004" && PC_HEX != "0006" && PC_HEX != "000B")
                        {
                            addErrorReport(DDFFileName, this.FindResource("ErrorReason3") as String);
                            continue;
                        }
                        try
                        {
                            // Only parseability matters here; the value is discarded. Non-hex
                            // characters, or a sign character that Convert rejects, throw, and the
                            // catch records the file.
                            Convert.ToInt64(PT_HEX, 16);
                        }
                        catch
                        {
                            addErrorReport(DDFFileName, this.FindResource("ErrorReason3") as String);
                            continue;
                        }

                        eligibleFilePaths.Add(ddfPathList[DDFFileIndex]);
                    }
                }

                my_ProgressBarWait.Value = 40;
                this.Dispatcher.Invoke(new Action
                (
                    delegate
                    {
                        /* Do nothing, just update UI */
                    }
                ), System.Windows.Threading.DispatcherPriority.ContextIdle, null);

                // Step 2: 替換DDF檔並複製圖檔
                for (int eligibleFileIndex = 0; eligibleFileIndex < eligibleFilePaths.Count; eligibleFileIndex++)
                {
                    string DDFFileName = Path.GetFileName(eligibleFilePaths[eligibleFileIndex].ToString());
                    lorleriaDDFpathList[eligibleFileIndex] = this.lorleriaStudioPath + @"\DDF\" + DDFFileName;

                    // Only a file whose staged path differs from its install path is processed; a
                    // match would skip it without any report.
                    if (eligibleFilePaths[eligibleFileIndex].ToString() != lorleriaDDFpathList[eligibleFileIndex])
                    {
                        xmlDDFProfile = new XmlDocument();
                        xmlDDFProfile.XmlResolver = null;
                        String originalXMLContent = this.getOriginalXMLContent(eligibleFilePaths[eligibleFileIndex].ToString());
                        if (originalXMLContent != "Error")
                            xmlDDFProfile.LoadXml(originalXMLContent);
                        else
                        {
                            addErrorReport(DDFFileName, this.FindResource("ErrorReason2") as String);
                            continue;
                        }

                        try
                        {
                            // The catalog element names come from the file name (ProdClass + PC,
                            // ProdType + PT), not from the ProdClass and ProdType attributes
                            // inside the file.
                            PC = DDFFileName.Substring(0, 4);
                            PT = DDFFileName.Substring(4, 12);
                            Convert.ToInt64(PC, 16);
                            Convert.ToInt64(PT, 16);
                        }
                        catch
                        {
                            PC = "";
                            PT = "";
                            addErrorReport(DDFFileName, this.FindResource("ErrorReason2") as String);
                            continue;
                        }

                        // A file that lacks one of the elements read here is rejected on its own, like
                        // one whose names are malformed.
                        try
                        {
                            // Only NullReferenceException is caught here. A missing LangSupport,
                            // OrigVersion, ProdIdent, ProdDescr or InstallLimit ends in that
                            // catch, but a node that is not an element causes an
                            // InvalidCastException. That exception reaches the outer catch, which
                            // restores the catalog and stops the whole import.
                            Content = xmlDDFProfile.SelectSingleNode("DeviceProfile/File/Content/LangSupport");
                            PB = new String[Content.ChildNodes.Count];

                            // 確認是否為次版號較大之ProdCatalog
                            tmpNode = xmlDDFProfile.SelectSingleNode("DeviceProfile/Product/OrigVersion");
                            tmpElement = (XmlElement)tmpNode;
                            // The product node starts as OrigVersion and is replaced by any
                            // Version node whose FWVer is strictly higher. With OrigVersion 1.2
                            // and Version nodes 1.5 and 1.3, the 1.5 node is used. If
                            // OrigVersion's FWVer cannot be parsed, OrigVersion is used as it
                            // stands.
                            if (TryParseRevision(tmpElement.GetAttribute("FWVer"), out NowFWVer))
                            {
                                XmlNodeList XmlNodeListVer = xmlDDFProfile.SelectNodes("DeviceProfile/Product/Version");
                                foreach (XmlNode NodeVer in XmlNodeListVer)
                                {
                                    tmpElement = (XmlElement)NodeVer;
                                    Version TempFWVer;
                                    if (TryParseRevision(tmpElement.GetAttribute("FWVer"), out TempFWVer))
                                    {
                                        if (TempFWVer > NowFWVer)
                                        {
                                            tmpNode = NodeVer;
                                            NowFWVer = TempFWVer;
                                        }
                                    }
                                }
                            }
                            ProdNode = tmpNode;

                            tmpNode = ProdNode.SelectSingleNode("ProdIdent");
                            tmpElement = (XmlElement)tmpNode;
                            PC_Ori = tmpElement.GetAttribute("ProdClass");
                            PS = tmpElement.GetAttribute("ProdSeries");
                            PT_Ori = tmpElement.GetAttribute("ProdType");
                            PG = tmpElement.GetAttribute("ProdGroup");

                            tmpNode = ProdNode.SelectSingleNode("ProdDescr");
                            tmpElement = (XmlElement)tmpNode;
                            ProdFuncName = tmpElement.GetAttribute("ProdFuncName");
                            // Each LangSupport child names a language by its Extend attribute.
                            // "ENG" reads ProdBriefName, and any other value X reads
                            // ProdBriefName_X. PB keeps these in the same order, for the loop that
                            // writes the catalog attributes.
                            for (int PBCount = 0; PBCount < Content.ChildNodes.Count; PBCount++)
                            {
                                TN = ((XmlElement)Content.ChildNodes[PBCount]).GetAttribute("Extend");
                                if (TN == "ENG")
                                    TN = "";
                                else
                                    TN = "_" + TN;
                                PB[PBCount] = (tmpElement.GetAttribute("ProdBriefName" + TN));
                            }

                            tmpNode = ProdNode.SelectSingleNode("InstallLimit");
                            tmpElement = (XmlElement)tmpNode;
                            NT = tmpElement.GetAttribute("NodeType");
                        }
                        catch (NullReferenceException)
                        {
                            addErrorReport(DDFFileName, this.FindResource("ErrorReason2") as String);
                            continue;
                        }

                        // ProdGroup, ProdFuncName and the brief names may be empty; only class,
                        // series, type and node type are required.
                        if (String.IsNullOrEmpty(PC_Ori) || String.IsNullOrEmpty(PS) || String.IsNullOrEmpty(PT_Ori) || String.IsNullOrEmpty(NT))
                        {
                            addErrorReport(DDFFileName, this.FindResource("ErrorReason2") as String);
                            continue;
                        }

                        // 刪掉原本的產品類別
                        ProdClassNode = xmlProdCatalog.DocumentElement;
                        XmlNodeList ProdClassList = ProdClassNode.ChildNodes;
                        bool NeedToBreak = false;
                        foreach (XmlNode TempProdClassNode in ProdClassList)
                        {
                            tmpElement = (XmlElement)TempProdClassNode;

                            if (tmpElement.Name == "ProdClass" + PC)
                            {
                                XmlNodeList XmlNodeListPS = TempProdClassNode.ChildNodes;

                                foreach (XmlNode NodePS in XmlNodeListPS)
                                {
                                    ProdNode = NodePS;

                                    XmlNodeList XmlNodeListPT = ProdNode.ChildNodes;
                                    foreach (XmlNode NodePT in XmlNodeListPT)
                                    {
                                        tmpElement = (XmlElement)NodePT;
                                        if (tmpElement.Name == "ProdType" + PT)
                                        {
                                            ProdNode.RemoveChild(NodePT);
                                            // ChildNodes is a live list, so its Count already
                                            // reflects the removal; a series left with no types is
                                            // removed as well.
                                            if (XmlNodeListPT.Count == 0)
                                                TempProdClassNode.RemoveChild(ProdNode);
                                            NeedToBreak = true;
                                            break;
                                        }
                                    }

                                    if (NeedToBreak)
                                        break;
                                }

                                if (NeedToBreak)
                                    break;
                            }
                        }

                        // 加入產品類別
                        tmpNode = xmlProdCatalog.SelectSingleNode("ProdCatalog/ProdClass" + PC);
                        // A class node is created only when the class code is not in the catalog
                        // yet, using the file's own ProdClass text as ClassName.
                        if (tmpNode == null)
                        {
                            newElement = xmlProdCatalog.CreateElement("ProdClass" + PC);
                            attribute = xmlProdCatalog.CreateAttribute("ClassName");
                            attribute.Value = PC_Ori;
                            newElement.Attributes.Append(attribute);
                            ProdClassNode.AppendChild(newElement);
                        }

                        tmpNode = xmlProdCatalog.SelectSingleNode("ProdCatalog/ProdClass" + PC);

                        int NodeCountPS = 0;
                        XmlNodeList XmlNodeListPS2 = tmpNode.ChildNodes;
                        foreach (XmlNode NodePS in XmlNodeListPS2)
                        {
                            ProdNode = NodePS;
                            tmpElement = (XmlElement)ProdNode;
                            // If several series share the name, the last one found receives the
                            // type; if none does, a new series is appended and used.
                            if (tmpElement.GetAttribute("SeriesName") == PS)
                            {
                                NodeCountPS++;
                                tmpNode = ProdNode;
                            }
                        }
                        if (NodeCountPS == 0)
                        {
                            newElement = xmlProdCatalog.CreateElement("ProdSeries");
                            attribute = xmlProdCatalog.CreateAttribute("SeriesName");
                            attribute.Value = PS;
                            newElement.Attributes.Append(attribute);
                            xmlProdCatalog.SelectSingleNode("ProdCatalog/ProdClass" + PC).AppendChild(newElement);

                            tmpNode = xmlProdCatalog.SelectSingleNode("ProdCatalog/ProdClass" + PC).LastChild;
                        }

                        // The new type element is appended after any existing types, so after a
                        // re-import an updated type moves to the end of its series.
                        newElement = xmlProdCatalog.CreateElement("ProdType" + PT);
                        tmpNode.AppendChild(newElement);
                        tmpElement = (XmlElement)tmpNode.LastChild;

                        attribute = xmlProdCatalog.CreateAttribute("ProdGroup");
                        attribute.Value = PG;
                        tmpElement.Attributes.Append(attribute);
                        attribute = xmlProdCatalog.CreateAttribute("TypeName");
                        attribute.Value = PT_Ori;
                        tmpElement.Attributes.Append(attribute);
                        attribute = xmlProdCatalog.CreateAttribute("ProdFunc");
                        attribute.Value = ProdFuncName;
                        tmpElement.Attributes.Append(attribute);
                        attribute = xmlProdCatalog.CreateAttribute("ProdNodeType");
                        attribute.Value = NT;
                        tmpElement.Attributes.Append(attribute);
                        for (int PBCount = 0; PBCount < Content.ChildNodes.Count; PBCount++)
                        {
                            TN = ((XmlElement)Content.ChildNodes[PBCount]).GetAttribute("Extend");
                            if (TN == "ENG")
                                TN = "";
                            else
                                TN = "_" + TN;

                            attribute = xmlProdCatalog.CreateAttribute("ProdBriefName" + TN);
                            attribute.Value = PB[PBCount];
                            tmpElement.Attributes.Append(attribute);
                        }

                        // 刪除原本DDF檔
                        if (File.Exists(lorleriaDDFpathList[eligibleFileIndex]))
                        {
                            File.Delete(lorleriaDDFpathList[eligibleFileIndex]);
                        }

                        // 寫入新DDF檔
                        File.Copy(eligibleFilePaths[eligibleFileIndex].ToString(), lorleriaDDFpathList[eligibleFileIndex]);
                        // Saving after each file keeps the catalog on disk matching the files
                        // installed so far. If a later file throws an exception that escapes, the
                        // backup copy overwrites all of these saves.
                        using (System.IO.TextWriter TW = new System.IO.StreamWriter(this.lorleriaStudioPath + @"\DDF\Index_Table\ProdCatalog.ddfit", false, Encoding.UTF8))
                        {
                            xmlProdCatalog.Save(TW);
                        }

                        // 寫入新圖檔
                        string[] pathArray1 = Directory.GetFiles(Path.GetDirectoryName(eligibleFilePaths[eligibleFileIndex].ToString()), Path.GetFileNameWithoutExtension(DDFFileName) + "_ProdIcon.*", SearchOption.AllDirectories);
                        foreach (string eachProdIconPath in pathArray1)
                        {
                            if (File.Exists(this.lorleriaStudioPath + @"\Image\ProdIcon\" + Path.GetFileName(eachProdIconPath)))
                                File.Delete(this.lorleriaStudioPath + @"\Image\ProdIcon\" + Path.GetFileName(eachProdIconPath));

                            File.Copy(eachProdIconPath, this.lorleriaStudioPath + @"\Image\ProdIcon\" + Path.GetFileName(eachProdIconPath));
                        }

                        string[] pathArray2 = Directory.GetFiles(Path.GetDirectoryName(eligibleFilePaths[eligibleFileIndex].ToString()), Path.GetFileNameWithoutExtension(DDFFileName) + "_ProdNetIcon.*", SearchOption.AllDirectories);
                        foreach (string eachProdNetIconPath in pathArray2)
                        {
                            if (File.Exists(this.lorleriaStudioPath + @"\Image\ProdNetIcon\" + Path.GetFileName(eachProdNetIconPath)))
                                File.Delete(this.lorleriaStudioPath + @"\Image\ProdNetIcon\" + Path.GetFileName(eachProdNetIconPath));

                            File.Copy(eachProdNetIconPath, this.lorleriaStudioPath + @"\Image\ProdNetIcon\" + Path.GetFileName(eachProdNetIconPath));
                        }

                        string[] pathArray3 = Directory.GetFiles(Path.GetDirectoryName(eligibleFilePaths[eligibleFileIndex].ToString()), Path.GetFileNameWithoutExtension(DDFFileName) + "_ProdSimIcon.*", SearchOption.AllDirectories);
                        foreach (string eachProdSimIconPath in pathArray3)
                        {
                            if (File.Exists(this.lorleriaStudioPath + @"\Image\ProdSimIcon\" + Path.GetFileName(eachProdSimIconPath)))
                                File.Delete(this.lorleriaStudioPath + @"\Image\ProdSimIcon\" + Path.GetFileName(eachProdSimIconPath));

                            File.Copy(eachProdSimIconPath, this.lorleriaStudioPath + @"\Image\ProdSimIcon\" + Path.GetFileName(eachProdSimIconPath));
                        }
                    }
                }

                my_ProgressBarWait.Value = 80;
                this.Dispatcher.Invoke(new Action
                (
                    delegate
                    {
                        /* Do nothing, just update UI */
                    }
                ), System.Windows.Threading.DispatcherPriority.ContextIdle, null);

                #region Copy the "AuxiliaryData" folder if the version is newer
                try
                {
                    // Step 1: Check both directories
                    string[] pathArray1 = Directory.GetDirectories(this.lorleriaStudioPath, "*AuxiliaryData_V*", SearchOption.AllDirectories);
                    string[] pathArray2 = Directory.GetDirectories(tempFolderPath, "*AuxiliaryData_V*", SearchOption.AllDirectories);

                    // source path elements
                    if (pathArray2.Length > 0)
                    {
                        if (pathArray1.Length > 0)
                        {
                            //loop for each source path (if not exist, move directly)
                            foreach (string unitsourcePath in pathArray2)
                            {
                                bool isFolderExist = false;

                                // The version is the folder name from character 19 onward with
                                // dots removed, read as an integer: a suffix "1.2.3" gives 123. A
                                // name too short, or one with other characters in that part,
                                // throws, which is reported as ErrorReason5.
                                int sourceFolderVersion = int.Parse(Path.GetFileName(unitsourcePath).Substring(19).Replace(".", ""));

                                // loop for each destination path
                                foreach (string unitDestinationPath in pathArray1)
                                {
                                    // if there is a same name folder (same prefix)
                                    if (Path.GetFileName(unitsourcePath).Substring(0, 19) == Path.GetFileName(unitDestinationPath).Substring(0, 19))
                                    {
                                        isFolderExist = true;

                                        int destinationFolderVersion = int.Parse(Path.GetFileName(unitDestinationPath).Substring(19).Replace(".", ""));

                                        // An equal version also replaces the installed folder. An
                                        // older staged folder is left in place and is deleted with
                                        // the temp folder.
                                        if (sourceFolderVersion >= destinationFolderVersion)
                                        {
                                            // Delete the older folder
                                            Directory.Delete(unitDestinationPath, true);
                                            FileSystem.MoveDirectory(unitsourcePath, lorleriaStudioPath + @"\" + Path.GetFileName(unitsourcePath));
                                        }
                                        break;
                                    }
                                }

                                // if folder is not exist, move to the place directly
                                if (!isFolderExist)
                                    FileSystem.MoveDirectory(unitsourcePath, lorleriaStudioPath + @"\" + Path.GetFileName(unitsourcePath));
                            }
                        }
                        //else the file is not exist, move all directly
                        else
                        {
                            foreach (string unitsourcePath in pathArray2)
                            {
                                FileSystem.MoveDirectory(unitsourcePath, lorleriaStudioPath + @"\" + Path.GetFileName(unitsourcePath));
                            }
                        }
                    }

                    // Status is set only after the AuxiliaryData step finishes. This lets the
                    // outer catch tell an earlier failure (status 0) from one raised afterwards.
                    status = 1;
                }
                catch
                {
                    addErrorReport("AuxiliaryData", this.FindResource("ErrorReason5") as String);

                    status = -1;
                }
                #endregion

                my_ProgressBarWait.Value = 95;
                this.Dispatcher.Invoke(new Action
                (
                    delegate
                    {
                        /* Do nothing, just update UI */
                    }
                ), System.Windows.Threading.DispatcherPriority.ContextIdle, null);

                if (Directory.Exists(tempFolderPath))
                    Directory.Delete(tempFolderPath, true);     // 刪除暫時目錄

                // A failed AuxiliaryData step returns -1 even though the device files and catalog
                // changes above stay installed.
                if (status == 1)
                    return 1;
                else
                    return -1;
            }
            catch
            {
                // 復原ProdCatalog.ddfit
                if (File.Exists(tempFolderPath + "\\ProdCatalog_temp.ddfit"))
                    File.Copy(tempFolderPath + "\\ProdCatalog_temp.ddfit", lorleriaStudioPath + @"\DDF\Index_Table\ProdCatalog.ddfit", true);

                // 刪除暫時目錄
                if (Directory.Exists(tempFolderPath))
                    Directory.Delete(tempFolderPath, true);

                // 若工具未因AuxiliaryData目錄中檔案處理出錯而失敗，則於錯誤訊息視窗中顯示
                if (status == 0)
                    addErrorReport("AuxiliaryData", this.FindResource("ErrorReason6") as String);

                return -1;
            }
        }

        /// <summary>
        /// Each run starts from an empty temp folder under the user's Templates special folder,
        /// deleting whatever an earlier run left there. Returns 1 with the path set, or -1 with an
        /// empty path when the registry lookup fails or the folder cannot be recreated.
        /// </summary>
        private int getTempDeviceDataDir(out String tempDeviceDataPath)
        {
            try
            {
                lorleriaStudioPath = getLORLERIAStudioPath();
                if (lorleriaStudioPath == "Error")
                {
                    tempDeviceDataPath = "";
                    return -1;
                }

                tempDeviceDataPath = Environment.GetFolderPath(Environment.SpecialFolder.Templates) + "\\TempDeviceData";

                if (Directory.Exists(tempDeviceDataPath))
                    Directory.Delete(tempDeviceDataPath, true);

                Directory.CreateDirectory(tempDeviceDataPath);

                return 1;
            }
            catch
            {
                tempDeviceDataPath = "";
                return -1;
            }
        }

        /// <summary>
        /// The lists are cleared after the report has been shown, and when an import starts, so
        /// errors from one run never carry into the next.
        /// </summary>
        private void displayImportFailureReport()
        {
            // The report window receives the lists themselves; they are cleared only after its
            // modal ShowDialog returns.
            FailedImportWindow myFailedImportWindow = new FailedImportWindow(fileNameList, errorReasonList);
            myFailedImportWindow.ShowDialog();

            fileNameList.Clear();
            errorReasonList.Clear();
        }

        /// <summary>
        /// Returns the Path value of the DeviceData App Paths key, or the string "Error". Both keys
        /// are opened with write access, which can throw for a process without rights to HKLM. A
        /// missing Path value throws on ToString. Either exception becomes "Error".
        /// </summary>
        private String getLORLERIAStudioPath()
        {
            try
            {
                RegistryKey myRegistry = Registry.LocalMachine;
                RegistryKey SOFTWARE = myRegistry.OpenSubKey("SOFTWARE", true);
                RegistryKey myKey = SOFTWARE.OpenSubKey(@"Microsoft\Windows\CurrentVersion\APP Paths\DeviceData", true);
                // When the key is not found in the native view, the 32-bit registry view under
                // Wow6432Node is tried.
                if (myKey == null)  // for win64
                    myKey = SOFTWARE.OpenSubKey(@"Wow6432Node\Microsoft\Windows\CurrentVersion\APP Paths\DeviceData", true);
                if (myKey != null)
                    return myKey.GetValue("Path").ToString();
                else
                    return "Error";
            }
            catch
            {
                return "Error";
            }
        }

        /// <summary>
        /// Reads a dotted revision such as "1.10.2" for a comparison part by part. A plain number
        /// counts as the major part; a missing one (null) fails.
        /// </summary>
        private static bool TryParseRevision(String revision, out Version version)
        {
            version = null;
            // A plain number gets ".0" appended because Version.TryParse needs at least two parts:
            // "3" becomes 3.0. Values with non-numeric parts, or more than four parts, fail.
            return revision != null && Version.TryParse(revision.Contains(".") ? revision : revision + ".0", out version);
        }

        /// <summary>
        /// The first line of the file selects the format and the rest is its content. Only "0.6" is
        /// handled; any other first line, an unreadable file or a failed conversion returns the
        /// string "Error", which callers compare against.
        /// </summary>
        private String getOriginalXMLContent(String ddpPath)
        {
            try
            {
                String fileVersion, encryptContent;
                using (StreamReader streamReader = new StreamReader(ddpPath))
                {
                    fileVersion = streamReader.ReadLine();
                    encryptContent = streamReader.ReadToEnd();

                }

                if (fileVersion == "0.6")
                    return getOriginalCode06(encryptContent);
                else
                    return "Error";
            }
            catch
            {
                return "Error";
            }
        }

        private String getOriginalCode06(String protectedXmlContent)
        {
            try
            {
                // Counts every 'I', 'a' and 'n' in the whole text. That count must also appear, in
                // decimal, right after that many leading characters; it is removed before Base64
                // decoding.
                int inCount = 0;

                // Judge the InvalidPString Length
                for (int i = 0; i < protectedXmlContent.Length; i++)
                {
                    if (protectedXmlContent[i] == 'I' || protectedXmlContent[i] == 'a' || protectedXmlContent[i] == 'n')  // In Count
                        inCount++;
                }

                // Worked example: with 12 counted characters, characters 12 and 13 must read "12",
                // and the text kept is characters 0 to 11 followed by everything from 14 on. Any
                // other value there returns "Error".
                string InvalidPString1 = protectedXmlContent.Substring(0, inCount);
                string InvalidPString2 = protectedXmlContent.Substring(inCount + inCount.ToString().Length);
                string inCheck = protectedXmlContent.Substring(inCount, inCount.ToString().Length);

                if (inCheck == inCount.ToString())
                {
                    protectedXmlContent = InvalidPString1 + InvalidPString2;
                }
                else
                {
                    return "Error";
                }

                // the decrypt
                byte[] bytesContent = Convert.FromBase64String(protectedXmlContent);
                // A string that is not valid Base64 throws, and the catch returns "Error".
                return System.Text.Encoding.UTF8.GetString(bytesContent);
            }
            catch
            {
                return "Error";
            }
        }

        /// <summary>
        /// An unknown culture name falls back to the en-US dictionary. Error reasons are fetched
        /// with FindResource when they are added, so a report shows the language that was active
        /// during the import.
        /// </summary>
        private void LoadLanguage(String selectedLang)
        {
            ResourceDictionary selectedResourceDictionary = null;

            try
            {
                selectedResourceDictionary = Application.LoadComponent(new Uri("Culture\\" + selectedLang + ".xaml", UriKind.Relative)) as ResourceDictionary;
            }
            catch
            {
                selectedResourceDictionary = Application.LoadComponent(new Uri("Culture\\en-US.xaml", UriKind.Relative)) as ResourceDictionary;
            }

            if (selectedResourceDictionary != null)
            {
                if (Application.Current.Resources.MergedDictionaries.Count > 0)
                {
                    // All merged dictionaries are removed before the new one is added, so only one
                    // language dictionary is active at a time.
                    Application.Current.Resources.MergedDictionaries.Clear();
                }
                Application.Current.Resources.MergedDictionaries.Add(selectedResourceDictionary);
            }
        }

        private void my_button_OK_Click(object sender, RoutedEventArgs e)
        {
            // A visible progress bar means an import is still running, so a second click is
            // ignored.
            if (my_ProgressBarWait.Visibility == Visibility.Visible)
                return;

            int returnVal = 0;

            // Only the DDF choice starts an import; with the EDS choice returnVal stays 0 and no
            // window is shown.
            if (myRB_DDF.IsChecked == true)
            {
                // A run that fails (-1) shows no report, so its errors are dropped here.
                fileNameList.Clear();
                errorReasonList.Clear();
                returnVal = selectDDF();
            }

            my_LabelWait.Content = "";
            // The progress bar is reset and hidden for every outcome, including cancel and
            // failure, which also re-enables OK and closing.
            my_ProgressBarWait.Value = 100;
            my_ProgressBarWait.Visibility = Visibility.Hidden;

            // Result 0 (dialog cancelled, or no DDF import) shows nothing.
            if (returnVal > 0)  // 成功匯入
            {
                SuccessfulImportWindow mySuccessfulImportWindow = new SuccessfulImportWindow();
                mySuccessfulImportWindow.ShowDialog();
            }
            else if (returnVal == -1)  // 沒有Program Files權限
            {
                PermissionErrorWindow myPermissionError = new PermissionErrorWindow();
                myPermissionError.ShowDialog();
            }
            else if (returnVal == -2)
                displayImportFailureReport();
        }

        private void myMenuItemEng_Click(object sender, RoutedEventArgs e)
        {
            LoadLanguage("en-US");
        }

        private void myMenuItemCHT_Click(object sender, RoutedEventArgs e)
        {
            LoadLanguage("zh-TW");
        }

        private void myMenuItemCHS_Click(object sender, RoutedEventArgs e)
        {
            LoadLanguage("zh-CN");
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing is refused while an import is marked busy by the visible progress bar.
            if (my_ProgressBarWait.Visibility == Visibility.Visible)
                e.Cancel = true;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            AboutWindow myAboutWindow = new AboutWindow();
            myAboutWindow.ShowDialog();
        }

        /// <summary>
        /// Always adds to both lists together, keeping them the same length.
        /// </summary>
        private void addErrorReport(String fileName, String errorReason)
        {
            this.fileNameList.Add(fileName);
            this.errorReasonList.Add(errorReason);
        }

        private void myTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the two radio buttons in step with the selected tab: tab 0 selects DDF and tab
            // 1 selects EDS, and other indexes change nothing.
            switch (myTabControl.SelectedIndex)
            {
                case 0:
                    myRB_DDF.IsChecked = true;
                    myRB_EDS.IsChecked = false;
                    break;
                case 1:
                    myRB_EDS.IsChecked = true;
                    myRB_DDF.IsChecked = false;
                    break;
                default:
                    break;
            }
        }
    }
}
