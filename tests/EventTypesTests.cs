using AuditEvents;
using Xunit;

namespace Tests
{
  public class EventTypesTests
  {
    [Fact]
    public void Event_ids_go_to_text_and_back()
    {
      string text = EventTypes.Parse(EventTypes.ProtectEvents);

      Assert.EndsWith(";", text);
      Assert.Equal(EventTypes.ProtectEvents.Count, text.Split(';').Length - 1);
      Assert.True(EventTypes.Parse(text).SetEquals(EventTypes.ProtectEvents));
    }

    [Fact]
    public void Text_keeps_only_the_numbers_and_no_text_is_no_event()
    {
      Assert.True(EventTypes.Parse("1005;;x;1046").SetEquals(new[] { 1005, 1046 }));
      Assert.Empty(EventTypes.Parse(""));
      Assert.Empty(EventTypes.Parse((string)null));
    }

    [Fact]
    public void Technical_events_are_all_events_but_the_device_passcode_and_tampering_ones()
    {
      Assert.Contains(1000, EventTypes.TecnicalEvents);
      Assert.DoesNotContain(1005, EventTypes.TecnicalEvents);
      Assert.DoesNotContain(1036, EventTypes.TecnicalEvents);
      Assert.Contains(1005, EventTypes.AllEvents);
      Assert.Contains(1036, EventTypes.AllEvents);
    }
  }
}
