using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Mivoto.Tests
{
    /// <summary>
    /// The project window and its drives.
    /// </summary>
    public class MountTests
    {
        /// <summary>
        /// The helper process (Mivoto.exe /helper) takes down, when its input ends, the drive keys
        /// that Dokannp3Remote wrote and the program did not detach; it leaves the detached ones.
        /// </summary>
        [Fact]
        public void HelperRemovesTheDriveKeysStillAttachedWhenItsInputEnds()
        {
            const string drives = @"Software\Syvidor Inc.\Mivoto\Drives";
            foreach (var letter in new[] { "Q", "R" })
                using (var key = Registry.CurrentUser.CreateSubKey(drives + @"\" + letter))
                    key.SetValue("MivotoFeat", "wd");
            try
            {
                var errors = new StringWriter();
                new HelperCommandLoop().Run(new StringReader("drvon Q\ndrvon R\ndrvoff R\nnosuch 1\n"), new StringWriter(), errors);

                using (var key = Registry.CurrentUser.OpenSubKey(drives))
                {
                    Assert.Null(key.OpenSubKey("Q"));
                    Assert.NotNull(key.OpenSubKey("R"));
                }
                Assert.Equal("unknown command: nosuch 1", errors.ToString().Trim());
            }
            finally
            {
                using (var key = Registry.CurrentUser.OpenSubKey(drives, true))
                {
                    key.DeleteSubKey("Q", false);
                    key.DeleteSubKey("R", false);
                }
            }
        }
    }
}
