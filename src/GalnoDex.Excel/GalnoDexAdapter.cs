using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Galnodex.Desktop;
using Galnodex.Desktop.Messaging;
using GalnoDex.Excel.Models;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace GalnoDex.Excel
{
    /// <summary>
    /// Hosts the channel the owning client talks to. It connects to the runtime, accepts only the
    /// owner's UUID with a matching API version, and ends the whole process on disconnect or
    /// timeout.
    /// </summary>
    public class GalnoDexAdapter
    {
        private readonly string channelName;
        /// <summary>
        /// The only client UUID accepted on the channel; it is also the prefix of this adapter's
        /// runtime UUID.
        /// </summary>
        private readonly string ownerUuid;
        private readonly ExcelInterop interop;
        private readonly ExcelEvents events;

        /// <summary>
        /// Sentinel meaning no key was given; it is turned into a null LicenseKey.
        /// </summary>
        private const string NO_LICENSE_KEY = "NO_LICENSE_KEY";

        private Runtime runtime;
        private ChannelProvider channel;
        private bool connected = false;
        /// <summary>
        /// In milliseconds. Used both as the runtime connect timeout and as the fixed wait in Init.
        /// </summary>
        private int connectionTimeout = 20000;

        public GalnoDexAdapter(ExcelInterop interop, ExcelEvents events, string ownerUuid, string licenseKey, int port, string securityRealm, string channelName)
        {
            this.interop = interop;
            this.events = events;
            this.ownerUuid = ownerUuid;
            this.channelName = channelName;

            // Init blocks until the connection wait has elapsed, so the constructor does not
            // return before then.
            Init(licenseKey, port, securityRealm);
        }

        private void ClientConnectedEventHandler(object sender, ChannelConnectedEventArgs e)
        {
            // Only the owner's UUID may connect. Throwing refuses this client while the channel
            // stays open.
            var connectionUuid = e.Client.RemoteEndpoint.Uuid;

            if (connectionUuid != ownerUuid)
            {
                // don't close the channel as this will allow other UUIDs to attempt connection; 
                // only the intended UUID will elicit an exception if connected
                Helper.LogToTrace($"Client {connectionUuid} is not permitted to connect", LogLevel.Info);
                throw new AdapterException($"Client not permitted");
            }
            else
            {
                // The payload field name is lower-case. A missing value gives null, which the
                // check below rejects.
                string apiVersion = e.Payload.version;

                // remove pre-release version
                var apiBaseVersion = new System.Text.RegularExpressions.Regex(@"-\w+\.\d+$").Replace(apiVersion ?? "", "");
                var adapterVersion = Helper.GetAdapterVersion();
                if (String.IsNullOrEmpty(apiVersion) || !adapterVersion.StartsWith(apiBaseVersion + "."))
                {
                    Helper.LogToTrace($"Client {connectionUuid} is attempting to connect with an invalid API version: {apiVersion}", LogLevel.Info);
                    throw new AdapterException($"Adapter version mismatch (current:{adapterVersion} requested:{apiVersion})");
                }

                // Set only after both checks pass. Init reads it once its wait ends to decide
                // whether to quit.
                connected = true;
                // From here the log and event delegates are rebound to this client's endpoint, so
                // every later message goes to it alone.
                Helper.LogToTrace($"Client {connectionUuid} connected with API version {apiVersion}", LogLevel.Info);

                // update client logging function now that we have confirmed a connection
                interop.LogMessageToClient = (message, type) =>
                {
                    var payload = Helper.ConvertObjectToChannelPayload(new LogMessagePayload() { Message = message, Type = type });
                    var topic = Helper.GetEnumValueName(typeof(ChannelTopic), ChannelTopic.LogMessage);
                    // DispatchAsync is not awaited, so logging does not wait for delivery.
                    channel.DispatchAsync(e.Client.RemoteEndpoint, topic, payload);
                };

                // update event firing function now that we have confirmed a connection
                interop.SendEventToClient = payload =>
                {
                    var topic = Helper.GetEnumValueName(typeof(ChannelTopic), ChannelTopic.EventFired);
                    channel.DispatchAsync(e.Client.RemoteEndpoint, topic, payload);
                };
            }
        }

        private void ClientDisconnectedEventHandler(object sender, ChannelDisconnectedEventArgs e)
        {
            var connectionUuid = e.Client.RemoteEndpoint.Uuid;
            // Losing the client ends the adapter process; there is no wait for a reconnect.
            QuitAdapter($"Client {connectionUuid} disconnected, exiting", LogLevel.Info);
        }

        public void Init(string licenseKey, int port, string securityRealm)
        {
            var adapterVersion = Helper.GetAdapterVersion();
            Helper.LogToTrace($"Adapter v{adapterVersion} started by {ownerUuid}", LogLevel.Info);

            // The runtime UUID is the owner UUID plus a random suffix from 1000 to 9998, for
            // example "owner-excel_adapter-4821".
            var uuid = string.Format("{0}-excel_adapter-{1}", ownerUuid, new Random().Next(1000, 9999));

            var runtimeOptions = new RuntimeOptions
            {
                LicenseKey = licenseKey != NO_LICENSE_KEY ? licenseKey : null,
                Port = port,
                PortDiscoveryMode = PortDiscoveryMode.NO_PORT_DISCOVERY, // do not use portfile; use explicit design time port
                RuntimeConnectOptions = RuntimeConnectOptions.EXIT_PROCESS_ON_UNEXPECTED_EXIT | RuntimeConnectOptions.USE_TASKKILL_USING_PID | RuntimeConnectOptions.USE_PROCESS_STILL_ACTIVE_CHECK | RuntimeConnectOptions.WAIT_FOR_VALID_PORT,
                RuntimeConnectTimeout = connectionTimeout,
                UUID = uuid
            };

            // The literal string "undefined" means no realm was given, and SecurityRealm is then
            // left unset.
            if (securityRealm != "undefined")
            {
                runtimeOptions.SecurityRealm = securityRealm;
            }

            var msg = $"Adapter {uuid} connecting to runtime via port {port}";
            Helper.LogToTrace(securityRealm == "undefined" ? msg : $"{msg} on security realm {securityRealm}", LogLevel.Info);
            runtime = Runtime.GetRuntimeInstance(runtimeOptions);
            // The connected handler opens the channel; the timeout handler quits the process.
            runtime.Connect(RuntimeConnectedEventHandler);
            runtime.ConnectTimeout += RuntimeConnectTimeoutEventHandler;

            // wait for connection timeout, ensuring process ends even if runtime cannot be connected
            Task.Delay(TimeSpan.FromMilliseconds(connectionTimeout)).Wait();
            // Init waits the full 20000 ms even when the client connects earlier; connected is
            // checked only afterwards.
            if (!connected)
            {
                // Reached only when no permitted client completed the version check within the
                // wait.
                QuitAdapter("Client not connected before timeout, exiting", LogLevel.Warn);
            }
        }

        /// <summary>
        /// Ends the process and never returns to the caller. Excel objects are cleaned up first so
        /// their references are released before the kill.
        /// </summary>
        private void QuitAdapter(string message, LogLevel logLevel = LogLevel.Info)
        {
            // clean up any Excel objects left lying around
            interop.CleanUpObjects();

            // note that we don't need to close the channel as this will have happened automatically on exiting the process

            Helper.LogToTrace(message, logLevel);
            // give some time for logging to take place and any disposed objects (e.g. if Quit called) to be cleaned up on our side
            // NOTE OF CAUTION: too low a value here and, if possible, pass back another quit signal before the client gets a chance to send any final messages to the channel - the 5 second timeout gives us plenty of time to handle the response
            Task.Delay(TimeSpan.FromSeconds(5)).Wait();
            Process.GetCurrentProcess().Kill(); // note using Environment.Exit(0) will cause a(nother) hang on exiting the process!
        }

        #region Register Channel Topic Overloads (#1142)

        /// <summary>
        /// Custom register topic method to enable logging with simple listeners
        /// </summary>
        private void RegisterTopic(ChannelProvider channel, ChannelTopic topic, Action listener)
        {
            // The channel topic name is the enum value's name as given by Helper.GetEnumValueName.
            channel.RegisterTopic(Helper.GetEnumValueName(typeof(ChannelTopic), topic), () =>
            {
                try
                {
                    Helper.LogToTrace($"Received {topic}", LogLevel.Info);
                    listener.Invoke();
                    Helper.LogToTrace($"Completed {topic}", LogLevel.Info);
                }
                catch (Exception ex)
                {
                    var message = ex.Message + Environment.NewLine + ex.StackTrace;
                    interop.LogMessageToClient(message, LogMessagePayloadType.Error);

                    Helper.LogToTrace(message, LogLevel.Error);

                    // the channel implementation means the rethrow is not visible in an adapter log;
                    // however catching the exception is useful to log to client, hence rethrow wanted here to bubble up through channel
                    throw ex;
                }
            });
        }

        /// <summary>
        /// Custom register topic method to enable logging with listeners accepting a payload but not returning a response
        /// </summary>
        private void RegisterTopic<T>(ChannelProvider channel, ChannelTopic topic, Action<T> listener)
        {
            channel.RegisterTopic<T>(Helper.GetEnumValueName(typeof(ChannelTopic), topic), t =>
            {
                try
                {
                    // The received string, including the serialized payload, is built lazily and
                    // reused for both trace lines.
                    Func<string> getReceivedStr = () => $"{topic}, {JsonConvert.SerializeObject(t)}";
                    Helper.LogToTrace(() => $"Received {getReceivedStr()}", LogLevel.Info);
                    listener.Invoke(t);
                    Helper.LogToTrace(() => $"Completed {getReceivedStr()}", LogLevel.Info);
                }
                catch (Exception ex)
                {
                    var message = ex.Message + Environment.NewLine + ex.StackTrace;
                    interop.LogMessageToClient(message, LogMessagePayloadType.Error);

                    Helper.LogToTrace(message, LogLevel.Error);

                    // the channel implementation means the rethrow is not visible in an adapter log;
                    // however catching the exception is useful to log to client, hence rethrow wanted here to bubble up through channel
                    throw ex;
                }
            });
        }

        /// <summary>
        /// Custom register topic method to enable logging with simple listeners providing a response
        /// </summary>
        private void RegisterTopic<TResult>(ChannelProvider channel, ChannelTopic topic, Func<TResult> listener)
        {
            channel.RegisterTopic<TResult>(Helper.GetEnumValueName(typeof(ChannelTopic), topic), () =>
            {
                try
                {
                    Helper.LogToTrace($"Received {topic}", LogLevel.Info);
                    var returnVal = listener.Invoke();
                    // The result JSON is traced only for topics that Helper.IsLoggableTopic
                    // accepts; others log just the topic name.
                    Helper.LogToTrace(() => Helper.IsLoggableTopic(topic) ? $"Returning {topic}: {JsonConvert.SerializeObject(returnVal)}" : $"Returning {topic}", LogLevel.Info);
                    return returnVal;
                }
                catch (Exception ex)
                {
                    var message = ex.Message + Environment.NewLine + ex.StackTrace;
                    interop.LogMessageToClient(message, LogMessagePayloadType.Error);

                    Helper.LogToTrace(message, LogLevel.Error);

                    // the channel implementation means the rethrow is not visible in an adapter log;
                    // however catching the exception is useful to log to client, hence rethrow wanted here to bubble up through channel
                    throw ex;
                }
            });
        }

        /// <summary>
        /// Custom register topic method to enable logging with listeners accepting a payload and providing a response
        /// </summary>
        private void RegisterTopic<T, TResult>(ChannelProvider channel, ChannelTopic topic, Func<T, TResult> listener)
        {
            // Unlike the other overloads, the generic arguments here are inferred from the typed
            // lambda parameter.
            channel.RegisterTopic(Helper.GetEnumValueName(typeof(ChannelTopic), topic), (T t) =>
            {
                try
                {
                    Func<string> getReceivedStr = () => $"{topic}, {JsonConvert.SerializeObject(t)}";
                    Helper.LogToTrace(() => $"Received {getReceivedStr()}", LogLevel.Info);
                    var returnVal = listener.Invoke(t);
                    Helper.LogToTrace(() => Helper.IsLoggableTopic(topic) ? $"Returning {getReceivedStr()}: {JsonConvert.SerializeObject(returnVal)}" : $"Returning {getReceivedStr()}", LogLevel.Info);
                    return returnVal;
                }
                catch (Exception ex)
                {
                    var message = ex.Message + Environment.NewLine + ex.StackTrace;
                    interop.LogMessageToClient(message, LogMessagePayloadType.Error);

                    Helper.LogToTrace(message, LogLevel.Error);

                    // the channel implementation means the rethrow is not visible in an adapter log;
                    // however catching the exception is useful to log to client, hence rethrow wanted here to bubble up through channel
                    throw ex;
                }
            });
        }

        #endregion

        // from JS docs in topics.ts:
        //  * By convention, the request payload is formatted as an object with the first letter of each name capitalized, e.g.
        //  * { ObjectId: "object_123", WorksheetName: "Sheet1" }
        //  
        //  * By convention, the response payload is formatted with the object type being returned followed by an underscore and GUID, e.g.
        //  * "workbook_3b69a92f-0f4e-40f7-a7d4-d674b5c76264"
        private void RegisterTopics(ChannelProvider channel)
        {
            // workbook objects

            this.RegisterTopic<string>(channel, ChannelTopic.ActivateWorkbook, objectId => interop.Workbook.ActivateWorkbook(objectId));

            // The generic arguments pick the overload and so the wire contract.
            // RegisterTopic<string> with a one-parameter lambda takes a string payload and sends
            // no result, while RegisterTopic<string, string> also returns a string.
            this.RegisterTopic<string>(channel, ChannelTopic.ActivateWorksheet, objectId =>
            {
                interop.Worksheet.ActivateWorksheet(objectId);
            });

            this.RegisterTopic<string, string>(channel, ChannelTopic.AddWorksheet, objectId => interop.Workbook.AddWorksheet(objectId));

            this.RegisterTopic<string>(channel, ChannelTopic.CalculateWorkbook, objectId => interop.Workbook.CalculateWorkbook(objectId));

            this.RegisterTopic<string>(channel, ChannelTopic.CalculateWorksheet, objectId =>
            {
                interop.Worksheet.CalculateWorksheet(objectId);
            });

            this.RegisterTopic<string>(channel, ChannelTopic.ClearAllCellValues, objectId => interop.Worksheet.ClearAllCellValues(objectId));
            this.RegisterTopic<string>(channel, ChannelTopic.ClearAllCellFormatting, objectId => interop.Worksheet.ClearAllCellFormatting(objectId));
            this.RegisterTopic<string>(channel, ChannelTopic.ClearAllCells, objectId => interop.Worksheet.ClearAllCells(objectId));

            this.RegisterTopic<CellRangePayload>(channel, ChannelTopic.ClearCellValues, payload => interop.CellRange.ClearValues(payload.ObjectId, payload.Address));
            this.RegisterTopic<CellRangePayload>(channel, ChannelTopic.ClearCellFormatting, payload => interop.CellRange.ClearFormatting(payload.ObjectId, payload.Address));
            this.RegisterTopic<CellRangePayload>(channel, ChannelTopic.ClearCells, payload => interop.CellRange.Clear(payload.ObjectId, payload.Address));

            this.RegisterTopic<string>(channel, ChannelTopic.CloseWorkbook, objectId => interop.Workbook.CloseWorkbook(objectId));

            // With one type argument and a parameterless lambda, this binds to the Func<TResult>
            // overload: it takes no payload and returns the new workbook's id.
            this.RegisterTopic<string>(channel, ChannelTopic.CreateWorkbook, () => interop.Application.CreateWorkbook());

            this.RegisterTopic<string>(channel, ChannelTopic.DeleteWorksheet, objectId =>
            {
                interop.Worksheet.Delete(objectId);
            });

            // Takes the event registration id, not an object id.
            this.RegisterTopic<string>(channel, ChannelTopic.DeregisterEvent, eventRegistrationId => events.DeregisterEvent(eventRegistrationId));

            this.RegisterTopic<FilterCellsPayload>(channel, ChannelTopic.FilterCells, (payload) => interop.CellRange.SetFilter(payload.ObjectId, payload.Address, payload.ColumnIndex, payload.FilterOperator, payload.Criteria1, payload.Criteria2, payload.VisibleDropDown));

            this.RegisterTopic<string, string>(channel, ChannelTopic.GetActiveWorksheet, objectId => interop.Workbook.GetActiveWorksheet(objectId));
            this.RegisterTopic<string, string>(channel, ChannelTopic.GetCalculationMode, objectId => interop.Workbook.GetCalculationMode(objectId));
            this.RegisterTopic<CellRangePayload, string[]>(channel, ChannelTopic.GetCellNames, payload => interop.CellRange.GetNames(payload.ObjectId, payload.Address));

            // Cell data and window bounds are converted to JToken so they reach the client as JSON
            // objects.
            this.RegisterTopic<CellRangePayload, JToken>(channel, ChannelTopic.GetCells, payload => Helper.ConvertObjectToChannelPayload(interop.CellRange.GetCells(payload.ObjectId, payload.Address)));
            this.RegisterTopic<CellRangePayload, string>(channel, ChannelTopic.GetRangeAddress, payload => interop.CellRange.GetAddress(payload.ObjectId, payload.Address));

            this.RegisterTopic<string, string>(channel, ChannelTopic.GetWorkbookById, objectId => interop.Workbook.GetWorkbookById(objectId));
            this.RegisterTopic<string, string>(channel, ChannelTopic.GetWorkbookFilePath, objectId => interop.Workbook.GetFilePath(objectId));
            this.RegisterTopic<string, string>(channel, ChannelTopic.GetWorkbookName, objectId => interop.Workbook.GetName(objectId));
            this.RegisterTopic<string[]>(channel, ChannelTopic.GetWorkbooks, () => interop.Application.GetWorkbooks());
            this.RegisterTopic<string, JToken>(channel, ChannelTopic.GetWorkbookWindowBounds, objectId => Helper.ConvertObjectToChannelPayload(interop.Workbook.GetWindowBounds(objectId)));
            this.RegisterTopic<string, string>(channel, ChannelTopic.GetWorksheetById, objectId => interop.Worksheet.GetWorksheetById(objectId));

            // Note that a response is provided even if payload not BC but matches convention of containing objectId
            this.RegisterTopic<GetWorksheetByNamePayload, string>(channel, ChannelTopic.GetWorksheetByName, payload => interop.Workbook.GetWorksheetByName(payload.ObjectId, payload.WorksheetName));

            this.RegisterTopic<string, string>(channel, ChannelTopic.GetWorksheetName, objectId => interop.Worksheet.GetName(objectId));

            this.RegisterTopic<string, string[]>(channel, ChannelTopic.GetWorksheets, objectId => interop.Workbook.GetWorksheets(objectId));

            this.RegisterTopic<string, string>(channel, ChannelTopic.OpenWorkbook, filePath => interop.Application.OpenWorkbook(filePath));

            // The payload here is the worksheet object id string.
            this.RegisterTopic<string>(channel, ChannelTopic.ProtectWorksheet, payload => interop.Worksheet.ProtectWorksheet(payload));

            // The payload is a bare bool, passed through as displayAlerts.
            this.RegisterTopic<bool>(channel, ChannelTopic.QuitApplication, displayAlerts => interop.Application.QuitApplication(displayAlerts));

            this.RegisterTopic<EventRegistration, string>(channel, ChannelTopic.RegisterEvent, eventRegistration => events.RegisterEvent(eventRegistration));

            // Note that a response is provided even from "Save" overload with no response in C# client
            this.RegisterTopic<string, string>(channel, ChannelTopic.SaveWorkbook, objectId => interop.Workbook.SaveWorkbook(objectId));
            // Note that a response is provided even from "SaveAs" overload with a simple filePath response
            this.RegisterTopic<SaveWorkbookAsPayload, string>(channel, ChannelTopic.SaveWorkbookAs, payload => interop.Workbook.SaveWorkbookAs(payload.ObjectId, payload.FilePath));

            this.RegisterTopic<SetCellsPayload>(channel, ChannelTopic.SetCellValues, payload => interop.CellRange.SetValues(payload.ObjectId, payload.Address, payload.ValuesMap));
            this.RegisterTopic<SetCellFormattingPayload>(channel, ChannelTopic.SetCellFormatting, payload => interop.CellRange.SetFormatting(payload.ObjectId, payload.Address, payload.Formatting));
            this.RegisterTopic<SetCellNamePayload>(channel, ChannelTopic.SetCellName, payload => interop.CellRange.SetName(payload.ObjectId, payload.Address, payload.Name));

            this.RegisterTopic<SetWorkbookWindowBoundsPayload>(channel, ChannelTopic.SetWorkbookWindowBounds, payload => interop.Workbook.SetWindowBounds(payload.ObjectId, payload.NewWindowBounds));

            this.RegisterTopic<SetWorksheetNamePayload>(channel, ChannelTopic.SetWorksheetName, payload => interop.Worksheet.SetName(payload.ObjectId, payload.NewWorksheetName));
        }

        private async void RuntimeConnectedEventHandler()
        {
            channel = runtime.InterApplicationBus.Channel.CreateProvider(channelName);

            // Connection handlers and topics are attached before OpenAsync, so no client can
            // connect or send a topic before they exist.
            channel.ClientConnected += ClientConnectedEventHandler;
            channel.ClientDisconnected += ClientDisconnectedEventHandler;

            RegisterTopics(channel);

            await channel.OpenAsync();
            Helper.LogToTrace($"Waiting for client {ownerUuid} to connect via channel {channelName}", LogLevel.Info);
        }

        private void RuntimeConnectTimeoutEventHandler(object sender, EventArgs e)
        {
            // Fires when the runtime connection itself is not made within connectionTimeout, and
            // the process ends.
            QuitAdapter("Connection to runtime timed out, exiting", LogLevel.Warn);
        }
    }
}
