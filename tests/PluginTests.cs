using System;
using System.Threading;
using Decal.Adapter;
using Decal.Adapter.Wrappers;
using TimeAndExperience;
using Xunit;

public class PluginTests
{
    private readonly Plugin plugin = new Plugin();

    public PluginTests() { plugin.Start(); }

    /// <summary>
    /// The newest HUD is read because a graphics reset adds a replacement to the host's list
    /// instead of changing the old one.
    /// </summary>
    private Hud Hud => plugin.Host.Render.Huds[^1];

    private void Dispatch(int type, int key = 1, long value = 0)
    {
        Message message = new Message { Type = type };
        // Fields hold boxed int and long values, which Message.Value converts with
        // Convert.ChangeType.
        message.Fields["key"] = key;
        message.Fields["value"] = value;
        plugin.Raise("ServerDispatch", new NetworkMessageEventArgs { Message = message });
    }

    private bool Command(string text)
    {
        ChatParserInterceptEventArgs e = new ChatParserInterceptEventArgs { Text = text };
        plugin.Raise("CommandLineText", e);
        // Eat set by the plugin means it consumed the command.
        return e.Eat;
    }

    [Fact]
    public void StartupShowsEnabledHud()
    {
        Assert.True(Hud.Enabled);
        Assert.EndsWith("] 0 | 0 | 0/hr", Hud.Text);
    }

    [Fact]
    public void TotalsShowLastGainAndEarned()
    {
        // The first value only sets the baseline, so the totals stay at zero.
        Dispatch(0x02CF, value: 100);
        Assert.EndsWith("] 0 | 0 | 0/hr", Hud.Text);
        Dispatch(0x02CF, value: 150);
        Dispatch(0x02CF, value: 400);
        // 400 - 150 gives the 250 last gain, and 400 - 100 gives the 300 earned.
        Assert.EndsWith("] 250 | 300 | 0/hr", Hud.Text);
        // A key-2 value leaves the totals alone: 450 - 400 gives 50, and 350 is earned.
        Dispatch(0x02CF, key: 2, value: 900);
        Dispatch(0x02CF, value: 450);
        Assert.EndsWith("] 50 | 350 | 0/hr", Hud.Text);
    }

    [Fact]
    public void ResetIsEatenAndSetsNewBaseline()
    {
        Dispatch(0x02CF, value: 100);
        Dispatch(0x02CF, value: 300);
        Assert.False(Command("/hello"));
        Assert.True(Command("/tereset"));
        Assert.EndsWith("] 0 | 0 | 0/hr", Hud.Text);
        Dispatch(0x02CF, value: 500);
        Dispatch(0x02CF, value: 520);
        Assert.EndsWith("] 20 | 20 | 0/hr", Hud.Text);
    }

    [Fact]
    public void RateCountsWholeMinutes()
    {
        Dispatch(0x02CF, value: 100);
        Dispatch(0x02CF, value: 110);
        Dispatch(0x02CD);
        Assert.EndsWith("] 10 | 10 | 0/hr", Hud.Text);
        // Sleeping past one whole minute makes 10 earned read as 10 × 60 = 600/hr.
        Thread.Sleep(TimeSpan.FromSeconds(61));
        Dispatch(0x02CD);
        Assert.EndsWith("] 10 | 10 | 600/hr", Hud.Text);
    }

    [Fact]
    public void GraphicsResetRebuildsHudAndShutdownReleasesIt()
    {
        Dispatch(0x02CF, value: 100);
        Dispatch(0x02CF, value: 130);
        Hud old = Hud;
        plugin.Raise("GraphicsReset", EventArgs.Empty);
        Assert.True(old.Disposed);
        Assert.NotSame(old, Hud);
        Assert.EndsWith("] 30 | 30 | 0/hr", Hud.Text);
        plugin.Stop();
        Assert.True(Hud.Disposed);
    }

    [Fact]
    public void HudThatCannotBeCreatedStaysHiddenWithoutStoppingThePlugin()
    {
        Plugin hidden = new Plugin();
        // With no render service, the test passes only if Start, the reset and Stop all complete
        // without throwing.
        hidden.Host.Render = null;
        hidden.Start();
        hidden.Raise("GraphicsReset", EventArgs.Empty);
        hidden.Stop();
    }
}
