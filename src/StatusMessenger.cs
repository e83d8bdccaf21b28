/*
 * Builds localized status messages and sends them through the assigned activity session or, if
 * there is none, through the machine status service. It can also write the localized text as an
 * Info line to an execution logger. The key-based overloads format the message from the key and
 * arguments and wrap it with the client id parsed as a Guid, while a ready StatusMessage skips
 * that step. SuppressStatusMessages turns every send into a no-op, and it is checked before
 * formatting.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Telbezo.Palplus.Base;
using Telbezo.Palplus.PalPlusApi;

namespace Telbezo.Palplus.SampleLibrary
{
    public class StatusMessenger
    {
        private readonly IMachineStatusService statusService;

        /// <summary>
        /// Set by AssignActivitySession. While it is null, messages go to statusService instead.
        /// </summary>
        private IActivitySession activitySession;

        public bool SuppressStatusMessages { get; set; }

        public StatusMessenger(IMachineStatusService statusService)
        {
            if (statusService == null)
            { 
                throw new ArgumentNullException("statusService");
            }

            this.statusService = statusService;
            SuppressStatusMessages = false;
        }

        public void AssignActivitySession(IActivitySession activitySessionToAssign)
        {
            activitySession = activitySessionToAssign;
        }

        public void EmitStatusMessage(String key, String clientId)
        {
            if (String.IsNullOrEmpty(key)) {
                throw new ArgumentNullException("key");
            }

            // An empty argument list is passed so that formatting and ToArray have something to
            // work on.
            EmitStatusMessageAndWriteToExecutionLogInternal(key, null, new List<Object>(), clientId);
        }

        public void EmitStatusMessage(String key, IEnumerable<Object> arguments, String clientId)
        {
            if (String.IsNullOrEmpty(key)) {
                throw new ArgumentNullException("key");
            }
            if (arguments == null)
            {
                throw new ArgumentNullException("arguments");
            }
            EmitStatusMessageAndWriteToExecutionLogInternal(key, null, arguments, clientId);
        }

        public void EmitStatusMessage(StatusMessage statusMessage)
        {
            if (statusMessage == null)
            {
                throw new ArgumentNullException("statusMessage");
            }

            EmitStatusMessageAndWriteToExecutionLogInternal(statusMessage, null);
        }

        public void EmitStatusMessageAndWriteToExecutionLog(String key, ILogger executionLogger, IEnumerable<Object> arguments, String clientId)
        {
            if (String.IsNullOrEmpty(key)) {
                throw new ArgumentNullException("key");
            }
            if (arguments == null) {
                throw new ArgumentNullException("arguments");
            }
            
            EmitStatusMessageAndWriteToExecutionLogInternal(key, executionLogger, arguments, clientId);
        }

        private void EmitStatusMessageAndWriteToExecutionLogInternal(String key, ILogger executionLogger, IEnumerable<Object> arguments, String clientId)
        {
            if (SuppressStatusMessages)
            {
                return;
            }

            String message = ModelTranslations.FormatMessage(key, arguments);
            // clientId must be a Guid string. The Guid constructor throws on null or badly
            // formatted input.
            var statusMessage = new StatusMessage(new Guid(clientId), key, message, arguments.ToArray());
           
            EmitStatusMessageAndWriteToExecutionLogInternal(statusMessage, executionLogger);
        }

        private void EmitStatusMessageAndWriteToExecutionLogInternal(StatusMessage statusMessage, ILogger executionLogger)
        {
            if (statusMessage == null)
            {
                throw new ArgumentNullException("statusMessage");
            }
            if (SuppressStatusMessages) {
                return;
            }

            // A session, when assigned, takes the place of the machine status service and is not
            // used in addition to it.
            if (activitySession != null)
            {
                activitySession.EmitStatusMessage(statusMessage);
            }
            else
            {
                statusService.EmitStatusMessage(0, statusMessage);
            }

            var message = statusMessage.GetLocalizedMessage();

            // Logging comes after sending, and only when a logger is given. Only
            // EmitStatusMessageAndWriteToExecutionLog passes one.
            if (executionLogger != null) {
                executionLogger.Info(message);
            }

        }
    }

}
