/*
 * Creates zip archives from a single file, a list of files, one folder or several folders, and
 * extracts zip archives from a file or a byte array into a target directory, using SharpZipLib
 * streams. Each public method wraps a private worker, logs through SystemLogCtrl, and returns
 * false if an exception is thrown; UnZipfile instead lets exceptions reach the caller. Every
 * hand-written copy loop reads and writes through the one shared _buffer, so a single instance
 * must not run two operations at the same time. During extraction, each entry's full path is
 * checked against the target directory before any file is written for it.
 */
using Nova.LCT.GigabitSystem.Log;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;

namespace LCT.Utils.Helpers
{
    public class ZipInfoHelper
    {
        /// <summary>
        /// Scratch buffer allocated once in the constructor and reused by every copy loop; its
        /// length equals _bufSize, which is the count each Read call asks for.
        /// </summary>
        private byte[] _buffer;
        // 缓冲区大小
        private readonly int _bufSize;
        private const int _iZero = 0;
        /// <summary>
        /// The platform directory separator as a one-character string; it is used to build
        /// extraction paths and to find the first separator in an entry's directory part.
        /// </summary>
        private readonly string _pathStr = Path.DirectorySeparatorChar.ToString();

        /// <summary>
        /// With the default value, every copy loop moves at most 4096 bytes per Read call.
        /// </summary>
        public ZipInfoHelper(int bufSize = 4096)
        {
            _bufSize = bufSize;
            _buffer = new byte[bufSize];
        }


