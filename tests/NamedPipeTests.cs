using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using IPC;
using Xunit;

namespace Tests
{
  public class NamedPipeTests
  {
    [StructLayout(LayoutKind.Sequential)]
    struct Notice
    {
      public int Code;
      public long Stamp;
    }

    static Notice Read(Stream stream)
    {
      byte[] bytes = new byte[Marshal.SizeOf(typeof(Notice))];
      for (int read = 0; read < bytes.Length; )
        read += stream.Read(bytes, read, bytes.Length - read);
      return new Notice { Code = BitConverter.ToInt32(bytes, 0), Stamp = BitConverter.ToInt64(bytes, 8) };
    }

    [Fact]
    public void Server_sends_a_struct_to_the_client_that_connects_and_ends_the_pipe_when_disposed()
    {
      string name = "suite-" + Guid.NewGuid().ToString("N");
      int end = 0;
      Task<Notice> client = Task.Run(() =>
      {
        using (NamedPipeClientStream stream = new NamedPipeClientStream(".", name, PipeDirection.In))
        {
          stream.Connect(10000);
          Notice notice = Read(stream);
          end = stream.ReadByte();
          return notice;
        }
      });
      NamedPipeServer server = new NamedPipeServer(@"\\.\pipe\" + name, 0);

      Assert.Equal("", server.InitializationError);
      Assert.Equal("", server.Send(new Notice { Code = 1005, Stamp = 636000000000000000 }));
      server.Dispose();
      Assert.True(client.Wait(10000));
      Assert.Equal(-1, end);
      Notice received = client.Result;
      Assert.Equal(1005, received.Code);
      Assert.Equal(636000000000000000, received.Stamp);
    }

    [Fact]
    public void Client_sends_a_struct_to_the_listening_server_and_ends_the_pipe_when_disposed()
    {
      string name = "suite-" + Guid.NewGuid().ToString("N");
      using (NamedPipeServerStream stream = new NamedPipeServerStream(name, PipeDirection.In))
      {
        int end = 0;
        Task<Notice> server = Task.Run(() => { stream.WaitForConnection(); Notice notice = Read(stream); end = stream.ReadByte(); return notice; });
        NamedPipeClient client = new NamedPipeClient(@"\\.\pipe\" + name, 0);

        Assert.Equal("", client.InitializationError);
        Assert.Equal("", client.Send(new Notice { Code = 1003, Stamp = -1 }));
        client.Dispose();
        Assert.True(server.Wait(10000));
        Assert.Equal(-1, end);
        Assert.Equal(1003, server.Result.Code);
        Assert.Equal(-1, server.Result.Stamp);
      }
    }

    [Fact]
    public void A_client_of_a_pipe_nobody_serves_reports_the_error_and_sends_nothing()
    {
      NamedPipeClient client = new NamedPipeClient(@"\\.\pipe\suite-nobody-" + Guid.NewGuid().ToString("N"), 0);

      Assert.Equal("Init (CreateFile): 2", client.InitializationError);
      Assert.Equal("Instance Error", client.Send(new Notice()));
    }
  }
}
