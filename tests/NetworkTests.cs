using System.Buffers.Binary;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Master_LORVAREL.Tools;
using Моя_ячейка.Tools;

public class NetworkTests
{
    [Fact]
    public async Task DownloadFileAsStringReturnsBodyOrEmptyOnError()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var prefix = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                if (context.Request.Url!.AbsolutePath == "/file.txt")
                    await context.Response.OutputStream.WriteAsync("строка 1\nстрока 2"u8.ToArray());
                else
                    context.Response.StatusCode = 404;
                context.Response.Close();
            }
        });

        Assert.Equal("строка 1\nстрока 2", await NetworkTools.DownloadFileAsString(prefix + "file.txt"));
        Assert.Equal("", await NetworkTools.DownloadFileAsString(prefix + "missing.txt"));
    }

    [Fact]
    public void PingAndTestInternetReachLocalHostAndFailOnUnresolvableName()
    {
        var (reply, message) = ToolsNetwork.Ping("127.0.0.1");
        Assert.Equal(IPStatus.Success, reply!.Status);
        Assert.Equal("", message);
        Assert.Equal("Запрос проверки связи ICMP выполнен успешно. Получен ответ за запрос проверки связи ICMP.", ToolsNetwork.GetErrorDescription(reply));
        Assert.True(NetworkTools.testInternet("127.0.0.1") >= 0);
        NetworkTools.testInternetHostName = "127.0.0.1";
        Assert.True(NetworkTools.testInternet());

        (reply, message) = ToolsNetwork.Ping("host.invalid");
        Assert.Null(reply);
        Assert.Contains(nameof(PingException), message);
        Assert.Equal(-1, NetworkTools.testInternet("host.invalid"));
    }

    [Fact]
    public async Task CheckTimeAsyncMeasuresDriftAgainstNtpServer()
    {
        ToolsNetwork.NtpClient.NtpServer = "127.0.0.1";
        using (var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 123)))
        {
            var check = ToolsNetwork.CheckTimeAsync();
            var request = await server.ReceiveAsync();
            Assert.Equal(48, request.Buffer.Length);
            var answer = new byte[48];
            var serverTime = DateTime.UtcNow.AddSeconds(120) - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            BinaryPrimitives.WriteUInt32BigEndian(answer.AsSpan(40), (uint)serverTime.TotalSeconds);
            await server.SendAsync(answer, request.RemoteEndPoint);

            var (result, timeDifferenceSeconds) = await check;
            Assert.True(result);
            Assert.InRange(timeDifferenceSeconds, 119, 121);
        }

        Assert.Equal((false, 0), await ToolsNetwork.CheckTimeAsync());
    }
}
