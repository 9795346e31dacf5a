// Stand-in for the AWS SDK's Lambda client (NuGet package AWSSDK.Lambda, not served here), with only the
// members PublishService uses. Invoke makes the Lambda Invoke call, unsigned, to AWS_ENDPOINT_URL_LAMBDA
// when that is set, else to the region's Lambda URL.
using System;
using System.IO;
using System.Net;
using System.Text;
using Amazon.Lambda.Model;

namespace Amazon.Lambda
{
    public enum InvocationType
    {
        RequestResponse
    }

    public class AmazonLambdaClient : IDisposable
    {
        private readonly string serviceUrl;

        public AmazonLambdaClient(string accessKeyId, string secretAccessKey, RegionEndpoint region)
        {
            serviceUrl = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_LAMBDA")
                ?? "https://lambda." + region.SystemName + ".amazonaws.com";
        }

        public InvokeResponse Invoke(InvokeRequest request)
        {
            using (var web = new WebClient())
            {
                web.Headers["X-Amz-Invocation-Type"] = request.InvocationType.ToString();
                // A reply that is not 2xx throws a WebException.
                var reply = web.UploadData(serviceUrl.TrimEnd('/') + "/2015-03-31/functions/" + request.FunctionName + "/invocations",
                    Encoding.UTF8.GetBytes(request.Payload));
                return new InvokeResponse { Payload = new MemoryStream(reply) };
            }
        }

        public void Dispose()
        {
        }
    }
}

namespace Amazon.Lambda.Model
{
    public class InvokeRequest
    {
        public string FunctionName { get; set; }
        public InvocationType InvocationType { get; set; }
        public string Payload { get; set; }
    }

    public class InvokeResponse
    {
        public MemoryStream Payload { get; set; }
    }
}