        /// <summary>
        /// 压缩多个文件夹，压缩后生成zip压缩包
        /// </summary>
        /// <param name="sourceFolders">要压缩的文件夹路径集合</param>
        public bool Zipfile(string[] sourceFolders, string zipFilePath)
        {
            try
            {
                // 压缩后的Zip文件路径
                using (FileStream fs = new FileStream(zipFilePath, FileMode.Create))
                {
                    using (ZipOutputStream archive = new ZipOutputStream(fs))
                    {
                        // 设置压缩级别（0-9，9表示最高压缩率）
                        archive.SetLevel(9);
                        // Each folder becomes a top-level directory in the archive named after its
                        // last path segment. A folder path that ends in a separator has an empty
                        // last segment, so its contents are placed at the archive root.
                        foreach (string sourceFolder in sourceFolders)
                        {
                            // 添加文件夹到 ZIP
                            AddFolderToZip(archive, sourceFolder, System.IO.Path.GetFileName(sourceFolder));
                        }
                    };
                }
                SystemLogCtrl.Debug("压缩文件完成！");
                return true;
            }
            catch (Exception ex)
            {
                SystemLogCtrl.Error("压缩文件出错！"+ex.Message);
                return false;
            }
        }
        /// <summary>
        /// 压缩一个文件，压缩后生成zip压缩包
        /// </summary>
        /// <param name="srcFilePath">需要压缩的文件的路径，包括文件名</param>
        /// <param name="zipFilePath">生成zip文件的保存路径和文件名</param>
        public bool Zipfile(string srcFilePath, string zipFilePath)
        {
            try
            {
                // The archive holds one entry named after the source file alone, without its
                // directory.
                ZipfileFunc(srcFilePath, zipFilePath);
                SystemLogCtrl.Debug("压缩文件完成！");
                return true;
            }
            catch (Exception ex)
            {
                SystemLogCtrl.Debug("压缩文件出错！"+ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 压缩一个文件夹，压缩后生成zip压缩包
        /// </summary>
        /// <param name="strFile">需要压缩的文件夹的路径，包括文件夹名</param>
        /// <param name="zipFilePath">生成ZIP文件的保存路径和文件名</param>
        public bool ZipFolder(string strFile, string zipFilePath)
        {
            // An empty strFile throws here, before the try block, so the caller gets the exception
            // rather than false. The separator is appended so that, in ZipFolderFunc, LastIndexOf
            // finds this trailing separator and entry names come out relative to the folder.
            if (strFile[strFile.Length - 1] != Path.DirectorySeparatorChar)
            {
                strFile = strFile + Path.DirectorySeparatorChar;
            }
            try
            {
                ZipFolderFunc(strFile, zipFilePath);
                SystemLogCtrl.Debug("压缩文件完成！");
                return true;
            }
            catch (Exception ex)
            {
                SystemLogCtrl.Debug("压缩文件出错！"+ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 压缩多个文件，压缩后生成zip压缩包
        /// </summary>
        /// <param name="filePathList">需要压缩的文件的路径，包括文件名</param>
        /// <param name="zipFilePath">生成ZIP文件的保存路径和文件名</param>
        public bool ZipMoreFiles(List<string> filePathList, string zipFilePath)
        {
            // Every path must be non-empty and name an existing file, and the zip must not already
            // exist; otherwise nothing is written.
            if (!CheckFile(filePathList, zipFilePath))
            {
                return false;
            }
            List<string> filenames = new List<string>();
            for (int i = 0; i < filePathList.Count; i++)
            {
                if (filePathList[i] != "")
                {
                    filenames.Add(filePathList[i]);
                }
            }
            try
            {
                ZipMoreFilesFunc(zipFilePath, filenames);
                SystemLogCtrl.Debug("压缩文件完成！");
                // On success the caller's list is emptied. On failure it is left as it was.
                filePathList.Clear();
                return true;
            }
            catch (Exception ex)
            {
                SystemLogCtrl.Debug("压缩文件出错！"+ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 解压文件
        /// </summary>
        /// <param name="zipFilePath">压缩文件的全名</param>
        /// <param name="entryPath">解压路径</param>
        public bool UnZipFiles(string zipFilePath, string entryPath, bool isconvert)
        {
            try
            {
                // The path is trimmed before it is opened, so surrounding spaces in zipFilePath
                // are ignored.
                ZipInputStream zipInputStream = new ZipInputStream(File.OpenRead(zipFilePath.Trim()));
                ZipEntry zipEntry;
                while ((zipEntry = zipInputStream.GetNextEntry()) != null)
                {
                    string firstpath = System.IO.Path.GetDirectoryName(zipEntry.Name);
                    // firstpath is cut down to the entry's top directory plus its trailing
                    // separator, but only when the directory part holds a separator. For an entry
                    // whose directory part is a\b (separator shown as \), firstpath becomes a\
                    // while currentpath stays a\b. For an entry in the single directory a, both
                    // values are a.
                    if (firstpath.IndexOf(_pathStr) >= _iZero)
                    {
                        firstpath = firstpath.Substring(_iZero, firstpath.IndexOf(_pathStr) + 1);
                    }
                    string currentpath = System.IO.Path.GetDirectoryName(zipEntry.Name);
                    string fileName = Path.GetFileName(zipEntry.Name);
                    // The returned path is discarded. The call matters only because it throws
                    // IOException for an entry that would land outside entryPath, which makes the
                    // method return false.
                    GetEntryFullPath(entryPath, zipEntry.Name);
                    // This call also creates the entry's directory under entryPath, so the later
                    // File.Create has a parent directory to write into.
                    string unzipPath = GetUnZipPath(zipEntry.Name, entryPath, fileName);
                    // This matches only entries one level deep, or entries at the root, where both
                    // values are empty. In that case the file goes to entryPath, a separator and
                    // that single directory name.
                    if (currentpath == firstpath)
                    {
                        unzipPath = entryPath + _pathStr + firstpath;
                    }
                    // Directory entries have an empty file name. They only get their folder
                    // created by GetUnZipPath; nothing is written for them.
                    if (fileName != string.Empty)
                    {
                        //创建文件
                        DeleteFile(unzipPath + _pathStr + fileName, isconvert);
                        // FileStreamWrite reads from the current entry, so it must run before the
                        // next GetNextEntry call moves the stream on.
                        FileStreamWrite(zipInputStream, unzipPath + _pathStr + fileName);
                    }
                }//end while
                zipInputStream.Close();
                SystemLogCtrl.Debug("解压文件完成！");
                return true;
            }
            catch (Exception ex)
            {
                SystemLogCtrl.Debug("解压文件出错！"+ex.Message);//解压文件出错！
                return false;
            }
        }

        /// <summary>
        /// 解压Bytes至文件
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="entryPath"></param>
        /// <param name="isconvert"></param>
        /// <returns></returns>
        public bool UnZipBytes(byte[] buffer, string entryPath, bool isconvert)
        {
            try
            {

                // The byte array is read in place through a MemoryStream, so no temporary file is
                // needed.
                ZipInputStream zipInputStream = new ZipInputStream(new MemoryStream(buffer));
                ZipEntry zipEntry;
                while ((zipEntry = zipInputStream.GetNextEntry()) != null)
                {
                    string firstpath = System.IO.Path.GetDirectoryName(zipEntry.Name);
                    if (firstpath.IndexOf(_pathStr) >= _iZero)
                    {
                        firstpath = firstpath.Substring(_iZero, firstpath.IndexOf(_pathStr) + 1);
                    }
                    string currentpath = System.IO.Path.GetDirectoryName(zipEntry.Name);
                    string fileName = Path.GetFileName(zipEntry.Name);
                    // Unlike UnZipFiles, directory entries are skipped before any path work is
                    // done, so a folder is created only when an entry with a file name lies inside
                    // it.
                    if (string.IsNullOrEmpty(fileName))
                    {
                        continue;
                    }
                    // Used only for its check: it throws when the entry resolves outside
                    // entryPath, and the catch below turns that into false.
                    GetEntryFullPath(entryPath, zipEntry.Name);
                    string unzipPath = GetUnZipPath(zipEntry.Name, entryPath, fileName);
                    if (currentpath == firstpath)
                    {
                        unzipPath = entryPath + _pathStr + firstpath;
                    }
                    //创建文件
                    DeleteFile(unzipPath + _pathStr + fileName, isconvert);
                    FileStreamWrite(zipInputStream, unzipPath + _pathStr + fileName);

                }//end while
                zipInputStream.Close();
                SystemLogCtrl.Debug("解压文件完成！");
                return true;
            }
            catch (Exception ex)
            {
                SystemLogCtrl.Debug("解压文件出错！"+ex.Message);//解压文件出错！
                return false;
            }
        }

        /// <summary>
        /// 解压一个zip文件
        /// </summary>
        /// <param name="zipFilePath">需要解压的Zip文件的路径，包括文件名</param>
        /// <param name="entryFilePath">解压后文件的保存路径</param>
        public void UnZipfile(string zipFilePath, string entryFilePath)
        {
            FileStream streamWriter;
            // There is no try block here, so open, path-check and write errors all reach the
            // caller. Each entry is written to its checked full path, and its parent directory is
            // not created here.
            FileStream streamReader = new FileStream(zipFilePath, FileMode.Open, FileAccess.Read);
            ZipInputStream s = new ZipInputStream(streamReader);
            ZipEntry theEntry;
            while ((theEntry = s.GetNextEntry()) != null)
            {
                // FileMode.Create truncates an existing file, so extraction always overwrites
                // files.
                streamWriter = new FileStream(GetEntryFullPath(entryFilePath, theEntry.Name), FileMode.Create, FileAccess.Write);
                int size;
                do
                {
                    // The final pass reads 0 bytes and writes 0 bytes, which ends the loop without
                    // changing the file.
                    size = s.Read(_buffer, _iZero, _bufSize);
                    streamWriter.Write(_buffer, _iZero, size);
                }
                while (size > _iZero);
                streamWriter.Close();
            }
            s.Close();
            streamReader.Close();
        }

        #region ZipUtility Helper

        /// <summary>
        /// 文件夹压缩的递归处理
        /// </summary>
        private void AddFolderToZip(ZipOutputStream zipStream, string folderPath, string parentPath)
        {
            // Files in a folder are added before its subfolders are walked. A folder with no files
            // anywhere below it produces no entries, because no directory entries are written.
            string[] files = Directory.GetFiles(folderPath); // 获取当前文件夹的所有文件
            string[] subDirectories = Directory.GetDirectories(folderPath); // 获取当前文件夹的所有子文件夹

            // 添加文件到压缩包
            foreach (string file in files)
            {
                // Backslashes are turned into forward slashes so that entry names inside the
                // archive use / whatever separator Path.Combine produced.
                ZipEntry entry = new ZipEntry(Path.Combine(parentPath, Path.GetFileName(file)).Replace("\\", "/"))
                {
                    DateTime = DateTime.Now
                };

                zipStream.PutNextEntry(entry);
                using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    // This copy uses a new 4096-byte array rather than _buffer, so the folder
                    // recursion does not depend on the constructor's buffer size.
                    ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(fs, zipStream, new byte[4096]);
                }
                zipStream.CloseEntry();
            }

            // 递归遍历子文件夹
            foreach (string subDirectory in subDirectories)
            {
                // The archive-side path grows by one segment per level; for example, root/sub
                // becomes root/sub/deeper before the recursive call.
                string nextParentPath = Path.Combine(parentPath, Path.GetFileName(subDirectory)).Replace("\\", "/");
                AddFolderToZip(zipStream, subDirectory, nextParentPath);
            }
        }

        //压缩一个文件
        private void ZipfileFunc(string srcFilePath, string zipFilePath)
        {
            // The using block disposes the output stream after the explicit Finish and Close calls
            // below.
            using (ZipOutputStream zipStream = new ZipOutputStream(File.Create(zipFilePath)))
            {
                // 创建一个新的ZIP条目，并设置文件名
                ZipEntry entry = new ZipEntry(Path.GetFileName(srcFilePath))
                {
                    DateTime = DateTime.Now
                };
                // 添加到ZIP流
                zipStream.PutNextEntry(entry);
                // 读取和压缩需要压缩的文件
                FileStream fileStreamIn = File.OpenRead(srcFilePath);
                int size;
                do
                {
                    // The final read returns 0, so one zero-length write ends the loop.
                    size = fileStreamIn.Read(_buffer, _iZero, _bufSize);
                    zipStream.Write(_buffer, _iZero, size);
                } while (size > _iZero);
                // 清空缓冲区，关闭流
                zipStream.Finish();
                zipStream.Close();
                fileStreamIn.Close();
            }
        }

        //递归压缩一个文件夹
        private void ZipFolderFunc(string strFile, string zipFilePath)
        {
            // The CRC is reset for each top-level file and fed with exactly the bytes that were
            // read. Files inside subfolders go through AddFolderToZip, which does not compute a
            // CRC.
            Crc32 crc = new Crc32();
            // Only the immediate children are listed here. Subfolders are descended by
            // AddFolderToZip.
            string[] filenames = Directory.GetFileSystemEntries(strFile);
            using (ZipOutputStream s = new ZipOutputStream(File.Create(zipFilePath)))
            {
                // 压缩质量和压缩速度的平衡点 
                s.SetLevel(6);
                foreach (string file in filenames)
                {
                    if (Directory.Exists(file))
                    {
                        // Because strFile ends with a separator, the substring keeps only the
                        // child's name. With strFile C:\data\ and child C:\data\sub, the archive
                        // path is sub.
                        AddFolderToZip(s, file, file.Substring(strFile.LastIndexOf(_pathStr) + 1));
                    }
                    else
                    {
                        // 打开压缩文件
                        FileStream fileStreamIn = File.OpenRead(file);
                        crc.Reset();
                        // 创建一个新的ZIP条目，并设置文件名
                        ZipEntry entry = new ZipEntry(file.Substring(strFile.LastIndexOf(_pathStr) + 1))
                        {
                            DateTime = DateTime.Now
                        };
                        s.PutNextEntry(entry);
                        // 读取和压缩需要压缩的文件
                        int size;
                        do
                        {
                            size = fileStreamIn.Read(_buffer, _iZero, _bufSize);
                            crc.Update(new ArraySegment<byte>(_buffer, _iZero, size));
                            s.Write(_buffer, _iZero, size);
                        } while (size > _iZero);
                        // The CRC is assigned after the entry's data has been written, so it
                        // covers the whole file.
                        entry.Crc = crc.Value;
                        fileStreamIn.Close();
                    }
                }
                // 清空缓冲区，关闭流
                s.Finish();
                s.Close();
            }
        }

        //压缩多个文件,需要判断文件是否存在、zip文件是否存在
        private bool CheckFile(List<string> filePathList, string zipFilePath)
        {
            // An empty list passes this loop, in which case an archive with no entries is created.
            foreach (string filePath in filePathList)
            {
                if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                {
                    SystemLogCtrl.Debug("源文件不存在！");
                    return false;
                }
            }
            // DirectoryInfo.Create does nothing if the directory already exists, so the zip's
            // parent folder is guaranteed to exist before the zip is written.
            var dirName = Directory.GetParent(zipFilePath).FullName;
            if (!File.Exists(dirName))
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(dirName);
                directoryInfo.Create();
            }
            // An existing zip is never overwritten by ZipMoreFiles; the caller has to choose
            // another path.
            if (new FileInfo(zipFilePath).Exists)
            {
                SystemLogCtrl.Debug("该文件已存在！需要重新选择路径");
                return false;
            }
            return true;
        }

        //压缩多个文件
        private void ZipMoreFilesFunc(string zipFilePath, List<string> filenames)
        {
            // Entries use only the file name, so two source files with the same name in different
            // folders become two entries with the same name.
            using (ZipOutputStream s = new ZipOutputStream(File.Create(zipFilePath)))
            {
                // 最高压缩率
                s.SetLevel(9);
                foreach (string file in filenames)
                {
                    // 创建一个新的ZIP条目，并设置文件名
                    ZipEntry entry = new ZipEntry(Path.GetFileName(file))
                    {
                        DateTime = DateTime.Now
                    };
                    s.PutNextEntry(entry);
                    // 读取和压缩需要压缩的文件
                    using (FileStream fileStreamIn = File.OpenRead(file))
                    {
                        int size;
                        do
                        {
                            size = fileStreamIn.Read(_buffer, _iZero, _bufSize);
                            s.Write(_buffer, _iZero, size);
                        } while (size > _iZero);
                    }
                }
                // 清空缓冲区，关闭流
                s.Finish();
                s.Close();
            }
        }

        // 把输入流写入到文件流
        private void FileStreamWrite(ZipInputStream zipStream, string filePath)
        {
            // File.Create truncates any existing file. The loop stops when the entry's data is
            // exhausted and Read returns 0.
            using (FileStream outStream = File.Create(filePath))
            {
                int size = _iZero;
                while ((size = zipStream.Read(_buffer, _iZero, _bufSize)) > _iZero)
                {
                    outStream.Write(_buffer, _iZero, size);
                }
            }
        }

        /// <summary>
        /// The non-short-circuit &amp; always runs File.Exists, but deletion happens only when
        /// isConvert is true. Either way, FileStreamWrite then creates the file.
        /// </summary>
        private void DeleteFile(string filePath, bool isConvert)
        {
            if (File.Exists(filePath) & isConvert)
            {
                File.Delete(filePath);
            }
        }

        // 创建文件夹
        private void CreateDir(string filePath)
        {
            // Directory.CreateDirectory builds any missing intermediate folders, so a nested
            // directory part such as a\b is created in one call.
            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }
        }

        /// <summary>
        /// For a directory part that contains a separator after its first character, such as a\b,
        /// this returns entryPath\a\b. Otherwise it returns entryPath, and callers override that
        /// for one-level entries. When the directory part is not empty, it is created under
        /// entryPath.
        /// </summary>
        private string GetUnZipPath(string entryName, string entryPath, string fileName)
        {
            string currentFilePath = System.IO.Path.GetDirectoryName(entryName);
            if (currentFilePath != string.Empty)
            {
                CreateDir(entryPath + _pathStr + currentFilePath);
                if (fileName != string.Empty && currentFilePath.IndexOf(_pathStr) > _iZero)//生成解压目录 
                {
                    return entryPath + _pathStr + currentFilePath;
                }
            }
            else if (fileName != string.Empty)
            {
                return entryPath; //如果在根目录下解压，将解压文件至指定路径entryPath
            }
            return entryPath;
        }

        // 获取条目在解压目录下的完整路径，条目不能位于解压目录之外
        private string GetEntryFullPath(string entryPath, string entryName)
        {
            // The base ends with a separator, so a sibling folder whose name merely begins with
            // the same text, such as C:\output next to C:\out, does not pass the prefix test.
            string basePath = Path.GetFullPath(entryPath + _pathStr);
            string fullPath = Path.GetFullPath(entryPath + _pathStr + entryName);
            // An entry such as ../x.txt extracted under C:\out resolves to C:\x.txt, which fails
            // this case-insensitive prefix test and throws IOException.
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("压缩包条目路径超出解压目录：" + entryName);
            }
            return fullPath;
        }

        #endregion
    }
}
