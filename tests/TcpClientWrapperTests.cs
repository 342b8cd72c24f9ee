using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Master_LORVAREL.Tools;

public class TcpClientWrapperTests
{
    [Fact]
    public async Task ExchangesFramedPacketsWithServer()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var client = new TcpClientWrapper();
        var connected = false;
        var packets = new BlockingCollection<Packet>();
        var disconnected = new TaskCompletionSource();
        client.OnConnect += () => connected = true;
        client.OnPacketReceived += packets.Add;
        client.OnDisconnect += () => disconnected.TrySetResult();

        var result = await client.ConnectAsync("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
        Assert.Equal((true, (string?)null), result);
        Assert.True(connected);

        using (var server = await listener.AcceptTcpClientAsync())
        {
            var stream = server.GetStream();
            var big = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();
            stream.Write([0x01, 0x02]);
            stream.Write(new Packet(5, [10, 20, 30]).ToBytes());
            stream.Write(new Packet(7, big).ToBytes());

            Assert.True(packets.TryTake(out var first, 5000));
            Assert.Equal(5, first.Command);
            Assert.Equal(new byte[] { 10, 20, 30 }, first.Data);
            Assert.True(packets.TryTake(out var second, 5000));
            Assert.Equal(7, second.Command);
            Assert.Equal(big, second.Data);

            await client.SendAsync(new byte[] { 1, 2, 3 });
            var received = new byte[3];
            await stream.ReadExactlyAsync(received);
            Assert.Equal(new byte[] { 1, 2, 3 }, received);

            await client.SendAsync("привет");
            Assert.Equal("привет", new StreamReader(stream, Encoding.UTF8).ReadLine());
        }

        await disconnected.Task.WaitAsync(TimeSpan.FromSeconds(5));
        listener.Stop();
    }

    [Fact]
    public async Task ConnectToClosedPortFailsAndSendBeforeConnectThrows()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var client = new TcpClientWrapper();

        var (ok, message) = await client.ConnectAsync("127.0.0.1", port);

        Assert.False(ok);
        Assert.StartsWith("Ошибка подключения: ", message);
        await Assert.ThrowsAsync<InvalidOperationException>(() => client.SendAsync(new byte[] { 1 }));
        await Assert.ThrowsAsync<InvalidOperationException>(() => client.SendAsync("text"));
    }

    [Fact]
    public void PacketRoundTripsThroughStreamAndRejectsBadHeader()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        using var sender = new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
        using var receiver = listener.AcceptTcpClient();
        listener.Stop();
        var data = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
        sender.GetStream().Write(new Packet(9, data).ToBytes());
        sender.GetStream().Write([0x00]);

        var packet = Packet.FromStream(receiver.GetStream());

        Assert.Equal(9, packet.Command);
        Assert.Equal(data, packet.Data);
        Assert.Throws<Exception>(() => Packet.FromStream(receiver.GetStream()));
    }
}
