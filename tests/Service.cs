/*
 * Shared test infrastructure: a fixture that runs the start program under mono as a separate
 * process, a SOAP client that posts envelopes the way a POS terminal would, and direct SQL access
 * to the database. ServiceFixture must have started the process before Soap calls can succeed.
 * Soap takes the address and port from the start program's own config file, while Db builds its
 * connection from the Configure fields. Test classes marked with the "service" collection share
 * one fixture, so the process is started once for all of them.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using DYH.Data.Settings.PayConfig;
using Npgsql;
using Xunit;

/// <summary>
/// 按 README 启动的服务(start 程序, 另一个进程), 供所有测试使用, 测试依次执行.
/// 服务在同一进程中时, Mono 在另一个应用程序域里处理请求, 读不到测试的设置.
/// </summary>
public class ServiceFixture : IDisposable
{
    /// <summary>
    /// Swaps the tests/bin segment of the base directory for start/bin, so .../tests/bin/Debug/
    /// becomes .../start/bin/Debug/; both projects must build into the same configuration folder.
    /// </summary>
    public static readonly string StartDirectory = AppDomain.CurrentDomain.BaseDirectory.Replace(Path.Combine("tests", "bin"), Path.Combine("start", "bin"));
    private readonly Process process;

    public ServiceFixture()
    {
        process = Process.Start(new ProcessStartInfo("mono", "PriteLor.Start.exe")
        {
            WorkingDirectory = StartDirectory, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
        });
        // The first stdout line is the readiness signal. ReadLine blocks until the child writes
        // it, and it returns null if the child closes its output first.
        string line = process.StandardOutput.ReadLine();
        if (line == null || !line.EndsWith("isRun: True"))
        {
            throw new Exception("服务未能启动: " + line);
        }
    }

    public void Dispose()
    {
        // Sends one empty line to the child's standard input; WaitForExit has no timeout, so
        // disposal blocks until the child ends.
        process.StandardInput.WriteLine();
        process.WaitForExit();
    }
}

/// <summary>
/// xUnit gives every class marked [Collection("service")] the same ServiceFixture instance and runs
/// those classes one after another.
/// </summary>
[CollectionDefinition("service")]
public class ServiceCollection : ICollectionFixture<ServiceFixture>
{
}

/// <summary>
/// 如同 POS 终端一样调用 SOAP 接口.
/// </summary>
public static class Soap
{
    /// <summary>
    /// Reads the start program's .exe.config rather than the test's, so Url points at the port the
    /// child process actually listens on.
    /// </summary>
    private static readonly KeyValueConfigurationCollection Settings = ConfigurationManager.OpenExeConfiguration(Path.Combine(ServiceFixture.StartDirectory, "PriteLor.Start.exe")).AppSettings.Settings;
    public static readonly string Url = "http://" + Settings["ServerIp"].Value + ":" + Settings["Port"].Value;
    private static readonly XNamespace Envelope = "http://schemas.xmlsoap.org/soap/envelope/";
    private static readonly XNamespace Tns = "http://tempuri.org/";
    private static readonly XNamespace Arrays = "http://schemas.microsoft.com/2003/10/Serialization/Arrays";

    /// <summary>
    /// 调用操作, 参数为名称与值交替; 返回 …Result 元素.
    /// </summary>
    public static XElement Call(string operation, params object[] namesAndValues)
    {
        return CallAt(Url, operation, namesAndValues);
    }

    /// <summary>
    /// Arguments are name/value pairs under the tempuri namespace; an odd count throws when i + 1
    /// is read. A string[] value becomes Arrays "string" children, and any other value is converted
    /// with the invariant culture, so 1m is sent as "1".
    /// </summary>
    public static XElement CallAt(string url, string operation, params object[] namesAndValues)
    {
        var request = new XElement(Tns + operation);
        for (int i = 0; i < namesAndValues.Length; i += 2)
        {
            object value = namesAndValues[i + 1];
            request.Add(new XElement(Tns + (string)namesAndValues[i], value is string[] list
                ? list.Select(s => new XElement(Arrays + "string", s))
                : (object)Convert.ToString(value, CultureInfo.InvariantCulture)));
        }
        using (var client = new WebClient { Encoding = Encoding.UTF8 })
        {
            client.Headers["Content-Type"] = "text/xml; charset=utf-8";
            // The SOAPAction header must name the IMiddleWare contract operation for the service
            // to dispatch the call.
            client.Headers["SOAPAction"] = "\"http://tempuri.org/IMiddleWare/" + operation + "\"";
            try
            {
                string response = client.UploadString(url + "/MiddleWare", new XElement(Envelope + "Envelope", new XElement(Envelope + "Body", request)).ToString());
                // Single throws if the response contains no <operation>Result element or more than
                // one.
                return XElement.Parse(response).Descendants(Tns + operation + "Result").Single();
            }
            catch (WebException e) when (e.Response != null)
            {
                // An HTTP error that carries a body, such as a SOAP fault, is rethrown with that
                // body as its message. Errors without a response propagate unchanged.
                throw new Exception(new StreamReader(e.Response.GetResponseStream()).ReadToEnd(), e);
            }
        }
    }

    public static string Get(this XElement result, string field)
    {
        // Matches on local name only, ignoring the namespace; Single throws if the field is
        // missing or repeated.
        return result.Elements().Single(e => e.Name.LocalName == field).Value;
    }

    public static string Http(string url)
    {
        using (var client = new WebClient { Encoding = Encoding.UTF8 })
        {
            return client.DownloadString(url);
        }
    }
}

/// <summary>
/// 直接读写替身数据库.
/// </summary>
public static class Db
{
    /// <summary>
    /// Enlist = false keeps these connections out of any ambient System.Transactions transaction.
    /// </summary>
    private static readonly string ConnectionString = new NpgsqlConnectionStringBuilder
    {
        Host = Configure.databaseServerIp, Username = Configure.databaseUser, Password = Configure.databasePassword, Database = Configure.databaseName, Enlist = false
    }.ConnectionString;

    public static object Scalar(string sql)
    {
        using (var connection = new NpgsqlConnection(ConnectionString))
        {
            connection.Open();
            // Returns the first column of the first row. Setup callers also pass several
            // semicolon-separated statements and ignore the result.
            return new NpgsqlCommand(sql, connection).ExecuteScalar();
        }
    }

    public static string Text(string sql)
    {
        // Null and DBNull both become "", so a missing row reads as an empty string.
        return Convert.ToString(Scalar(sql), CultureInfo.InvariantCulture);
    }
}
