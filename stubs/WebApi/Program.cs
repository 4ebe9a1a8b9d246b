// Runs the web API stand-in on its own: `dotnet WebApi.dll --ca-file PATH [--port N] [--state PATH]`. It writes its CA
// to PATH and prints its proxy address; runs then set HTTPS_PROXY to that address and SSL_CERT_FILE to PATH.
using System;
using System.Threading;

string caFile = null, stateFile = null;
int port = 0;
for (int i = 0; i + 1 < args.Length; i += 2)
{
    switch (args[i])
    {
        case "--ca-file": caFile = args[i + 1]; break;
        case "--port": port = int.Parse(args[i + 1]); break;
        case "--state": stateFile = args[i + 1]; break;
    }
}
if (caFile == null)
{
    Console.Error.WriteLine("usage: WebApi --ca-file PATH [--port N] [--state PATH]");
    return 2;
}
var server = new Dalvotra.WebApi.WebApiServer(caFile, port, stateFile).Start();
Console.WriteLine(server.ProxyAddress);
Thread.Sleep(Timeout.Infinite);
return 0;
