/*
 * Starts a built program as a child process and keeps its stdout and stderr lines in one buffer
 * through asynchronous readers. It also gives tests helpers for polling, signals and HTTP posts.
 * Host runs the connector under mono-service and AXServer runs the AX server on port 8090. Both
 * return only once their URL answers. Parallel tests are off for the assembly, so two hosts bound
 * to the same fixed URL never run at once.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Solvomex.Connectors.Dynamics.AX4.Tests
{
    /// <summary>
    /// A program built beside the tests, started under Mono, with what it writes kept.
    /// </summary>
    internal sealed class Started : IDisposable
    {
        public const string HostUrl = "http://localhost:8080/AX4Connector/";
        public const string AXServerPort = "8090";

        private readonly Process _process;
        private readonly StringBuilder _output = new StringBuilder();

        private Started(string fileName, string arguments)
        {
            _process = new Process
            {
                StartInfo = new ProcessStartInfo(fileName, arguments)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
                }
            };
            // Both streams feed the same buffer through Keep, in arrival order.
            _process.OutputDataReceived += Keep;
            _process.ErrorDataReceived += Keep;
            _process.Start();
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        public string Output
        {
            // Keep runs on the reader threads, so reads take the same lock.
            get { lock (_output) return _output.ToString(); }
        }

        public static Started Host()
        {
            // A fresh lock path per start means two starts never share a lock file.
            var lockFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lock");
            var host = new Started("mono-service", "--no-daemon -l:" + lockFile + " Solvomex.Connectors.Dynamics.AX4.Host.exe");
            host.WaitUntil(() => Answers(HostUrl));
            return host;
        }

        public static Started AXServer()
        {
            var server = new Started("mono", "AXServer.exe " + AXServerPort);
            server.WaitUntil(() => Answers("http://localhost:" + AXServerPort + "/CustomerService.asmx"));
            return server;
        }

        public static string Post(string route, string body)
        {
            return Upload(HostUrl + route, body);
        }

        /// <summary>
        /// False only when nothing listens at the URL.
        /// </summary>
        public static bool Answers(string url)
        {
            // Any answer, even a 404 or 500 raised as a WebException, counts as listening. Only a
            // failed connection returns false.
            try
            {
                Upload(url, "<Unknown/>");
            }
            catch (WebException exception) when (exception.Status == WebExceptionStatus.ConnectFailure)
            {
                return false;
            }
            catch (WebException)
            {
            }
            return true;
        }

        /// <summary>
        /// Mono's WCF host ends its process on a POST without Content-Type, so every POST has one.
        /// </summary>
        private static string Upload(string url, string body)
        {
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "text/xml";
                return client.UploadString(url, body);
            }
        }

        public void Signal(string signal)
        {
            // The signal is sent through the kill command, which is waited on so that it is
            // delivered before this returns.
            Process.Start("kill", "-" + signal + " " + _process.Id).WaitForExit();
        }

        public bool WaitForExit()
        {
            return _process.WaitForExit(20000);
        }

        public void WaitUntil(Func<bool> condition)
        {
            // The condition is polled every 100 ms for up to 300 tries, about 30 seconds. Waiting
            // stops early if the process has exited, and the error includes the captured output.
            for (var tries = 0; !condition(); tries++)
            {
                if (tries == 300 || _process.HasExited)
                    throw new Exception("Gave up waiting on " + _process.StartInfo.Arguments + ":\n" + Output);
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            // TERM is sent first, and the process is killed only if it has not exited within 20
            // seconds.
            if (!_process.HasExited)
            {
                Signal("TERM");
                if (!WaitForExit())
                    _process.Kill();
            }
        }

        private void Keep(object sender, DataReceivedEventArgs line)
        {
            // Data is null when a stream ends, and AppendLine(null) then adds only a line break.
            lock (_output) _output.AppendLine(line.Data);
        }
    }
}
