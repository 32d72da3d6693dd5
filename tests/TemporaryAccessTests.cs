using UBSharedLibrary;
using Xunit;

namespace Tests
{
  public class TemporaryAccessTests
  {
    /// <summary>The agent's settings, as the agent derives them from the library's base.</summary>
    class Settings : UBTaskInfoCommon { }

    [Fact]
    public void A_code_matches_the_stored_hash_of_itself_only()
    {
      Settings settings = new Settings();
      settings.tempAccess = UBTemporaryAccess.ComputePasswordHash("secret", "secret");

      Assert.Equal("09e0069ecfc66970aaedac31d85f26d89281e529", settings.tempAccess);
      Assert.True(UBTemporaryAccess.PasswordHashesAreEqual("secret", settings));
      Assert.False(UBTemporaryAccess.PasswordHashesAreEqual("Secret", settings));
    }

    [Fact]
    public void The_empty_code_has_the_empty_hash_and_opens_no_set_code()
    {
      Settings settings = new Settings();
      settings.tempAccess = UBTemporaryAccess.ComputePasswordHash("1234", "1234");

      Assert.Equal("", UBTemporaryAccess.ComputePasswordHash("", ""));
      Assert.False(UBTemporaryAccess.PasswordHashesAreEqual("", settings));
    }
  }
}
