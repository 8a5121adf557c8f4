/*
 * Drives Excel through COM by attaching to a running Excel or starting one, creating or opening
 * workbooks, gathering workbooks from every Excel the RotManager reports, and quitting them. Each
 * workbook handed out is passed to the object manager and the caller gets back its Guid as a
 * string, so later calls name workbooks by id instead of by COM reference. The Workbooks
 * collections fetched along the way are released in finally blocks. Quitting finishes by asking
 * the interop to clean up its tracked objects.
 */
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using GalnoDex.Excel.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Application = Microsoft.Office.Interop.Excel.Application;
using Workbook = Microsoft.Office.Interop.Excel.Workbook;

namespace GalnoDex.Excel
{
    public class ExcelApplicationInterop
    {
        private readonly ExcelInterop interop;
        private readonly ObjectManager objectManager;

        public ExcelApplicationInterop(ExcelInterop interop, ObjectManager objectManager)
        {
            this.interop = interop;
            this.objectManager = objectManager;
        }

        /// <summary>
        /// Adds a blank workbook to the active or newly started Excel, registers it and returns its
        /// id. Setting Saved to true right after creation means Excel does not ask to save this
        /// untouched workbook when it is closed.
        /// </summary>
        public string CreateWorkbook()
        {
            Workbooks workbooks = null;
            try
            {
                workbooks = this.GetExcelApplication().Workbooks;
                Workbook workbook = workbooks.Add(Missing.Value);
                Guid workbookId = this.objectManager.AddObject(workbook, ObjectMapItemType.Workbook, false);
                workbook.Saved = true;
                this.interop.LogMessageToClient($"Created workbook {workbook.Name} with id {workbookId}");
                Helper.ActivateWorkbookWindow(workbook);
                return workbookId.ToString();
            }
            finally
            {
                if (workbooks != null)
                {
                    // Runs even if Add, registration or activation throws, so the collection is
                    // always released; the workbook itself is not released here.
                    Helper.CleanUpComObject(workbooks);
                }
            }
        }

        /// <summary>
        /// Takes the Excel instance already registered as active. Only when that lookup throws does
        /// it start a new instance, or return null if createObject is false. A failed start is
        /// logged to the client as an error and rethrown as AdapterException carrying the exception
        /// text.
        /// </summary>
        public Application GetExcelApplication(bool createObject = true)
        {
            Application excelApplication = null;

            try
            {
                excelApplication = (Application)Marshal.GetActiveObject("Excel.Application");
            }
            catch (Exception)
            {
                if (!createObject)
                {
                    return null;
                }

                try
                {
                    //Start a new Excel instance
                    excelApplication = new Application();
                }
                catch (Exception exc)
                {
                    string errorMsg = $"Failed to start Excel because {exc}";
                    this.interop.LogMessageToClient(errorMsg, LogMessagePayloadType.Error);
                    throw new AdapterException(errorMsg);
                }
            }

            return excelApplication;
        }

        public List<Workbook> GetWorkbookComObjects()
        {
            // The HashSet drops repeated references to the same workbook object before the list is
            // returned.
            HashSet<Workbook> workbookComObjects = new HashSet<Workbook>();

            List<object> excelRunningInstances = RotManager.GetRunningInstances();

            foreach (object excelInstance in excelRunningInstances)
            {
                Workbooks workbooks = null;
                try
                {
                    // An entry may be an Application, whose open workbooks are all taken, or a
                    // Workbook on its own. A failed cast to Application falls through to the
                    // Workbook cast, and entries that are neither are skipped silently.
                    Application app = (Application)excelInstance;
                    workbooks = app.Workbooks;
                    foreach (Workbook workbook in workbooks)
                    {
                        workbookComObjects.Add(workbook);
                    }
                }
                catch (InvalidCastException)
                {
                    try
                    {
                        Workbook workbook = (Workbook)excelInstance;
                        // Case-insensitive match on names ending in .xla plus at most one
                        // character, so "Tools.XLAM" or "old.xla" is left out. This filter applies
                        // only to workbooks reached directly, not to those listed under an
                        // Application.
                        if (!Regex.IsMatch(workbook.Name, @"\.XLA.?$", RegexOptions.IgnoreCase))
                        {
                            workbookComObjects.Add(workbook);
                        }
                    }
                    catch (InvalidCastException)
                    {
                    }
                }
                finally
                {
                    if (workbooks != null)
                    {
                        Helper.CleanUpComObject(workbooks);
                    }
                }
            }
            return workbookComObjects.ToList();
        }

        public string[] GetWorkbooks()
        {
            List<Guid> workbookIds = new List<Guid>();
            List<Workbook> workbookList = this.GetWorkbookComObjects();
            foreach (Workbook workbook in workbookList)
            {
                Guid workbookGuid = this.objectManager.AddObject(workbook, ObjectMapItemType.Workbook, false);
                workbookIds.Add(workbookGuid);
            }

            // With two workbooks the message reads Got 2 workbook(s), followed by the ids.
            string messageToClient = $"Got {workbookIds.Count} workbook(s)";
            if (workbookIds.Count > 0)
            {
                // The JSON array of Guids has only its outer brackets trimmed, so ["a","b"]
                // becomes "a","b", with the quotes kept.
                string serializedWorkbookIds = JsonConvert.SerializeObject(workbookIds).Trim(new char[] { '[', ']' });
                messageToClient += " with id(s) " + serializedWorkbookIds;
            }

            this.interop.LogMessageToClient(messageToClient);

            return workbookIds.Select(x => x.ToString()).ToArray();
        }

        public string OpenWorkbook(string filePath)
        {
            // Null or empty paths are rejected before Excel is touched or started.
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException("File path is null or empty");
            }

            Workbooks workbooks = null;
            try
            {
                workbooks = this.GetExcelApplication().Workbooks;
                // Every argument but the path is Missing.Value, so Excel applies its own defaults
                // for things such as format, password and read-only mode.
                Workbook workbook = workbooks.Open(filePath, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
                Guid workbookId = this.objectManager.AddObject(workbook, ObjectMapItemType.Workbook, false);
                this.interop.LogMessageToClient($"Opened workbook with id {workbookId} from path {filePath}");
                Helper.ActivateWorkbookWindow(workbook);
                return workbookId.ToString();
            }
            finally
            {
                if (workbooks != null)
                {
                    Helper.CleanUpComObject(workbooks);
                }
            }
        }

        /// <summary>
        /// Quits the Application behind each workbook found, with DisplayAlerts set first; false
        /// suppresses Excel's prompts. Errors for each workbook are swallowed so one failure does
        /// not stop the rest.
        /// </summary>
        public void QuitApplication(bool displayAlerts = true)
        {
            GetWorkbookComObjects().ForEach(workbook =>
            {
                try
                {
                    workbook.Application.DisplayAlerts = displayAlerts;
                    workbook.Application.Quit();
                }
                catch
                {
                }
            });
            // an Excel with no workbook open is quit through its Application
            if (GetWorkbookComObjects().Count == 0)
            {
                // Unlike the pass above, a Quit failure here is not caught and propagates to the
                // caller.
                RotManager.GetRunningInstances().OfType<Application>().ToList().ForEach(application => application.Quit());
            }
            // Reached only if the rescan and its Quit calls complete without throwing.
            this.interop.CleanUpObjects();
            this.interop.LogMessageToClient("Quit Excel");
        }
    }
}
