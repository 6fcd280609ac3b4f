using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using EasyPane.Core;
using Xunit;

namespace EasyPane.Tests;

public class UpdateServiceTests
{
    [Fact]
    public async Task PlainHttpDownloadIsRefusedBeforeAnyRequest()
    {
        var server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        try
        {
            var url = $"http://localhost:{((IPEndPoint)server.LocalEndpoint).Port}/EasyPane.exe";
            await Assert.ThrowsAsync<HttpRequestException>(
                () => UpdateService.DownloadAndPrepareRestartAsync(new UpdateService.Manifest { Version = "9.9.9", Url = url }));
            Assert.False(server.Pending());
        }
        finally { server.Stop(); }
    }
}
