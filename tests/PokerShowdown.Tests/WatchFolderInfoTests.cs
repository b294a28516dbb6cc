/*
 * Checks that a watch folder's GetFiles lists the files at its top level and not those in its
 * processed subfolder. The test also expects that subfolder to exist once the folder info is built
 * and listed.
 */
using System;
using System.IO;
using System.Linq;
using PokerShowdown_WPF;
using Xunit;

namespace PokerShowdown.Tests
{
    public class WatchFolderInfoTests
    {
        [Fact]
        public void GetFilesListsTheFolderNotItsProcessedFilesAndMakesThatFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(path);
            File.WriteAllText(Path.Combine(path, "hand.txt"), "");
            WatchFolderInfo info = new WatchFolder(path, true).info;

            Assert.Equal(new[] { "hand.txt" }, info.GetFiles().Select(Path.GetFileName));
            Assert.True(Directory.Exists(Path.Combine(path, "processed")));

            // Moving the file into processed, as happens to a handled hand, must take it out of
            // the listing.
            File.Move(Path.Combine(path, "hand.txt"), Path.Combine(path, "processed", "hand.txt"));
            Assert.Empty(info.GetFiles());
        }
    }
}
