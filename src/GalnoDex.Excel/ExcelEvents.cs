/*
 * Keeps a registry of live event subscriptions on Excel objects, keyed by a generated GUID, and
 * routes each register or deregister request to the workbook, worksheet or cell-range handler that
 * matches the registration's target type. RegisterEvent asks that handler to subscribe and stores
 * the delegate it returns, because Deregister needs that same delegate instance to unsubscribe.
 * The GUID string returned to the caller is the only key DeregisterEvent accepts. Each outcome is
 * reported to the client through the interop log channel, and the per-target handlers call back
 * into LogEventFiredMessage when an event fires.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Office.Interop.Excel;
using GalnoDex.Excel.Models;

namespace GalnoDex.Excel
{
    public class ExcelEvents
    {
        private readonly ExcelInterop interop;
        private readonly ExcelWorkbookEvents workbookEvents;
        private readonly ExcelWorksheetEvents worksheetEvents;
        private readonly ExcelCellRangeEvents cellRangeEvents;
        /// <summary>
        /// Maps each registration id to its registration and the delegate attached to the Excel
        /// object; a concurrent dictionary lets lookups and removals happen while Excel raises
        /// events.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, RegisteredEvent> registeredEvents = new ConcurrentDictionary<Guid, RegisteredEvent>();

        /// <summary>
        /// Each per-target handler gets a reference back to this instance so its event closures can
        /// report firings through LogEventFiredMessage.
        /// </summary>
        public ExcelEvents(ExcelInterop interop, ObjectManager objectManager)
        {
            this.interop = interop;
            workbookEvents = new ExcelWorkbookEvents(interop, objectManager, this);
            worksheetEvents = new ExcelWorksheetEvents(interop, objectManager, this);
            cellRangeEvents = new ExcelCellRangeEvents(interop, objectManager, this);
        }

        /// <summary>
        /// Builds text such as "Registered event Activate (id) for workbook with id 5" by
        /// lower-casing the target enum name and appending the object id.
        /// </summary>
        private string CreateEventLogMessage(string message, EventRegistration eventRegistration)
        {
            return $"{message} for {eventRegistration.EventTarget.ToString().ToLower()} with id {eventRegistration.ObjectId}";
        }

        /// <summary>
        /// The id must be a GUID string as returned by RegisterEvent; a string that does not parse
        /// throws from the Guid constructor before any lookup is made.
        /// </summary>
        public void DeregisterEvent(string eventRegistrationId)
        {
            // For an unknown id the default key/value pair has a null Value, which is turned into
            // the AdapterException below.
            RegisteredEvent registeredEvent = registeredEvents.FirstOrDefault((kv) => kv.Key == new Guid(eventRegistrationId)).Value;
            if (registeredEvent == null)
            {
                throw new AdapterException("No registered event found for id " + eventRegistrationId);
            }

            EventRegistration eventRegistration = registeredEvent.EventRegistration;

            try
            {
                switch (eventRegistration.EventTarget)
                {
                    case EventTargetType.Workbook:
                        workbookEvents.DeregisterEvents(registeredEvent);
                        break;
                    case EventTargetType.Worksheet:
                        worksheetEvents.DeregisterEvents(registeredEvent);
                        break;
                    case EventTargetType.CellRange:
                        cellRangeEvents.DeregisterEvents(registeredEvent);
                        break;
                    default:
                        throw new AdapterException($"Unexpected event target type: {eventRegistration.EventTarget}");
                }
                string successMessage = CreateEventLogMessage($"Deregistered event {eventRegistration.EventName} ({eventRegistrationId})", eventRegistration);
                interop.LogMessageToClient(successMessage, LogMessagePayloadType.Info);
            }
            catch (Exception e)
            {
                // AdapterExceptions from the target handler are only logged and swallowed, so
                // execution goes on to remove the entry; any other exception is logged with its
                // stack trace and rethrown, which leaves the entry in the registry.
                if (e is AdapterException)
                {
                    interop.LogMessageToClient($"Unable to deregister event {eventRegistration.EventName} ({eventRegistrationId}): {e.Message}", LogMessagePayloadType.Info);
                }
                else
                {
                    interop.LogMessageToClient($"{e.Message}{Environment.NewLine}{e.StackTrace}", LogMessagePayloadType.Error);
                    throw e;
                }
            }

            // Reached on success or after a swallowed AdapterException, so the id is dropped even
            // when the unsubscribe failed that way.
            registeredEvents.TryRemove(new Guid(eventRegistrationId), out _);
        }

        /// <summary>
        /// The detailed text is passed on as a function rather than evaluated here, so the payload
        /// serialization in the caller's lambda runs only when LogToTrace invokes it; the client
        /// gets the shorter summary line.
        /// </summary>
        public void LogEventFiredMessage(EventRegistration eventRegistration, Func<string> getLogMessage)
        {
            string logMessageToClient = CreateEventLogMessage($"Fired event {eventRegistration.EventName} ({eventRegistration.EventRegistrationId})", eventRegistration);
            Helper.LogToTrace(() => $"Fired event, {getLogMessage()}", LogLevel.Info);
            interop.LogMessageToClient(logMessageToClient, LogMessagePayloadType.Info);
        }

        public string RegisterEvent(EventRegistration eventRegistration)
        {
            // The id is set before dispatch so the handler closures built by the target handlers
            // read it when they fire.
            eventRegistration.EventRegistrationId = Guid.NewGuid();

            Delegate eventHandler;
            switch (eventRegistration.EventTarget)
            {
                case EventTargetType.Workbook:
                    eventHandler = workbookEvents.RegisterEvents(eventRegistration);
                    break;
                case EventTargetType.Worksheet:
                    eventHandler = worksheetEvents.RegisterEvents(eventRegistration);
                    break;
                case EventTargetType.CellRange:
                    eventHandler = cellRangeEvents.RegisterEvents(eventRegistration);
                    break;
                default:
                    // An unknown target throws before anything is stored, so no registry entry
                    // exists for a failed registration.
                    throw new AdapterException($"Unexpected event target type: {eventRegistration.EventTarget}");
            }
            // The key is a fresh GUID, so TryAdd does not meet an existing key here.
            registeredEvents.TryAdd(eventRegistration.EventRegistrationId, new RegisteredEvent()
            {
                EventHandler = eventHandler,
                EventRegistration = eventRegistration
            });

            string successMessage = CreateEventLogMessage($"Registered event {eventRegistration.EventName} ({eventRegistration.EventRegistrationId})", eventRegistration);
            interop.LogMessageToClient(successMessage, LogMessagePayloadType.Info);
            return eventRegistration.EventRegistrationId.ToString();
        }
    }
}
