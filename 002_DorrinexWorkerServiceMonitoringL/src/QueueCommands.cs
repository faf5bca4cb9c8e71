/*
 * Deletes messages from per-client queues through WCF channels. It fetches every client
 * configuration and names each queue as QueueId, an underscore and the given name. It lists that
 * queue's messages, filters them by creation date range and message type, and deletes the matches,
 * writing a log entry for each. Failures in the helpers or the loop are traced and set the shared
 * _hasErrors flag instead of propagating. RemoveMessages turns the deleted count and that flag
 * into a signed string result.
 */
using Dorrinex.Service.MessageGateway.Contract;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;

namespace Dorrinex.WorkerService.Monitoring.LMGMonitoring
{
    internal class QueueCommands
    {
        /// <summary>
        /// Set by any helper that fails and reset at the start of each RemoveMessages call, so a
        /// partial failure still shows in the final result.
        /// </summary>
        private bool _hasErrors = false;
        public string RemoveMessages(string queueName, string fromCreationDate, string toCreationDate, string messageTypes)
        {
            _hasErrors = false;
            // "-0" means failure or invalid input with nothing deleted. It is returned for an
            // empty queue name or type list, an unparsable date, or no usable types.
            string result = "-0";

            if (string.IsNullOrEmpty(queueName))
                return result;
            if (string.IsNullOrEmpty(messageTypes))
                return result;

            // Each date bound is optional, and an empty value means no limit on that side. Text
            // that does not parse aborts the whole call with "-0".
            DateTime? startDate = null;
            if (!string.IsNullOrEmpty(fromCreationDate))
            {
                if (DateTime.TryParse(fromCreationDate, out DateTime _startDate))
                {
                    startDate = _startDate;
                }
                else
                {
                    return result;
                }
            }
            DateTime? endDate = null;
            if (!string.IsNullOrEmpty(toCreationDate))
            {
                if (DateTime.TryParse(toCreationDate, out DateTime _endDate))
                {
                    endDate = _endDate;
                }
                else
                {
                    return result;
                }
            }

            var types = new List<string>();
            // Types are lowercased for a case-insensitive match, and empty entries such as those
            // from "a,,b" or a trailing comma are dropped. Entries are not trimmed, so "a, b"
            // yields " b".
            foreach (var type in messageTypes.Split(','))
            {
                if (!string.IsNullOrEmpty(type))
                    types.Add(type.ToLower());
            }

            if (!types.Any())
                return result;

            int countDeleted = 0;

            try
            {
                var listConfigurations = GetConfigurations();

                foreach (var clientConfiguration in listConfigurations)
                {

                    string clientQueueName = clientConfiguration.QueueId.ToString() + "_" + queueName;
                    var listMessages = GetMessages(clientQueueName);

                    if (listMessages.Any())
                    {
                        var deleteMessages = new List<MessageDescription>();

                        foreach (var messageDescription in listMessages)
                        {
                            if (startDate != null)
                            {
                                // Both bounds are inclusive and compared in UTC. A message is
                                // skipped only when it is strictly before the start or strictly
                                // after the end.
                                if (messageDescription.CreationDate.ToUniversalTime() < startDate.Value.ToUniversalTime())
                                    continue;
                            }
                            if (endDate != null)
                            {
                                if (messageDescription.CreationDate.ToUniversalTime() > endDate.Value.ToUniversalTime())
                                    continue;
                            }
                            // A null MessageType stays null through ?. and never matches, because
                            // no empty entries were added to types.
                            if (types.Contains(messageDescription.MessageType?.ToLower()))
                                deleteMessages.Add(messageDescription);
                        }

                        if (deleteMessages.Any())
                        {
                            var deleted = DeleteMessages(clientQueueName, deleteMessages);
                            countDeleted += deleted;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Static.Trace.TraceEvent(TraceEventType.Error, 0, "Error: {0}", ex);
                _hasErrors = true;
            }

            Static.TraceInformation($"{countDeleted} failed messages successsfully deleted");
            // Five deleted with no errors gives "5", five deleted with an error gives "-5", none
            // deleted with an error gives "-0", and none without errors gives "0".
            if (countDeleted > 0)
            {
                if (_hasErrors)
                    countDeleted *= -1;
                result = countDeleted.ToString();
            }
            else if (_hasErrors)
            {
                result = "-0";
            }
            else
            {
                result = "0";
            }

            return result;
        }

        private IEnumerable<ClientConfiguration> GetConfigurations()
        {
            var listConfigurations = new List<ClientConfiguration>();
            // The endpoint comes from the named client configuration "SelfClientConfig". On
            // failure an empty list is returned, so RemoveMessages simply sees no clients.
            var factory = new ChannelFactory<IClientConfiguration>("SelfClientConfig");
            bool isSuccess = false;
            IClientConfiguration channel = null;
            try
            {
                channel = factory.CreateChannel();
                var list = channel.GetConfigurations();
                listConfigurations.AddRange(list);
                ((IClientChannel)channel).Close();
                isSuccess = true;
            }
            catch (Exception ex)
            {
                Static.Trace.TraceEvent(TraceEventType.Error, 0, "Error reading ClientConfigurations: {0}", ex);
                _hasErrors = true;
            }
            finally
            {
                // A channel that failed before Close is aborted rather than closed, because
                // closing a faulted WCF channel throws.
                if (!isSuccess && channel != null)
                {
                    ((IClientChannel)channel).Abort();
                }
            }


            return listConfigurations;
        }

        private IEnumerable<MessageDescription> GetMessages(string queueName)
        {
            var listMessages = new List<MessageDescription>();
            var factory = new ChannelFactory<IMessageGateway>("LocalWin");
            bool isSuccess = false;
            IMessageGateway channel = null;
            try
            {
                channel = factory.CreateChannel();
                // Uses the LocalWin endpoint. A read failure yields an empty list for this queue
                // only, and the other queues are still processed.
                var list = channel.GetMessages(queueName);
                listMessages.AddRange(list);
                ((IClientChannel)channel).Close();
                isSuccess = true;
            }
            catch (Exception ex)
            {
                Static.Trace.TraceEvent(TraceEventType.Error, 0, "Error reading Messages from queue '" + queueName + "': {0}", ex);
                _hasErrors = true;
            }
            finally
            {
                if (!isSuccess && channel != null)
                {
                    ((IClientChannel)channel).Abort();
                }
            }


            return listMessages;
        }

        private int DeleteMessages(string queueName, IEnumerable<MessageDescription> listMessages)
        {
            int result = 0;
            if (listMessages.Any())
            {
                var factory = new ChannelFactory<IMessageGateway>("LocalWin");
                bool isSuccess = false;
                IMessageGateway channel = null;
                try
                {
                    channel = factory.CreateChannel();

                    // Each message gets a log entry marked Deleted before it is deleted. The
                    // result counts only completed deletes, so an exception midway returns the
                    // count reached so far and aborts the channel.
                    foreach (var message in listMessages)
                    {
                        channel.CreateLogEntry(queueName, message.MessageId, LogVerbosity.Debug, MessageStatus.Deleted, this.GetType().Name, "Entferne Nachricht");
                        channel.DeleteMessage(queueName, message.MessageId);
                        result++;
                    }
                    ((IClientChannel)channel).Close();
                    isSuccess = true;
                }
                catch (Exception ex)
                {
                    Static.Trace.TraceEvent(TraceEventType.Error, 0, "Error deleting Messages from queue '" + queueName + "': {0}", ex);
                    _hasErrors = true;
                }
                finally
                {
                    if (!isSuccess && channel != null)
                    {
                        ((IClientChannel)channel).Abort();
                    }
                }
            }


            return result;
        }
    }
}
