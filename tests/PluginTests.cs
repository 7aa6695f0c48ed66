using CaptainCombatDamage;
using Xunit;

// The plug-in and the engine keep their state in statics, as in the game, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PluginTests
{
    [Fact]
    public void LoaderStartsPluginWithEverySettingBound()
    {
        using (Host host = new Host())
        {
            Assert.Equal(14, host.Plugin.Config.Count);
            Assert.NotNull(Plugin.Log);
            Assert.True(Plugin.UseBundle.Value);
            Assert.Equal(1.2f, Plugin.Duration.Value);
            Assert.Equal(2f, Plugin.StrongHitRatio.Value);
            Assert.Equal(FxLevel.High, Plugin.FxLevelSetting.Value);
        }
    }
}
