/*
 * Runs PublishService end to end against the publish function on port 9011. The static constructor
 * starts that function in-process and points AWS_ENDPOINT_URL_LAMBDA at it before any test runs.
 * The expected endpoint counts rest on the lines endpoints.txt holds for each env and sn.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace Solteria.Servicebook.Publisher.Tests
{
    public class PublishServiceTests
    {
        static PublishServiceTests()
        {
            PublishFunction.Program.Start("http://localhost:9011/");
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_LAMBDA", "http://localhost:9011");
        }

        [Fact]
        public void PublishReturnsTheFunctionsReply()
        {
            // The non-ASCII message checks that the text survives the UTF-8 round trip through the
            // function's JSON reply.
            var reply = new PublishService().Publish(PublishService.StagingEnv, "SN1001", "Grüße");

            Assert.True(reply.success);
            Assert.Equal(2, reply.endpoint_count);
            Assert.Equal(new[] { "staging", "SN1001", "Grüße" }, new[] { reply.env, reply.sn, reply.message });
        }

        [Fact]
        public void MistakeComesBackAsTheFunctionsError()
        {
            // The function rejects any env other than staging or production, and its error text
            // comes back unchanged.
            var reply = new PublishService().Publish("test", "SN1001", "hello");

            Assert.False(reply.success);
            Assert.Equal("Unknown env 'test'.", reply.error);
        }

        [Fact]
        public void PublishIsTraced()
        {
            // The ticks make the message unique, so the assertions can only match this run's log
            // lines.
            var message = "Zoë " + DateTime.Now.Ticks;
            // Building one service before counting means later constructions and publishes must
            // add no Trace listeners.
            new PublishService();
            var listeners = Trace.Listeners.Count;
            new PublishService().Publish(PublishService.StagingEnv, "SN1002", message);
            Assert.Equal(listeners, Trace.Listeners.Count);

            var path = Path.Combine(Path.GetTempPath(), "Solteria.Servicebook.Publisher.log");
            // FileShare.ReadWrite lets the log be read while a writer may still hold it open.
            using (var log = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                var text = log.ReadToEnd();
                // The message is logged as space-separated hex of its UTF-8 bytes, so "Zoë" gives
                // "5A 6F C3 AB".
                Assert.Contains("message='" + BitConverter.ToString(Encoding.UTF8.GetBytes(message)).Replace("-", " ") + "'", text);
                Assert.Contains("message='" + message + "', success='True', error='', endpoint_count='1'", text);
            }
        }
    }
}
