/*
 * Publishes a message by synchronously invoking an AWS Lambda function and returning its parsed
 * reply. The constructor sets up tab-delimited trace logging to a file in the temp directory,
 * shared by the whole process. Publish serializes the arguments to JSON, invokes the function
 * through a fresh client, then decodes the UTF-8 reply into a PublishResponse. Arguments, payload
 * and reply are each traced as text and as hex bytes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Amazon;
using Amazon.Lambda;
using Amazon.Lambda.Model;
using Newtonsoft.Json;

namespace Solteria.Servicebook.Publisher
{
    /// <summary>
    /// AutoDual makes COM interop generate a dual class interface from this class's public members.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class PublishService
    {
        public const string StagingEnv = "staging";
        public const string ProductionEnv = "production";

        private const string AccessKeyId = "YOUR_ACCESS_KEY_ID";
        private static readonly RegionEndpoint Region = RegionEndpoint.EUWest1;
        private const string SecretAccessKey = "YOUR_SECRET_ACCESS_KEY";

        private const string PublishFunctionName = "solteria_servicebook_publish";

        public PublishService()
        {
            var dir = Path.GetTempPath();
            var fileName = "Solteria.Servicebook.Publisher.log";

            // Trace.Listeners is process-wide: the listener, named after its file, is added once per
            // process, however many instances are created.
            if (Trace.Listeners[fileName] == null)
            {
                // The listener is named after its file, which is the name the lookup above finds
                // on later constructions.
                var listener = new DelimitedListTraceListener(Path.Combine(dir, fileName), fileName)
                {
                    Delimiter = "\t",
                    TraceOutputOptions = TraceOptions.DateTime
                };
                Trace.Listeners.Add(listener);
            }
            // Flushes after every trace write, so each log line reaches the file at once; this
            // setting is process-wide too.
            Trace.AutoFlush = true;

            Trace.TraceInformation("Using {0}, version {1}", GetName(), GetVersion());
        }

        private AmazonLambdaClient CreateAwsLambdaClient()
        {
            return new AmazonLambdaClient(AccessKeyId, SecretAccessKey, Region);
        }

        public PublishResponse Publish(string env, string sn, string message)
        {
            Trace.TraceInformation("Publishing: env='{0}', sn='{1}', message='{2}'.", env, sn, message);
            // Logs each argument again as space-separated hex of its UTF-8 bytes, e.g. "ab" gives
            // "61 62", showing characters the text form hides.
            Trace.TraceInformation("Publishing: env='{0}', sn='{1}', message='{2}'.", GetStringBytes(env), GetStringBytes(sn), GetStringBytes(message));

            var payload = CreatePayload(env, sn, message);
            Trace.TraceInformation("Publishing payload: '{0}'", payload);
            Trace.TraceInformation("Publishing payload: '{0}'", GetStringBytes(payload));

            // RequestResponse makes Invoke wait for the function to finish and return its output
            // in the response payload.
            var request = new InvokeRequest
            {
                FunctionName = PublishFunctionName,
                InvocationType = InvocationType.RequestResponse,
                Payload = payload
            };
            // A new client is created and disposed on each Publish call.
            using (var lambdaClient = CreateAwsLambdaClient())
            {
                var res = lambdaClient.Invoke(request);
                var pr = GetPublishResponse(res);
                Trace.TraceInformation("Got response: env='{0}', sn='{1}', message='{2}', success='{3}', error='{4}', endpoint_count='{5}'", pr.env, pr.sn, pr.message, pr.success, pr.error, pr.endpoint_count);
                return pr;
            }
        }

        private PublishResponse GetPublishResponse(InvokeResponse response)
        {
            // ToArray copies the whole stream content regardless of its read position.
            var responseBytes = response.Payload.ToArray();
            Trace.TraceInformation("Got response: '{0}'", GetByteString(responseBytes));

            var responseString = System.Text.Encoding.UTF8.GetString(responseBytes);
            Trace.TraceInformation("Got response: '{0}'", responseString);

            return JsonConvert.DeserializeObject<PublishResponse>(responseString);
        }

        private string CreatePayload(string env, string sn, string message)
        {
            return CreatePayload(new PublishPayload(env, sn, message));
        }

        private string CreatePayload(PublishPayload payload)
        {
            // Default Json.NET settings give e.g. {"env":"staging","sn":"A1","message":"hi"},
            // writing null arguments as JSON null.
            return JsonConvert.SerializeObject(payload);
        }

        private static string GetStringBytes(string s)
        {
            // Null passes through, so the trace shows an empty value for that argument.
            if (s == null) return null;
            return GetByteString(System.Text.Encoding.UTF8.GetBytes(s));
        }

        private static string GetByteString(byte[] b)
        {
            if (b == null) return null;
            // BitConverter gives "01-FF" for bytes 1 and 255; replacing the dashes yields "01 FF".
            return BitConverter.ToString(b).Replace("-", " ");
        }

        /// <summary>
        /// Name and version come from the assembly holding this class and are logged on each
        /// construction.
        /// </summary>
        private static Version GetVersion()
        {
            return typeof (PublishService).Assembly.GetName().Version;
        }

        private static string GetName()
        {
            return typeof (PublishService).Assembly.GetName().Name;
        }
    }
}
