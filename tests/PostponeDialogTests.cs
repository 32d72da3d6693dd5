using Xunit;
using PowerEnum = PrivaLio.AgentState.PowerEnum;

namespace Tests
{
  public class PostponeDialogTests
  {
    [Fact]
    public void The_agent_s_switches_set_the_action_the_countdown_and_postponing()
    {
      AgentSettings settings = new AgentSettings(new[] { "/state3", "/TIME60", "/posttrue" });

      Assert.Equal(PowerEnum.Shutdown, settings.powerState);
      Assert.Equal(60, settings.postponeMinutes);
      Assert.True(settings.postponeEnabled);
    }

    [Fact]
    public void A_switch_that_does_not_parse_keeps_its_default()
    {
      AgentSettings settings = new AgentSettings(new[] { "/stateoff", "/time1m", "/post1" });

      Assert.Equal(PowerEnum.CancelAll, settings.powerState);
      Assert.Equal(180, settings.postponeMinutes);
      Assert.False(settings.postponeEnabled);
    }
  }
}
