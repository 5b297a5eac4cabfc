/*
 * Pulls eBinder event messages from an Amazon SQS queue one at a time and turns each into a
 * ResponseBase subtype chosen by the message's MessageType attribute. GetNextMessage receives at
 * most one message, picks the model from the lower-cased type and deserializes the body. It then
 * deletes the message whether or not parsing succeeded. A null result covers an empty queue, an
 * unrecognized type and a body that failed to deserialize. Only a missing or blank type throws,
 * and that message is left on the queue.
 */
using Amazon;
using Amazon.SQS;
using Amazon.SQS.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Landevio.eBinder.Models;

namespace Landevio.eBinder.Clients
{
    public class QueueClient
    {
        public string QueueUrl { get; set; }
        private AmazonSQSClient sqsClient;

        /// <summary>
        /// A null, empty or whitespace queueUrl falls back to the QueueUrl app setting. The SQS
        /// client is bound to the us-east-1 region.
        /// </summary>
        public QueueClient(string queueUrl = null)
        {
            QueueUrl = !string.IsNullOrWhiteSpace(queueUrl) ? queueUrl : System.Configuration.ConfigurationManager.AppSettings["QueueUrl"];
            sqsClient = new AmazonSQSClient(RegionEndpoint.USEast1);
        }

        public ResponseBase GetNextMessage()
        {
            ResponseBase responseBase = null;

            // Requests at most one message and asks for all message attributes, since the
            // MessageType attribute decides the model.
            ReceiveMessageRequest receiveMessageRequest = new ReceiveMessageRequest
            {
                MessageAttributeNames = new List<string> { "All" },
                QueueUrl = QueueUrl,
                MaxNumberOfMessages = 1,
            };

            // When nothing is received, message is null here, and the method returns null without
            // deleting anything.
            var message = sqsClient.ReceiveMessage(receiveMessageRequest).Messages.FirstOrDefault();

            if (message != null)
            {
                string messageType = null;
                // When the attribute is missing, FirstOrDefault returns a default key/value pair
                // whose Value is null. The check below then leaves messageType null, just as it
                // does for a non-String attribute.
                var attribute = message.MessageAttributes.Where(x => x.Key == "MessageType").FirstOrDefault();
                if (attribute.Value != null && attribute.Value.DataType == "String")
                {
                    messageType = attribute.Value.StringValue;
                }

                // This throw comes before the delete, so the message stays on the queue and SQS
                // makes it receivable again after its visibility timeout. The exception carries
                // the body for inspection.
                if (string.IsNullOrWhiteSpace(messageType))
                {
                    string errorMessage = "A message from the eBinder Queue was collected but the message type was empty or not found.";
                    log.Error(errorMessage);
                    var exception = new InvalidQueueMessageException(errorMessage) { MessageType = messageType, MessageContent = message.Body };
                    throw exception;
                }

                // Lower-casing makes the match case-insensitive; for example, DocumentSigned and
                // DOCUMENTSIGNED both select the documentsigned case.
                switch (messageType.ToLowerInvariant())
                {
                    case "actiongrouperror":
                        try
                        {
                            responseBase = JsonConvert.DeserializeObject<Models.ResponseActionGroupError>(message.Body);
                        }
                        catch (Exception e)
                        {
                            log.ErrorFormat("Error Parsing ActionGroupError Message: {0}\n\t{1}", e.ToString(), message.Body);
                        }
                        break;
                    case "actiongroupapproverejectstarted":
                        try
                        {
                            responseBase = JsonConvert.DeserializeObject<Models.ResponseActionGroupApproveRejectStarted>(message.Body);
                        }
                        catch (Exception e)
                        {
                            log.ErrorFormat("Error Parsing ActionGroupApproveRejectStarted Message: {0}\n\t{1}", e.ToString(), message.Body);
                        }
                        break;
                    case "actiongroupapproverejectdocumentstatuschanged":
                        try
                        {
                            responseBase = JsonConvert.DeserializeObject<Models.ResponseActionGroupApproveRejectDocumentStatusChanged>(message.Body);
                        }
                        catch (Exception e)
                        {
                            log.ErrorFormat("Error Parsing ActionGroupApproveRejectDocumentStatusChanged Message: {0}\n\t{1}", e.ToString(), message.Body);
                        }
                        break;
                    case "documentsigned":
                        try
                        {
                            responseBase = JsonConvert.DeserializeObject<Models.ResponseDocumentSigned>(message.Body);
                        }
                        catch (Exception e)
                        {
                            log.ErrorFormat("Error Parsing ResponseDocumentSigned Message: {0}\n\t{1}", e.ToString(), message.Body);
                        }
                        break;
                    // Declined documents are read into the same ResponseDocumentSigned model as
                    // signed ones.
                    case "documentdeclined":
                        try
                        {
                            responseBase = JsonConvert.DeserializeObject<Models.ResponseDocumentSigned>(message.Body);
                        }
                        catch (Exception e)
                        {
                            log.ErrorFormat("Error Parsing ResponseDocumentSigned Message: {0}\n\t{1}", e.ToString(), message.Body);
                        }
                        break;
                    case "documentcreated":
                        try
                        {
                            responseBase = JsonConvert.DeserializeObject<Models.ResponseDocumentCreated>(message.Body);
                        }
                        catch (Exception e)
                        {
                            log.ErrorFormat("Error Parsing ResponseDocumentCreated Message: {0}\n\t{1}", e.ToString(), message.Body);
                        }
                        break;
                    // Unknown types are only logged. responseBase stays null and the message is
                    // still deleted below.
                    default:
                        log.ErrorFormat("A message from the eBinder Queue was collected but the message type `{0}` was not recognized.", messageType);
                        break;
                }

                // Runs for every received message that passed the type check, including ones whose
                // body failed to deserialize, so those messages are removed rather than received
                // again.
                var deleteRequest = new DeleteMessageRequest { QueueUrl = QueueUrl, ReceiptHandle = message.ReceiptHandle };
                sqsClient.DeleteMessage(deleteRequest);
            }

            return responseBase;
        }

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
