/*
 * Turns client configurations into queue snapshots for monitoring. For each config, six queue
 * names are requested from the local client-configuration service, one per entry in a fixed list,
 * then statistics for those names are fetched from the local message gateway, and each returned
 * statistics entry becomes one Queue. Both service calls trace failures and return whatever they
 * collected before the error, so a config can yield fewer queues or none. The public Create fills
 * its result eagerly, so all service calls finish before it returns.
 */
using Dorrinex.Service.MessageGateway.Contract;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Text;

namespace Dorrinex.WorkerService.Monitoring.LMGMonitoring.Model
{
    /// <summary>
    /// Only the DataMember properties belong to the serialized contract.
    /// </summary>
    [DataContract()]
    public class Queue : IEquatable<Queue>, IValidatableObject
    {
        /// <summary>
        /// The order of this array sets the order of the queue names, and so of the statistics and
        /// queues, for each config.
        /// </summary>
        private static string[] NAMES = new string[] { "Out", "ImmediateOut", "FailedOut", "In", "ImmediateIn", "FailedIn" };

        /// <summary>
        /// One channel serves all six lookups; config.Id1 and Id2 must hold values, otherwise
        /// .Value throws inside the try and the list comes back empty.
        /// </summary>
        private static List<String> GetQueueNames(ClientConfig config)
        {
            List<String> value = new List<String>();

            var factory = new ChannelFactory<IClientConfiguration>("SelfClientConfig");
            bool success = false;
            IClientConfiguration channel = null;
            try
            {
                channel = factory.CreateChannel();

                foreach (var name in NAMES)
                {
                    // If a call throws partway through, names already added stay in the list and
                    // are still returned.
                    value.Add(channel.GetQueueName(config.Id1.Value, config.Id2.Value, name));
                }

                ((IClientChannel)channel).Close();
                success = true;
            }
            catch (Exception ex)
            {
                Static.Trace.TraceEvent(TraceEventType.Error, 0, "Error reading QueueNames: " + ex);
            }
            finally
            {
                if (!success && channel != null)
                {
                    ((IClientChannel)channel).Abort();
                }
            }

            return value;
        }

        /// <summary>
        /// One channel serves all names; each name can yield several statistics entries, appended
        /// in order. An exception stops the loop and returns the entries gathered so far.
        /// </summary>
        private static List<MessageQueueStatistics> GetQueueStatistics(IEnumerable<string> queueNames)
        {
            List<MessageQueueStatistics> value = new List<MessageQueueStatistics>();

            var factory = new ChannelFactory<IMessageGateway>("LocalWin");
            bool success = false;
            IMessageGateway channel = null;
            try
            {
                channel = factory.CreateChannel();

                foreach (var name in queueNames)
                {
                    value.AddRange(channel.GetQueueStatistics(name));
                }

                ((IClientChannel)channel).Close();
                success = true;
            }
            catch (Exception ex)
            {
                Static.Trace.TraceEvent(TraceEventType.Error, 0, "Error reading QueueStatistics: " + ex);
            }
            finally
            {
                if (!success && channel != null)
                {
                    ((IClientChannel)channel).Abort();
                }
            }

            return value;
        }

        /// <summary>
        /// A null configs argument throws in the foreach; an empty sequence gives an empty list.
        /// AddRange enumerates each lazy per-config sequence at once, so two configs mean twelve
        /// name lookups and two statistics channels before returning.
        /// </summary>
        public static List<Queue> Create(IEnumerable<ClientConfig> configs)
        {
            List<Queue> value = new List<Queue>();

            foreach (var config in configs)
            {
                value.AddRange(Queue.Create(config));
            }

            return value;
        }


        /// <summary>
        /// Iterator: nothing is queried until enumeration starts, and each new enumeration repeats
        /// both service calls.
        /// </summary>
        private static IEnumerable<Queue> Create(ClientConfig config)
        {
            var queueNames = Queue.GetQueueNames(config);
            var queueStatistics = Queue.GetQueueStatistics(queueNames);
            foreach (var statistic in queueStatistics)
            {
                var o = new Queue();

                o.Fill(statistic);

                yield return o;
            }
        }

