/*
 * Tests for QueueClient reading from an SQS service run in this process. SqsFixture finds a free
 * port, starts the service there, and sets the environment variables the AWS SDK reads for
 * endpoint and credentials, so the test's AmazonSQSClient and QueueClient both reach it. Each test
 * writes to a queue with a fresh name through Put, then checks how GetNextMessage routes, deletes
 * or leaves the message.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Amazon;
using Amazon.SQS;
using Amazon.SQS.Model;
using Landevio.eBinder.Clients;
using Landevio.eBinder.Models;
using Xunit;

namespace QueueTests
{
    /// <summary>
    /// Starts the SQS stand-in in this process and points the SDK at it by its settings.
    /// </summary>
    public class SqsFixture : IDisposable
    {
        public readonly SqsService.SqsService Service;
        public readonly int Port;

        public SqsFixture()
        {
            // Listening on port 0 lets the OS pick a free port; the listener is stopped at once so
            // the service can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // A visibility timeout of 0 lets a message that was received but not deleted be seen again at once.
            Service = new SqsService.SqsService(Port, 0);
            // xUnit creates the class fixture before the test class, so these are set before the
            // sender field below builds its client.
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_SQS", "http://127.0.0.1:" + Port);
            Environment.SetEnvironmentVariable("AWS_ACCESS_KEY_ID", "test");
            Environment.SetEnvironmentVariable("AWS_SECRET_ACCESS_KEY", "test");
        }

        public void Dispose() => Service.Dispose();
    }

    public class QueueClientTests : IClassFixture<SqsFixture>
    {
        private readonly string queueUrl;
        private readonly AmazonSQSClient sender = new AmazonSQSClient(RegionEndpoint.USEast1);

        public QueueClientTests(SqsFixture fixture)
        {
            // A new Guid per test-class instance, and so per test, means each test reads only its
            // own messages.
            queueUrl = "http://127.0.0.1:" + fixture.Port + "/000000000000/ebinder-" + Guid.NewGuid().ToString("N");
        }

        private void Put(string body, string messageType)
        {
            var request = new SendMessageRequest { QueueUrl = queueUrl, MessageBody = body };
            // With a null type no attributes are sent at all, which the last test relies on.
            if (messageType != null)
                request.MessageAttributes = new Dictionary<string, MessageAttributeValue>
                {
                    ["MessageType"] = new MessageAttributeValue { DataType = "String", StringValue = messageType },
                    ["Source"] = new MessageAttributeValue { DataType = "String", StringValue = "tests" },
                };
            sender.SendMessage(request);
        }

        [Fact]
        public void GetNextMessage_ReturnsTheSignedDocumentAndRemovesIt()
        {
            Put("{\"documentId\":\"d-1\",\"signorEmail\":\"ann@example.org\",\"version\":3}", "DocumentSigned");
            var client = new QueueClient(queueUrl);

            var signed = Assert.IsType<ResponseDocumentSigned>(client.GetNextMessage());

            Assert.Equal("d-1", signed.DocumentId);
            Assert.Equal("ann@example.org", signed.SignorEmail);
            Assert.Equal(3, signed.Version);
            // The first call deleted the message; with a visibility timeout of 0 an undeleted one
            // would be returned again.
            Assert.Null(client.GetNextMessage());
        }

        [Theory]
        [InlineData("ActionGroupError", typeof(ResponseActionGroupError))]
        [InlineData("ActionGroupApproveRejectStarted", typeof(ResponseActionGroupApproveRejectStarted))]
        [InlineData("ActionGroupApproveRejectDocumentStatusChanged", typeof(ResponseActionGroupApproveRejectDocumentStatusChanged))]
        [InlineData("DocumentSigned", typeof(ResponseDocumentSigned))]
        [InlineData("documentdeclined", typeof(ResponseDocumentSigned))]
        [InlineData("DocumentCreated", typeof(ResponseDocumentCreated))]
        public void GetNextMessage_RoutesEachTypeToItsModel(string messageType, Type model)
        {
            Put("{\"documentId\":\"d-7\"}", messageType);

            var response = new QueueClient(queueUrl).GetNextMessage();

            Assert.IsType(model, response);
            // Reflection reads DocumentId so one assertion serves every model type.
            Assert.Equal("d-7", (string)model.GetProperty("DocumentId").GetValue(response));
        }

        [Fact]
        public void GetNextMessage_DeletesAnUnknownTypeAndAnswersNull()
        {
            Put("{\"documentId\":\"d-2\"}", "DocumentShredded");
            var client = new QueueClient(queueUrl);

            Assert.Null(client.GetNextMessage());
            // The empty receive proves the unknown message was deleted, since a timeout of 0 would
            // show it again otherwise.
            Assert.Empty(sender.ReceiveMessage(new ReceiveMessageRequest { QueueUrl = queueUrl }).Messages);
        }

        [Fact]
        public void GetNextMessage_LeavesAMessageWithoutTypeOnTheQueue()
        {
            Put("{\"documentId\":\"d-3\"}", null);

            var error = Assert.Throws<InvalidQueueMessageException>(() => new QueueClient(queueUrl).GetNextMessage());

            Assert.Equal("{\"documentId\":\"d-3\"}", error.MessageContent);
            // The message without a type is left on the queue and, with a timeout of 0, can be
            // received at once.
            var left = Assert.Single(sender.ReceiveMessage(new ReceiveMessageRequest { QueueUrl = queueUrl }).Messages);
            Assert.Equal("{\"documentId\":\"d-3\"}", left.Body);
        }
    }
}
