using System.IO;
using ConfiguratorUBStyle;
using Xunit;

namespace Tests
{
  public class AgentLocationTests
  {
    [Fact]
    public void An_existing_share_folder_passes_and_a_missing_one_is_reported()
    {
      string folder = Programs.NewFolder();

      AgentLocation.CheckExistsShare(folder);
      AgentLocationException missing = Assert.Throws<AgentLocationException>(() => AgentLocation.CheckExistsShare(Path.Combine(folder, "none")));
      Assert.Equal(AgentLocationException.Sources.CheckExistsShare.ToString(), missing.Source);
    }
  }
}