        /// <summary>
        /// Copies the five statistics values one to one.
        /// </summary>
        private void Fill(MessageQueueStatistics statistics)
        {
            this.Name = statistics.QueueName;
            this.MessageCount = statistics.MessageCount;
            this.OldestMessage = statistics.OldestMessage;
            this.NewestMessage = statistics.NewestMessage;
            this.QueueCreation = statistics.QueueCreation;
        }

        /// <summary>
        /// Every argument is optional and stored unchanged, so a Queue may be entirely empty.
        /// </summary>
        public Queue(string Name = null,
            int? MessageCount = default(int?),
            DateTime? OldestMessage = default(DateTime?),
            DateTime? NewestMessage = default(DateTime?),
            DateTime? QueueCreation = default(DateTime?))
        {
            this.Name = Name;
            this.MessageCount = MessageCount;
            this.OldestMessage = OldestMessage;
            this.NewestMessage = NewestMessage;
            this.QueueCreation = QueueCreation;
        }

        [DataMember(Name = "Name", EmitDefaultValue = false)]
        public string Name { get; set; }

        [DataMember(Name = "MessageCount", EmitDefaultValue = false)]
        public int? MessageCount { get; set; }

        [DataMember(Name = "OldestMessage", EmitDefaultValue = false)]
        public DateTime? OldestMessage { get; set; }

        [DataMember(Name = "NewestMessage", EmitDefaultValue = false)]
        public DateTime? NewestMessage { get; set; }

        [DataMember(Name = "QueueCreation", EmitDefaultValue = false)]
        public DateTime? QueueCreation { get; set; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("class Queue {\n");
            sb.Append("  Name: ").Append(this.Name).Append("\n");
            sb.Append("  MessageCount: ").Append(this.MessageCount).Append("\n");
            sb.Append("  OldestMessage: ").Append(this.OldestMessage).Append("\n");
            sb.Append("  NewestMessage: ").Append(this.NewestMessage).Append("\n");
            sb.Append("  QueueCreation: ").Append(this.QueueCreation).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as Queue);
        }

        /// <summary>
        /// Two queues are equal when all five values match, with null matching null.
        /// </summary>
        public bool Equals(Queue other)
        {
            if (other == null)
            {
                return false;
            }

            return
                (
                    this.Name == other.Name ||
                    this.Name != null &&
                    this.Name.Equals(other.Name)
                ) &&
                (
                    this.MessageCount == other.MessageCount ||
                    this.MessageCount != null &&
                    this.MessageCount.Equals(other.MessageCount)
                ) &&
                (
                    this.OldestMessage == other.OldestMessage ||
                    this.OldestMessage != null &&
                    this.OldestMessage.Equals(other.OldestMessage)
                ) &&
                (
                    this.NewestMessage == other.NewestMessage ||
                    this.NewestMessage != null &&
                    this.NewestMessage.Equals(other.NewestMessage)
                ) &&
                (
                    this.QueueCreation == other.QueueCreation ||
                    this.QueueCreation != null &&
                    this.QueueCreation.Equals(other.QueueCreation)
                );
        }

        /// <summary>
        /// Seeds with 41 and folds in each non-null member as hash * 59 + member hash, wrapping on
        /// overflow; with only Name set the result is 2419 + Name's hash.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 41;
                if (this.Name != null)
                    hash = hash * 59 + this.Name.GetHashCode();
                if (this.MessageCount != null)
                    hash = hash * 59 + this.MessageCount.GetHashCode();
                if (this.OldestMessage != null)
                    hash = hash * 59 + this.OldestMessage.GetHashCode();
                if (this.NewestMessage != null)
                    hash = hash * 59 + this.NewestMessage.GetHashCode();
                if (this.QueueCreation != null)
                    hash = hash * 59 + this.QueueCreation.GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// No checks, so validation always succeeds.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            yield break;
        }
    }
}
