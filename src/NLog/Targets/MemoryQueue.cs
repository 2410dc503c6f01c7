/*
 * NLog target that keeps every log event in memory, in arrival order, for reading through Logs.
 */
using System.Collections;
using System.Collections.Generic;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace NLog.Targets {
    [Target("MemoryQueue")]
    public class MemoryQueue : Target {
        private Queue _logsSync;
        private Queue _logsQueue = new Queue();

        public MemoryQueue() {
            _logsSync = Queue.Synchronized (_logsQueue);
        }

        public Queue Logs {
            get {
                return _logsSync;
            }
        }

        /// <summary>
        /// Stores the raw LogEventInfo, not rendered text. Locking SyncRoot lets readers hold that
        /// same lock to enumerate Logs without concurrent enqueues.
        /// </summary>
        protected override void Write(LogEventInfo logEvent) {
            lock (_logsSync.SyncRoot) {
                _logsSync.Enqueue (logEvent);
            }
        }
    }
}
