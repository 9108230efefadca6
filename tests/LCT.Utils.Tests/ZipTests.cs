/*
 * Tests ZipInfoHelper and the CommonHelper zip functions against real files. Each test gets its
 * own temporary folder, because xUnit builds a new instance per test, and Dispose deletes it.
 * Archives are made either by the helper or directly with SharpZipLib's ZipOutputStream, and
 * Entries reads names back in ordinal order, so assertions do not depend on the order inside the
 * archive. The tests cover zipping folders, single files and file lists; extracting with
 * overwrite; rejecting entries that leave the target; folder entries; password-protected firmware
 * packages; and emptying a folder.
 */
using ICSharpCode.SharpZipLib.Zip;
using LCT.Utils.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace LCT.Utils.Tests
{
    public class ZipTests : IDisposable
    {
        /// <summary>
        /// The Guid suffix keeps each test's folder apart, so tests never see each other's files.
        /// </summary>
        private readonly string _root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lct-zip-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly ZipInfoHelper _helper = new ZipInfoHelper();

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        private string Write(string relativePath, string content)
        {
            string path = Path.Combine(_root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        private static string[] Entries(string zipFilePath)
        {
            using (ZipFile zip = new ZipFile(zipFilePath))
            {
                // Ordinal sorting of the forward-slash entry names gives a fixed order to compare
                // against.
                return zip.Cast<ZipEntry>().Select(e => e.Name).OrderBy(n => n, StringComparer.Ordinal).ToArray();
            }
        }

        private string MakeTree()
        {
            Write("src/a.txt", "a");
            Write("src/sub/b.txt", "b");
            Write("src/sub/inner/c.txt", "c");
            // Three levels under src, so each test can check that subfolders keep their relative
            // paths.
            return Path.Combine(_root, "src");
        }

        [Fact]
        public void Zipfile_SeveralFolders_EachUnderItsName()
        {
            Write("one/x.txt", "x");
            string zip = Path.Combine(_root, "all.zip");

            // Each folder passed is stored under its own name, so "one/" and "src/" prefix their
            // files.
            Assert.True(_helper.Zipfile(new[] { Path.Combine(_root, "one"), MakeTree() }, zip));
            Assert.Equal(new[] { "one/x.txt", "src/a.txt", "src/sub/b.txt", "src/sub/inner/c.txt" }, Entries(zip));
        }

        [Fact]
        public void ZipfileAndUnZipfile_OneFile_SeveralFiles_EmptyZip()
        {
            string zip = Path.Combine(_root, "one.zip");
            // A single file is stored under its bare file name; the test creates the output folder
            // itself before extracting.
            Assert.True(_helper.Zipfile(Write("data.bin", "payload"), zip));
            Directory.CreateDirectory(Path.Combine(_root, "out"));

            _helper.UnZipfile(zip, Path.Combine(_root, "out"));

            Assert.Equal("payload", File.ReadAllText(Path.Combine(_root, "out", "data.bin")));

            string more = Path.Combine(_root, "more.zip");
            Assert.True(_helper.ZipMoreFiles(new List<string> { Write("a.txt", "a"), Write("b.txt", "b") }, more));
            string empty = Path.Combine(_root, "empty.zip");
            // Disposing a ZipOutputStream with no entries still writes a valid empty archive;
            // extracting it must not throw.
            new ZipOutputStream(File.Create(empty)).Dispose();

            _helper.UnZipfile(more, Path.Combine(_root, "out"));
            _helper.UnZipfile(empty, Path.Combine(_root, "out"));

            // Extracting the two-file archive adds b.txt next to the earlier data.bin, and the
            // empty archive leaves it alone.
            Assert.Equal("b", File.ReadAllText(Path.Combine(_root, "out", "b.txt")));
        }

        [Fact]
        public void ZipFolder_KeepsSubFoldersUnderRelativePath()
        {
            string zip = Path.Combine(_root, "folder.zip");

            // ZipFolder stores paths relative to the folder itself, so no "src/" prefix appears.
            Assert.True(_helper.ZipFolder(MakeTree(), zip));
            Assert.Equal(new[] { "a.txt", "sub/b.txt", "sub/inner/c.txt" }, Entries(zip));
        }

        [Fact]
        public void ZipMoreFiles_ZipsAndClearsList_RefusesMissingFileOrExistingZip()
        {
            string zip = Path.Combine(_root, "more", "files.zip");
            List<string> files = new List<string> { Write("a.txt", "a"), Write("b.txt", "b") };

            Assert.True(_helper.ZipMoreFiles(files, zip));
            // On success ZipMoreFiles empties the list it was given.
            Assert.Empty(files);
            Assert.Equal(new[] { "a.txt", "b.txt" }, Entries(zip));
            // An existing target archive makes the call return false.
            Assert.False(_helper.ZipMoreFiles(new List<string> { Path.Combine(_root, "a.txt") }, zip));
            // A missing input file gives false, and no partial archive is left behind.
            Assert.False(_helper.ZipMoreFiles(new List<string> { Path.Combine(_root, "missing.txt") }, Path.Combine(_root, "new.zip")));
            Assert.False(File.Exists(Path.Combine(_root, "new.zip")));
        }

        [Fact]
        public void UnZipFiles_KeepsSubFolders_OverwritesWhenConverting()
        {
            string zip = Path.Combine(_root, "src.zip");
            Assert.True(_helper.Zipfile(new[] { MakeTree() }, zip));
            string target = Path.Combine(_root, "out");
            // The file already in place must be replaced, because true is passed as the overwrite
            // flag.
            string old = Write("out/src/sub/b.txt", "old content");

            Assert.True(_helper.UnZipFiles(zip, target, true));

            Assert.Equal("a", File.ReadAllText(Path.Combine(target, "src", "a.txt")));
            Assert.Equal("b", File.ReadAllText(old));
            Assert.Equal("c", File.ReadAllText(Path.Combine(target, "src", "sub", "inner", "c.txt")));
        }

        [Fact]
        public void UnZipFiles_EntryLeavingTargetFolder_FailsAndWritesNothing()
        {
            string zip = Path.Combine(_root, "evil.zip");
            using (ZipOutputStream s = new ZipOutputStream(File.Create(zip)))
            {
                // "../evil.txt" would resolve outside the out folder, directly into the test root;
                // the helper must return false and create nothing there.
                s.PutNextEntry(new ZipEntry("../evil.txt"));
                s.Write(Encoding.ASCII.GetBytes("x"), 0, 1);
            }
            Directory.CreateDirectory(Path.Combine(_root, "out"));

            Assert.False(_helper.UnZipFiles(zip, Path.Combine(_root, "out"), true));
            Assert.False(File.Exists(Path.Combine(_root, "evil.txt")));
        }

        [Fact]
        public void UnZipBytes_WritesEntries_SkipsFolderEntries()
        {
            string zip = Path.Combine(_root, "src.zip");
            Assert.True(_helper.Zipfile(new[] { MakeTree() }, zip));

            Assert.True(_helper.UnZipBytes(File.ReadAllBytes(zip), Path.Combine(_root, "out"), true));

            Assert.Equal("c", File.ReadAllText(Path.Combine(_root, "out", "src", "sub", "inner", "c.txt")));

            // An explicit "dir/" directory entry comes before a file inside it; the directory
            // entry must not turn into a file, and d.txt must still land under dir.
            MemoryStream withFolder = new MemoryStream();
            using (ZipOutputStream s = new ZipOutputStream(withFolder))
            {
                s.PutNextEntry(new ZipEntry("dir/"));
                s.PutNextEntry(new ZipEntry("dir/d.txt"));
                s.Write(Encoding.ASCII.GetBytes("d"), 0, 1);
            }

            Assert.True(_helper.UnZipBytes(withFolder.ToArray(), Path.Combine(_root, "out"), true));
            Assert.Equal("d", File.ReadAllText(Path.Combine(_root, "out", "dir", "d.txt")));
        }

        [Fact]
        public void UnZip_FirmwarePackageWithPassword()
        {
            string zip = Path.Combine(_root, "fw.zip");
            using (ZipOutputStream s = new ZipOutputStream(File.Create(zip)) { Password = "nova" })
            {
                foreach (string name in new[] { "FW_V1/app.bin", "FW_V1/cfg/x.ini" })
                {
                    s.PutNextEntry(new ZipEntry(name));
                    s.Write(Encoding.ASCII.GetBytes(name), 0, name.Length);
                }
            }

            // A wrong password makes UnZip return false rather than throw.
            Assert.False(CommonHelper.UnZip(zip, "wrong", Path.Combine(_root, "bad"), out _));
            // With an empty target, extraction goes into a folder named after the archive ("fw")
            // beside it, and firmwarePath points to the top folder FW_V1 inside that.
            Assert.True(CommonHelper.UnZip(zip, "nova", string.Empty, out string firmwarePath));

            Assert.Equal(Path.Combine(_root, "fw", "FW_V1"), firmwarePath);
            Assert.Equal("FW_V1/app.bin", File.ReadAllText(Path.Combine(firmwarePath, "app.bin")));
            Assert.Equal("FW_V1/cfg/x.ini", File.ReadAllText(Path.Combine(firmwarePath, "cfg", "x.ini")));
        }

        [Fact]
        public void DeleteDirectoryContents_EmptiesTreeKeepsFolder_CreatesMissingFolder()
        {
            string tree = MakeTree();
            string missing = Path.Combine(_root, "missing");

            // The existing tree is emptied but kept; the missing folder is created, so either way
            // the call leaves an empty folder.
            CommonHelper.DeleteDirectoryContents(tree);
            CommonHelper.DeleteDirectoryContents(missing);

            Assert.True(Directory.Exists(tree));
            Assert.Empty(Directory.GetFileSystemEntries(tree));
            Assert.True(Directory.Exists(missing));
        }
    }
}
