/*
 * Checks that the static RLog, initialised with the console off and a folder plus file name,
 * reports the combined path in LogFilename and creates that file. Close runs first so the file is
 * released before the folder is deleted.
 */
using Jalsavo.SeltaVex.Logger;

namespace Jalsavo.SeltaVex.Tests;

public class RLogTests
{
    [Fact]
    public void Initialize_with_a_log_file_knows_the_name_of_the_file_it_writes()
    {
        string folder = Path.Combine(Path.GetTempPath(), "rlog-" + Guid.NewGuid());
        try
        {
            RLog.Initialize(new RLogOptions { UseConsole = false, LogPath = folder, LogFilename = "session.log" });
            RLog.Close();

            Assert.Equal(Path.Combine(folder, "session.log"), RLog.LogFilename);
            Assert.True(File.Exists(RLog.LogFilename));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
}
