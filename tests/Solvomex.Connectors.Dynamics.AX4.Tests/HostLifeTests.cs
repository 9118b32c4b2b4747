/*
 * Starts the connector host under mono-service and drives its life with signals. USR1 pauses it
 * until nothing listens, USR2 resumes it until it answers again, and TERM stops it. Each step is
 * checked against the host's output.
 */
using Xunit;

namespace Solvomex.Connectors.Dynamics.AX4.Tests
{
    public class HostLifeTests
    {
        [Fact]
        public void HostAnswersPausesContinuesAndStopsUnderMonoService()
        {
            using (var host = Started.Host())
            {
                Assert.Contains("Host opened, ServiceEndpoint: http://localhost:8080/AX4Connector", host.Output);
                // An unknown route still gets an answer, both before the pause and after the
                // resume.
                Assert.Contains("Invalid operation attempted.", Started.Post("NoSuchRoute", "<Request/>"));

                host.Signal("USR1");
                host.WaitUntil(() => !Started.Answers(Started.HostUrl));
                Assert.Contains("was closed due to service being paused.", host.Output);

                host.Signal("USR2");
                host.WaitUntil(() => Started.Answers(Started.HostUrl));
                Assert.Contains("was opened due to service being resumed.", host.Output);
                Assert.Contains("Invalid operation attempted.", Started.Post("NoSuchRoute", "<Request/>"));

                host.Signal("TERM");
                Assert.True(host.WaitForExit());
                Assert.Contains("was closed due to service being stopped.", host.Output);
            }
        }
    }
}
