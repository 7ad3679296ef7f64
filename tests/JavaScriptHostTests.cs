/*
 * Tests run jsHost.exe through its entry point with console output captured, and through
 * JavaScriptHost.ExecuteScript, comparing each script's result with a value computed in .NET. Only
 * the usage test runs without EngineFact. Each test builds its own host, except the define test,
 * which reuses one to show state carried between calls.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using nFExtensionAPI;
using Xunit;

// The native V8 library is published for linux-x64 only, so the engine cannot load elsewhere.
public class EngineFactAttribute : FactAttribute
{
    public EngineFactAttribute()
    {
        if (RuntimeInformation.ProcessArchitecture != Architecture.X64)
        {
            Skip = "No native V8 library is published for " + RuntimeInformation.ProcessArchitecture;
        }
    }
}

public class JavaScriptHostTests
{
    // Runs jsHost.exe's entry point and returns what it writes to the console.
    private static string Start(params string[] args)
    {
        var output = new StringWriter();
        var console = Console.Out;
        // Console output is global, so it is redirected before the entry point runs and restored
        // in finally even if the script throws.
        Console.SetOut(output);
        try
        {
            // Wrapping args in an object array passes it as Main's single string[] parameter
            // instead of spreading it into separate arguments.
            typeof(JavaScriptHost).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    [Fact]
    public void StartWithoutScriptPrintsUsage()
    {
        Assert.Equal("Usage: jsHost.exe <script-file>", Start().Trim());
    }

    [EngineFact]
    public void StartRunsScriptFile()
    {
        var script = Path.GetTempFileName();
        File.WriteAllText(script, "Console.WriteLine('from the script');");
        Assert.Equal("from the script", Start(script).Trim());
    }

    [EngineFact]
    public void ExecuteScriptReturnsLastExpression()
    {
        Assert.Equal(3, new JavaScriptHost().ExecuteScript("var a = 1; a + 2"));
    }

    [EngineFact]
    public void DefineReplacesWholeWordsAndPersists()
    {
        var host = new JavaScriptHost();
        // Only whole words are replaced, so MAX becomes 10 but MAXIMUM stays, giving 10 MAXIMUM.
        Assert.Equal("10 MAXIMUM", host.ExecuteScript("#define MAX 10\nvar MAXIMUM = 'MAXIMUM'; MAX + ' ' + MAXIMUM"));
        // The define persists on the same host, so MAX * 2 gives 20.
        Assert.Equal(20, host.ExecuteScript("MAX * 2"));
        // A later define of the same name replaces the old value.
        Assert.Equal(5, host.ExecuteScript("#define MAX 5\nMAX"));
    }

    [EngineFact]
    public void DefineInCrlfScriptLeavesNoCarriageReturn()
    {
        // If the carriage return were kept, WHO would expand to World plus \r and the string would
        // not match.
        Assert.Equal("Hello World!", new JavaScriptHost().ExecuteScript("#define WHO World\r\n'Hello WHO!'"));
    }

    [EngineFact]
    public void NamedHostTypesWork()
    {
        var host = new JavaScriptHost();
        var expected = Convert.ToBase64String(System.Security.Cryptography.SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("abc")));
        Assert.Equal(expected, host.ExecuteScript("Convert.ToBase64String(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes('abc')))"));
        Assert.IsType<ExtensionAPI>(host.ExecuteScript("new nFinance()"));
        Assert.IsType<FormsAPI>(host.ExecuteScript("new Forms()"));
    }

    [EngineFact]
    public void FileIsSystemIOFile()
    {
        var path = Path.GetTempFileName();
        Assert.Equal("x", new JavaScriptHost().ExecuteScript($"File.WriteAllText('{path}', 'x'); File.ReadAllText('{path}')"));
    }

    [EngineFact]
    public void LoadedTypesKeepTheirShortNames()
    {
        Assert.Equal(120, new JavaScriptHost().ExecuteScript("TimeSpan.FromMinutes(2).TotalSeconds"));
    }

    [EngineFact]
    public void WebClientDownloadsFromServer()
    {
        // Binding to port 0 lets the system pick a free port, which is released before
        // HttpListener claims it.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        var url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
        free.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        // The one request is served on a background task because DownloadString blocks until the
        // response arrives.
        var served = Task.Run(() =>
        {
            var context = listener.GetContext();
            var body = Encoding.UTF8.GetBytes("served");
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        });
        Assert.Equal("served", new JavaScriptHost().ExecuteScript($"new WebClient().DownloadString('{url}')"));
        // Waiting surfaces any exception thrown while serving.
        served.Wait();
        listener.Stop();
    }
}
