using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace Burn
{
    internal class FileTool
    {
        #region Folder function
        /// <summary>
        /// create the specified folder
        /// </summary>
        /// <param name="InPathName">folder path</param>
        /// <returns>successfully return true; faild return false</returns>
        public static bool CreatDir(string InPathName)
        {
            // Returns the state after a refresh, so false means the folder still cannot be seen
            // after Create. Create throws rather than returning false on an invalid or denied
            // path.
            DirectoryInfo pathInfo = new DirectoryInfo(InPathName);
            if (!pathInfo.Exists)
            {
                pathInfo.Create();
            }
            // DirectoryInfo caches Exists from its first query. Without Refresh the result would
            // still report the state before Create.
            pathInfo.Refresh();
            return pathInfo.Exists;
        }
        /// <summary>
        /// delete this folder
        /// </summary>
        /// <param name="InPathName">folder path</param>
        /// <returns>successfully return true; faild return false</returns>
        public static bool DelDir(string InPathName)
        {
            // Deletes recursively with all contents. A missing folder, or any exception during
            // deletion, gives false.
            DirectoryInfo pathInfo = new DirectoryInfo(InPathName);
            bool ret = false;

            if (pathInfo.Exists)
            {
                try
                {
                    pathInfo.Delete(true);
                    pathInfo.Refresh();
                    ret = !pathInfo.Exists;
                }
                catch
                {
                    ret = false;
                }
            }
            else
            {
                return false;
            }
            return ret;
        }
        /// <summary>
        /// get all sub-folders
        /// </summary>
        /// <param name="InPathName">folder path</param>
        /// <returns>all sub-folders' information</returns>
        public static DirectoryInfo[] GetSubDirectory(string InPathName)
        {
            // Lists only the immediate subfolders. Null, not an empty array, means the folder is
            // missing or could not be listed, so callers must test for null.
            DirectoryInfo[] pathInfo = null;
            
            DirectoryInfo TopPathInfo = new DirectoryInfo(InPathName);
            if (TopPathInfo.Exists)
            {
                try
                {
                    pathInfo = TopPathInfo.GetDirectories();
                    return pathInfo;
                }
                catch
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// check if the folder exist
        /// </summary>
        /// <param name="InPathName">folder path</param>
        /// <returns>if exist return true, if not return false</returns>
        public static bool CheckDirExits(string InPathName)
        {
            DirectoryInfo TopPathInfo = new DirectoryInfo(InPathName);
            if (TopPathInfo.Exists)
            {
                return true;
            }
            return false;
        }
        #endregion

        #region File function
        /// <summary>
        /// write data to file, overwrite original data
        /// </summary>
        /// <param name="InPathName">file name with path</param>
        /// <param name="InData">data what need write</param>
        public static void WriteFile(string InPathName, string InData)
        {
            // FileMode.Create truncates an existing file. This StreamWriter uses its default UTF-8
            // encoding, while AddWriteFile and ReadFile use the system ANSI code page, so only
            // ASCII text gives the same bytes either way.
            FileStream file = new FileStream(InPathName, FileMode.Create);
            StreamWriter write = new StreamWriter(file);
            write.Write(InData);
            write.Flush();
            // Closing the writer also closes the FileStream.
            write.Close();
        }
        /// <summary>
        /// add data to file, not overwite
        /// </summary>
        /// <param name="InPathName">file name with path</param>
        /// <param name="InData">data what need write</param>
        public static void AddWriteFile(string InPathName, string InData)
        {
            // FileMode.Append creates the file when it does not exist.
            FileStream file = new FileStream(InPathName, FileMode.Append);
            StreamWriter write = new StreamWriter(file, System.Text.Encoding.Default);
            write.Write(InData);
            write.Flush();
            write.Close();
        }
        /// <summary>
        /// read file
        /// </summary>
        /// <param name="InPathName">file name with path</param>
        public static string ReadFile(string InPathName)
        {
            string tmp = null;
            // FileMode.Open throws if the file is missing. The whole file comes back as one
            // string, line breaks included.
            FileStream file = new FileStream(InPathName, FileMode.Open);
            StreamReader sr = new StreamReader(file, System.Text.Encoding.Default);
            tmp = sr.ReadToEnd();
            sr.Close();
            return tmp;
        }
        /// <summary>
        /// Check that the fifth line of the file is a 0x20-byte record
        /// </summary>
        /// <param name="InPathName">file name with path</param>
        /// <returns>if right return true, if wrong return false</returns>
        public static bool CheckATSUSBEcyLength(string InPathName)
        {
            bool isRight = false;
            FileStream file = new FileStream(InPathName, FileMode.Open);
            StreamReader sr = new StreamReader(file, System.Text.Encoding.Default);
            string tmp = null;
            // The loop reads lines one to four and, on its last pass, line five as well, so only
            // line five is tested. ':20' means a byte count of 0x20, the 32-byte record that
            // TurnInto writes. With fewer than five lines, ReadLine returns null and the check
            // fails.
            for (int i = 0; i < 4; i++)
            {
                tmp = sr.ReadLine();
                if (i == 3)
                {
                    tmp = sr.ReadLine();
                    isRight = tmp != null && tmp.StartsWith(":20");
                }
            }
            sr.Close();
            return isRight;
        }
        /// <summary>
        /// copy file
        /// </summary>
        /// <param name="FromPath">source path</param>
        /// <param name="ToPath">target path</param>
        /// <returns>seccessfully return true; faild return false</returns>
        public static bool CopyFile(string FromPath, string ToPath)
        {
            // Overwrites an existing target. A missing source or any copy error gives false
            // instead of an exception.
            FileInfo file = new FileInfo(FromPath);
            try
            {
                if (file.Exists)
                {
                    file.CopyTo(ToPath, true);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// delete file
        /// </summary>
        /// <param name="InPathName">file path with name</param>
        /// <returns>seccessfully return true; faild return false</returns>
        public static bool DelFile(string InPathName)
        {
            // Only a missing file gives false. Exceptions from Delete are not caught and reach the
            // caller.
            FileInfo file = new FileInfo(InPathName);
            if (file.Exists)
            {
                file.Delete();
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Gret all paths of files under this folder
        /// </summary>
        /// <param name="InPathName">file path</param>
        /// <returns>all path</returns>
        public static FileInfo[] GetAllFiles(string InPathName)
        {
            // Top folder only, no subfolders. Null on a missing folder or a listing error.
            FileInfo[] pathInfo = null;

            DirectoryInfo TopPathInfo = new DirectoryInfo(InPathName);
            if (TopPathInfo.Exists)
            {
                try
                {
                    pathInfo = TopPathInfo.GetFiles();
                    return pathInfo;
                }
                catch
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// write binary file, overwrite original data
        /// </summary>
        /// <param name="InPathName">file name with path</param>
        /// <param name="InData">data what need write</param>
        public static void WriteBinFile(string InPathName, byte[] InData)
        {
            FileStream file = new FileStream(InPathName, FileMode.Create);
            // BinaryWriter.Write(byte[]) writes the raw bytes with no length prefix, so the file
            // holds exactly InData.
            BinaryWriter write = new BinaryWriter(file);
            write.Write(InData);
            write.Close();
        }
        /// <summary>
        /// add data to binary file, not overwite
        /// </summary>
        /// <param name="InPathName">file name with path</param>
        /// <param name="InData">data what need write</param>
        public static void AddWriteBinFile(string InPathName, byte[] InData)
        {
            FileStream file = new FileStream(InPathName, FileMode.Append);
            BinaryWriter write = new BinaryWriter(file);
            write.Write(InData);
            write.Close();
        }
        /// <summary>
        /// read binary file
        /// </summary>
        /// <param name="InPathName">file name with path</param>
        /// <param name="TmpArr">read binary file to this array</param>
        public static void ReadBinFile(string InPathName, ref byte[] TmpArr)
        {
            FileStream file = new FileStream(InPathName, FileMode.Open);
            BinaryReader br = new BinaryReader(file);
            // The length cast to int limits this to files under 2 GB.
            TmpArr = br.ReadBytes((int)file.Length);
            br.Close();
        }
        /// <summary>
        /// check if the file is exist
        /// </summary>
        /// <param name="InPathName">file name with path</param>
        /// <returns>seccessfully return bool value; faild return false</returns>
        public static bool CheckFileExits(string InPathName)
        {
            FileInfo pathInfo = new FileInfo(InPathName);
            if (pathInfo.Exists)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// get thie file name
        /// </summary>
        /// <param name="InPathName">file name with path</param>
        /// <returns>file name</returns>
        public static string GetFileName(string InPathName)
        {
            FileInfo fileInfo = new FileInfo(InPathName);
            return fileInfo.Name;
        }
        /// <summary>
        /// get the file name after deleting the extension
        /// </summary>
        /// <param name="InPathName">file name with path</param>
        /// <returns>file name</returns>
        public static string GetFileNameNoExtension(string InPathName)
        {
            string FileName = "";
            string ExtensionName = "";
            string tmp = "";
            FileInfo fileInfo = new FileInfo(InPathName);
            FileName = fileInfo.Name;
            ExtensionName = fileInfo.Extension;
            // Cuts at the first occurrence of the extension. In 'FW_1.05.hex' the extension '.hex'
            // starts at index 7, which gives 'FW_1.05'.
            int sublength = ExtensionName == "" ? FileName.Length : FileName.IndexOf(ExtensionName);
            for (int i = 0; i < sublength; i++)
            {
                tmp += FileName[i];
            }
            return tmp;
        }
        /// <summary>
        /// get the file size
        /// </summary>
        /// <param name="InPathName">file name with path</param>
        /// <returns>file length</returns>
        public static long GetFileSize(string InPathName)
        {
            FileInfo fileInfo = new FileInfo(InPathName);
            // FileInfo.Length throws if the file does not exist.
            return fileInfo.Length;
        }
        /// <summary>
        /// get the file extension
        /// </summary>
        /// <param name="InPathName">file name with path</param>
        /// <returns>file extension name</returns>
        public static string GetFileExtension(string InPathName)
        {
            FileInfo fileInfo = new FileInfo(InPathName);
            return fileInfo.Extension;
        }

        #endregion
    }
}
