/*
 * Remembers the last path used by each kind of file dialog in INI files kept in the user's
 * Personal folder, under one section with the enum member's name as the key. Kinds from
 * DataTracer_SaveAll upward share one file, and every earlier kind uses the other. All exceptions
 * are swallowed, so a failed save does nothing and a failed read returns "".
 */
using System;
using OscilloscopeBase.Utilities;

using System.IO;
using System.Windows;

namespace OscilloscopeBase.General
{
    /// <summary>
    /// 儲存所有 File的開啟儲存與路徑,是使用 INI 檔來記錄
    /// </summary>
    public class FileDialogPathNote
    {
        private const String SectionName = "FileDialogPathNote";

        private const String DL_FileName = "DL_FilePathNote123456789.ini";
        private const String DT_FileName = "DT_FilePathNote123456789.ini";

        private String DataLoggerPathNote_FilePath
        {
            get 
            {
                // The folder path and file name are joined with the platform's directory
                // separator.
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                        + Path.DirectorySeparatorChar + DL_FileName;
            }
        }

        private String DataTracerPathNote_FilePath
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                        + Path.DirectorySeparatorChar + DT_FileName;
            }
        }

        private String GetReadWriteFilePath(FilePathNoteType type)
        {
            // Depends on declaration order in FilePathNoteType: any member at or after
            // DataTracer_SaveAll goes to the tracer file, and the rest go to the logger file.
            if (type >= FilePathNoteType.DataTracer_SaveAll)
                return DataTracerPathNote_FilePath;
            else
                return DataLoggerPathNote_FilePath;
        }

        public void SaveCurrentFilePath(FilePathNoteType type, String filePath)
        {
            try
            {
                RWIniFile rwIniFile = new RWIniFile();
                String noteFilePath = GetReadWriteFilePath(type);
                rwIniFile.WriteValue(SectionName, type.ToString(), filePath, noteFilePath);
            }
            catch (Exception)
            {
                //檔案路徑記錄,不需報錯給使用者知道,影響其他功能進行
            }
        }

        public String GetCurrentFilePath(FilePathNoteType type)
        {
            try
            {
                RWIniFile rwIniFile = new RWIniFile();
                String noteFilePath = GetReadWriteFilePath(type);
                return rwIniFile.ReadValue(SectionName, type.ToString(), noteFilePath);
            }
            catch (Exception)
            {
                //檔案路徑記錄,不需報錯給使用者知道,影響其他功能進行
                return "";
            }
        }
    }
}
