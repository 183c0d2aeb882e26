/*
 * Pins down which scan codes Passwords.Instance.ValidScanCode accepts for each value of its second
 * argument. Also pins down how AuthenticationRetry counts failures toward its limit.
 */
using Wave.Library;
using Xunit;

public class WaveLibraryTests
{
    [Theory]
    [InlineData(0x02)] // 1
    [InlineData(0x0D)] // =
    [InlineData(0x10)] // Q
    [InlineData(0x1B)] // ]
    [InlineData(0x1E)] // A
    [InlineData(0x29)] // `
    [InlineData(0x2B)] // backslash
    [InlineData(0x35)] // /
    [InlineData(0x39)] // space
    [InlineData(0x2A)] // left Shift
    [InlineData(0x36)] // right Shift
    [InlineData(0x0E)] // Backspace
    [InlineData(0x0F)] // Tab
    [InlineData(0x1C)] // Enter
    public void PrebootPasswordAcceptsTheUsMainBlockKeys(int scanCode)
    {
        Assert.True(Passwords.Instance.ValidScanCode(scanCode, false));
        // Every key accepted with false is rejected when the second argument is true.
        Assert.False(Passwords.Instance.ValidScanCode(scanCode, true));
    }

    [Theory]
    [InlineData(0x01)] // Esc
    [InlineData(0x1D)] // Ctrl
    [InlineData(0x38)] // Alt
    [InlineData(0x3A)] // Caps Lock
    [InlineData(0x56)] // the key beside left Shift on non-US keyboards
    public void PrebootPasswordRejectsOtherKeys(int scanCode)
    {
        Assert.False(Passwords.Instance.ValidScanCode(scanCode, false));
    }

    [Fact]
    public void RetryReachesItsMaximumAfterThreeFailuresAndResetStartsAgain()
    {
        var retry = new AuthenticationRetry();
        retry.InitMaxRetry();
        retry.IncreaseCounter();
        retry.IncreaseCounter();
        Assert.False(retry.ReachMaxRetry());
        retry.IncreaseCounter();
        // After InitMaxRetry, the third IncreaseCounter is the first to reach the limit. After
        // Reset, a single failure again falls short of it.
        Assert.True(retry.ReachMaxRetry());

        retry.Reset();
        Assert.False(retry.ReachMaxRetry());
        retry.IncreaseCounter();
        Assert.False(retry.ReachMaxRetry());
    }
}
