/*
 * Attaches and detaches Activate, Change and Deactivate handlers on worksheets tracked by the
 * object manager, switching on the registration's event name. RegisterEvents hands back the
 * Delegate from the event-specific register method. DeregisterEvents takes the stored handler from
 * the RegisteredEvent, casts it to the matching handler type and removes it through the
 * worksheet's DocEvents_Event interface. Any other event name throws AdapterException in both
 * directions.
 */
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using GalnoDex.Excel.Models;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Range = Microsoft.Office.Interop.Excel.Range;

namespace GalnoDex.Excel
{
    public partial class ExcelWorksheetEvents
    {
        private readonly ExcelEvents events;
        private readonly ExcelInterop interop;
        private readonly ObjectManager objectManager;

        public ExcelWorksheetEvents(ExcelInterop interop, ObjectManager objectManager, ExcelEvents events)
        {
            this.interop = interop;
            this.objectManager = objectManager;
            this.events = events;
        }

        public Delegate RegisterEvents(EventRegistration eventRegistration)
        {
            // A registration without an ObjectId is rejected before dispatch, because the target
            // worksheet is found by that id.
            if (!eventRegistration.ObjectId.HasValue)
            {
                throw new AdapterException("Event target object ID not provided");
            }

            switch (eventRegistration.EventName)
            {
                case EventName.Activate:
                    return this.RegisterWorksheetActivatedEvent(eventRegistration);
                case EventName.Change:
                    return this.RegisterWorksheetChangedEvent(eventRegistration);
                case EventName.Deactivate:
                    return this.RegisterWorksheetDeactivatedEvent(eventRegistration);
                default:
                    throw new AdapterException($"Unsupported worksheet event name: {eventRegistration.EventName}");
            }
        }

        public void DeregisterEvents(RegisteredEvent registeredEvent)
        {
            EventRegistration eventRegistration = registeredEvent.EventRegistration;
            // ObjectId.Value throws if the id is absent; RegisterEvents rejects such
            // registrations, so accepted ones always carry it.
            Worksheet worksheet = this.objectManager.GetWorksheetObjectById(eventRegistration.ObjectId.Value);
            switch (eventRegistration.EventName)
            {
                // The stored handler must have been created for the same event name, otherwise the
                // cast to the handler type fails at runtime.
                case EventName.Activate:
                    ((DocEvents_Event)worksheet).Activate -= (DocEvents_ActivateEventHandler)registeredEvent.EventHandler;
                    break;
                case EventName.Change:
                    ((DocEvents_Event)worksheet).Change -= (DocEvents_ChangeEventHandler)registeredEvent.EventHandler;
                    break;
                case EventName.Deactivate:
                    ((DocEvents_Event)worksheet).Deactivate -= (DocEvents_DeactivateEventHandler)registeredEvent.EventHandler;
                    break;
                default:
                    throw new AdapterException($"Unsupported worksheet event name: {eventRegistration.EventName}");
            }
        }
    }
}
