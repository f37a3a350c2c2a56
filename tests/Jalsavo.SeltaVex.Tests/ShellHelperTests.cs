/*
 * Tests ShellHelper.StartProcess, which runs a program and returns its exit code, the collected
 * output and error text, and any start exception, passing each line to the optional callbacks. It
 * also tests the ToSha256 string extension.
 */
using Jalsavo.SeltaVex.Helpers;

namespace Jalsavo.SeltaVex.Tests;

public class ShellHelperTests
{
    [Fact]
    public async Task StartProcess_hands_on_each_line_and_returns_the_exit_code_and_the_text()
    {
        List<string> outLines = [];
        List<string> errLines = [];

        // This needs /bin/sh. The script writes two lines to output and one to error through >&2,
        // then exits with 4.
        var (exitCode, stdOut, stdErr, exception) = await ShellHelper.StartProcess(
            "/bin/sh", "-c \"echo one; echo two; echo bad >&2; exit 4\"", outLines.Add, errLines.Add);

        Assert.Null(exception);
        Assert.Equal(4, exitCode);
        Assert.Equal(["one", "two"], outLines);
        Assert.Equal(["bad"], errLines);
        // ReplaceLineEndings makes the check independent of the newline kind; the collected text
        // ends every line, the last one included, with a newline.
        Assert.Equal("one\ntwo\n", stdOut.ReplaceLineEndings("\n"));
        Assert.Equal("bad\n", stdErr.ReplaceLineEndings("\n"));
    }

    [Fact]
    public async Task StartProcess_returns_the_exception_instead_of_throwing_when_the_file_cannot_start()
    {
        // A Guid-named path under temp does not exist, so the start fails: exitCode is null and
        // the exception is returned, not thrown.
        var (exitCode, _, _, exception) = await ShellHelper.StartProcess(Path.Combine(Path.GetTempPath(), "no-such-program-" + Guid.NewGuid()), "");

        Assert.Null(exitCode);
        Assert.NotNull(exception);
    }

    [Fact]
    public void ToSha256_gives_the_lower_case_hex_digest_of_the_utf8_text()
    {
        // The expected value is 64 lower-case hex characters, one pair for each of the 32 digest
        // bytes.
        Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", "abc".ToSha256());
    }
}
