// Stands in for Amazon SQS (Simple Queue Service), which cannot be had here. It answers the calls
// that AWSSDK.SQS 3.7.400.x makes (SendMessage, ReceiveMessage, DeleteMessage) in that version's
// JSON protocol (POST with "X-Amz-Target: AmazonSQS.<Call>", application/x-amz-json-1.0 bodies),
// with the MD5 digests the SDK checks. Queues live in memory, made on first use of a QueueUrl.
// Start: mono SqsService.exe <port> [visibility-timeout-seconds]; point the SDK at it with the
// environment variable AWS_ENDPOINT_URL_SQS=http://127.0.0.1:<port>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace SqsService
{
    public class SqsService : IDisposable
    {
        private class Message
        {
            public string Id, Body, ReceiptHandle;
            public JObject Attributes;
            public DateTime VisibleAt;
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, List<Message>> queues = new Dictionary<string, List<Message>>();
        private readonly int visibilitySeconds;

        public SqsService(int port, int visibilitySeconds = 30)
        {
            this.visibilitySeconds = visibilitySeconds;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            using (new SqsService(port, args.Length > 1 ? int.Parse(args[1]) : 30))
            {
                Console.WriteLine("SQS stand-in listening on http://127.0.0.1:" + port + "/");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose() => listener.Close();

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            string text = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            var input = string.IsNullOrEmpty(text) ? new JObject() : JObject.Parse(text);
            string call = (context.Request.Headers["X-Amz-Target"] ?? "").Replace("AmazonSQS.", "");
            JObject output;
            lock (queues)
            {
                string queueUrl = (string)input["QueueUrl"] ?? "";
                string name = queueUrl.TrimEnd('/').Split('/').Last();
                // Any QueueUrl gets a queue on first use, unlike Amazon SQS, which answers a call
                // on a queue that does not exist with an error instead of creating it.
                if (!queues.TryGetValue(name, out var queue))
                    queues[name] = queue = new List<Message>();
                switch (call)
                {
                    case "SendMessage": output = Send(queue, input); break;
                    case "ReceiveMessage": output = Receive(queue, input); break;
                    case "DeleteMessage":
                        queue.RemoveAll(m => m.ReceiptHandle != null && m.ReceiptHandle == (string)input["ReceiptHandle"]);
                        output = new JObject();
                        break;
                    default:
                        context.Response.StatusCode = 400;
                        output = new JObject { ["__type"] = "com.amazonaws.sqs#UnsupportedOperation", ["message"] = "Unsupported call " + call };
                        break;
                }
            }
            byte[] bytes = Encoding.UTF8.GetBytes(output.ToString());
            context.Response.ContentType = "application/x-amz-json-1.0";
            context.Response.Headers["x-amzn-RequestId"] = Guid.NewGuid().ToString();
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static JObject Send(List<Message> queue, JObject input)
        {
            var message = new Message
            {
                Id = Guid.NewGuid().ToString(),
                Body = (string)input["MessageBody"] ?? "",
                Attributes = input["MessageAttributes"] as JObject ?? new JObject(),
                VisibleAt = DateTime.UtcNow.AddSeconds((int?)input["DelaySeconds"] ?? 0),
            };
            queue.Add(message);
            var output = new JObject { ["MessageId"] = message.Id, ["MD5OfMessageBody"] = Md5(Encoding.UTF8.GetBytes(message.Body)) };
            if (message.Attributes.Count > 0)
                output["MD5OfMessageAttributes"] = AttributesMd5(message.Attributes);
            return output;
        }

        private JObject Receive(List<Message> queue, JObject input)
        {
            // MaxNumberOfMessages is used as given and WaitTimeSeconds is never read, so a receive
            // returns at once; Amazon SQS accepts only 1 to 10 messages and, with WaitTimeSeconds
            // set, waits up to that long for messages.
            int max = (int?)input["MaxNumberOfMessages"] ?? 1;
            int visibility = (int?)input["VisibilityTimeout"] ?? visibilitySeconds;
            var names = (input["MessageAttributeNames"] as JArray)?.Select(n => (string)n).ToList() ?? new List<string>();
            var messages = new JArray();
            foreach (var message in queue.Where(m => m.VisibleAt <= DateTime.UtcNow).Take(max).ToList())
            {
                message.ReceiptHandle = Guid.NewGuid().ToString("N");
                message.VisibleAt = DateTime.UtcNow.AddSeconds(visibility);
                var item = new JObject
                {
                    ["MessageId"] = message.Id,
                    ["ReceiptHandle"] = message.ReceiptHandle,
                    ["Body"] = message.Body,
                    ["MD5OfBody"] = Md5(Encoding.UTF8.GetBytes(message.Body)),
                };
                // Apart from All and .*, names are matched exactly; Amazon SQS also accepts a
                // prefix such as name.*, which here matches only an attribute literally named that
                // way.
                var attributes = new JObject(message.Attributes.Properties()
                    .Where(p => names.Contains("All") || names.Contains(".*") || names.Contains(p.Name)));
                if (attributes.Count > 0)
                {
                    item["MessageAttributes"] = attributes;
                    item["MD5OfMessageAttributes"] = AttributesMd5(attributes);
                }
                messages.Add(item);
            }
            return new JObject { ["Messages"] = messages };
        }

        // The documented message-attribute digest: for each attribute in name order, the name, the
        // data type, a transport byte (1 string, 2 binary) and the value, each but the byte preceded
        // by its length as a 4-byte big-endian number.
        private static string AttributesMd5(JObject attributes)
        {
            var stream = new MemoryStream();
            void Write(byte[] bytes)
            {
                stream.Write(new[] { (byte)(bytes.Length >> 24), (byte)(bytes.Length >> 16), (byte)(bytes.Length >> 8), (byte)bytes.Length }, 0, 4);
                stream.Write(bytes, 0, bytes.Length);
            }
            foreach (var property in attributes.Properties().OrderBy(p => p.Name, StringComparer.Ordinal))
            {
                string dataType = (string)property.Value["DataType"];
                Write(Encoding.UTF8.GetBytes(property.Name));
                Write(Encoding.UTF8.GetBytes(dataType));
                bool binary = dataType.StartsWith("Binary");
                stream.WriteByte((byte)(binary ? 2 : 1));
                Write(binary ? Convert.FromBase64String((string)property.Value["BinaryValue"]) : Encoding.UTF8.GetBytes((string)property.Value["StringValue"]));
            }
            return Md5(stream.ToArray());
        }

        private static string Md5(byte[] bytes)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(bytes).Select(b => b.ToString("x2")));
        }
    }
}
