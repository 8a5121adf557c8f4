/*
 * Keeps a thread-safe map from GUIDs to Excel Workbook and Worksheet COM objects, so callers can
 * refer to them by id. AddObject first reads an id already stored in the object's custom
 * properties and reuses it if the map holds no different object under that id. Otherwise it
 * creates a new GUID, stores the object and writes that id back into the object. Lookups by Guid
 * or string fetch from the map and probe Name, dropping the entry on a COMException.
 * RemoveObjectById and CleanUpObjects release each COM object through Helper.CleanUpComObject
 * before removing its entry.
 */
namespace GalnoDex.Excel
{
    using Microsoft.Office.Interop.Excel;
    using GalnoDex.Excel.Models;
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Threading;

    public class ObjectManager
    {
        /// <summary>
        /// Property name read and written for both kinds: workbook CustomDocumentProperties and
        /// worksheet CustomProperties.
        /// </summary>
        private const string OBJECT_ID_PROPERTY_NAME = "galnodex-excel-object-id"; //Workbook Custom Doc Property or Worksheet Custom Property

        /// <summary>
        /// Serializes AddObject so the check, add and stamp steps of one call never interleave with
        /// another's; a C# lock is reentrant, so the retry's recursive call can take it again.
        /// </summary>
        private readonly object addObjectLock = new object();

        private readonly object customPropertyLock = new object();

        /// <summary>
        /// Values pair the COM object with its kind; a concurrent dictionary lets lookups and
        /// removals run without taking addObjectLock.
        /// </summary>
        private ConcurrentDictionary<Guid, ObjectMapItem> objectMap = new ConcurrentDictionary<Guid, ObjectMapItem>();

        /// <summary>
        /// Add the provided object to the Object map. Also checks for existing object and returns existing object id.
        /// </summary>
        public Guid AddObject(object objectToAdd, ObjectMapItemType objectType, bool isSecondAttempt = false)
        {
            lock (this.addObjectLock)
            {
                try
                {
                    // Non-null only when the object already carries a parseable id and the map
                    // does not hold a different object under it.
                    var existingId = GetObjectIdByObject(objectToAdd, objectType);
                    if (existingId != null)
                    {
                        return existingId.Value;
                    }

                    var newObjectId = Guid.NewGuid();

                    // The id is written into the object only after the map accepts the entry.
                    if (this.objectMap.TryAdd(newObjectId, new ObjectMapItem { Object = objectToAdd, Type = objectType }))
                    {
                        SetObjectIdCustomProperty(newObjectId, objectToAdd, objectType);
                    }

                    return newObjectId;
                }
                catch (Exception ex)
                {
                    //try once more just in case we stomp over another thread
                    if (isSecondAttempt)
                    {
                        Helper.LogToTrace("Second attempt to add object failed: " + ex.Message + Environment.NewLine + ex.StackTrace, LogLevel.Warn);
                        // A failure on the retry is logged and propagated to the caller.
                        throw ex;
                    }
                    Helper.LogToTrace("First attempt to add object failed: " + ex.Message + Environment.NewLine + ex.StackTrace, LogLevel.Warn);

                    var random = new Random();
                    // Random.Next excludes its upper bound, so the pause before the single retry
                    // is 500 to 1499 ms.
                    Thread.Sleep(random.Next(500, 1500));
                    return AddObject(objectToAdd, objectType, isSecondAttempt: true);
                }
            }
        }

        public void CleanUpObjects()
        {
            // Keys are copied to a list first, then each entry's COM object is released and
            // removed.
            this.objectMap.Select(x => x.Key).ToList().ForEach(x => RemoveObjectById(x));
        }

        private Guid? GetObjectIdByObject(object objectToAdd, ObjectMapItemType objectType)
        {
            Guid? objectIdFromCustomProperty = GetObjectIdFromCustomProperties(objectToAdd, objectType);
            // No property, or a value that is not a GUID, makes AddObject create a fresh id.
            if (objectIdFromCustomProperty == null)
            {
                return null;
            }

            //Check our map and add, if it doesn't exist.
            //A different object in the map with the same id is treated as not found.
            this.objectMap.TryGetValue(objectIdFromCustomProperty.Value, out ObjectMapItem existingObject);
            // Objects are compared by reference, so a stamped id already mapped to another object
            // counts as not found and AddObject replaces the stamp with a new id.
            if (existingObject != null && existingObject.Object != objectToAdd)
            {
                return null;
            }

            // Registers an object whose stamp is not yet in the map; when the same object is
            // already mapped, TryAdd does nothing.
            this.objectMap.TryAdd(objectIdFromCustomProperty.Value, new ObjectMapItem { Object = objectToAdd, Type = objectType });

            return objectIdFromCustomProperty;
        }

        private object GetObjectById(Guid id)
        {
            if (!this.objectMap.TryGetValue(id, out ObjectMapItem objectMapItem))
            {
                // Unknown ids throw, which also makes RemoveObjectById throw before touching the
                // map.
                throw new AdapterException($"Object not found with id {id}");
            }
            return objectMapItem.Object;
        }

        private Guid? GetObjectIdFromCustomProperties(object objectToAdd, ObjectMapItemType objectType)
        {
            switch (objectType)
            {
                case ObjectMapItemType.Workbook:

                    dynamic workbookCustomDocumentProperties = ((Workbook)objectToAdd).CustomDocumentProperties;
                    dynamic customProp = null;

                    try
                    {
                        //need this for first time when it doesnt exist
                        customProp = workbookCustomDocumentProperties[OBJECT_ID_PROPERTY_NAME];
                    }
                    catch { }

                    if (customProp != null)
                    {
                        if (Guid.TryParse(customProp.Value.ToString(), out Guid objectId))
                        {
                            return objectId;
                        }
                    }

                    return null;

                case ObjectMapItemType.Worksheet:
                    var customProperties = ((Worksheet)objectToAdd).CustomProperties;

                    CustomProperty existingCustomProperty = null;
                    // Excel COM collections are 1-based, so the loop runs from 1 through Count
                    // inclusive.
                    for (int i = 1; i <= customProperties.Count; i++)
                    {
                        var customProperty = customProperties[i];
                        if (customProperty.Name == OBJECT_ID_PROPERTY_NAME)
                        {
                            existingCustomProperty = customProperty;
                            break;
                        }
                    }

                    if (existingCustomProperty != null)
                    {
                        // A value that does not parse as a GUID is treated the same as a missing
                        // property.
                        if (Guid.TryParse(existingCustomProperty.Value.ToString(), out Guid objectId))
                        {
                            return objectId;
                        }
                    }

                    return null;

                default:
                    // Only Workbook and Worksheet are handled; any other kind throws.
                    throw new AdapterException("Unexpected object type");
            }
        }

        public Workbook GetWorkbookObjectById(Guid id)
        {
            Workbook workbook = (Workbook)GetObjectById(id);
            try
            {
                // Reading Name forces a COM call; a COMException means the object can no longer be
                // used, so the entry is released and removed before throwing.
                var testname = workbook.Name;
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                RemoveObjectById(id);
                throw new AdapterException("Failed to get workbook: " + ex.Message);
            }

            return workbook;
        }

        public Workbook GetWorkbookObjectById(string workbookObjectId)
        {
            //Validate guid string
            if (!Guid.TryParse(workbookObjectId, out Guid workbookObjectIdGuid))
            {
                // Text that is not a GUID is rejected before the map is consulted.
                throw new ArgumentException("Invalid object id");
            }

            return GetWorkbookObjectById(workbookObjectIdGuid);
        }

        public Worksheet GetWorksheetObjectById(Guid id)
        {
            Worksheet worksheet = (Worksheet)GetObjectById(id);

            try
            {
                // Same probe as for workbooks: a COMException releases and drops the entry, then
                // raises AdapterException.
                var testname = worksheet.Name;
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                RemoveObjectById(id);
                throw new AdapterException("Failed to get worksheet: " + ex.Message);
            }

            return worksheet;
        }

        public Worksheet GetWorksheetObjectById(string worksheetObjectId)
        {
            //Validate guid string
            if (!Guid.TryParse(worksheetObjectId, out Guid worksheetObjectIdGuid))
            {
                throw new ArgumentException("Invalid object id");
            }

            return GetWorksheetObjectById(worksheetObjectIdGuid);
        }

        private void RemoveExistingCustomProperty(dynamic customProperties)
        {
            foreach (dynamic customProp in customProperties)
            {
                // Only the first property with the id name is deleted, and the loop stops right
                // after the deletion.
                if (customProp.Name == OBJECT_ID_PROPERTY_NAME)
                {
                    customProp.Delete();
                    break;
                }
            }
        }

        public void RemoveObjectById(Guid id)
        {
            // The COM object is released before its entry is removed.
            Helper.CleanUpComObject(GetObjectById(id));
            this.objectMap.TryRemove(id, out ObjectMapItem obj);
        }

        private void SetObjectIdCustomProperty(Guid id, object objectToAdd, ObjectMapItemType objectType)
        {
            switch (objectType)
            {
                case ObjectMapItemType.Workbook:
                    dynamic workbookProps = ((Workbook)objectToAdd).CustomDocumentProperties;
                    // Removing the old stamp first keeps a single id property on the workbook.
                    RemoveExistingCustomProperty(workbookProps);
                    // Arguments are name, LinkToContent false, type 4 (the string type in Office's
                    // MsoDocProperties) and the id text.
                    workbookProps.Add(OBJECT_ID_PROPERTY_NAME, false, 4, id.ToString());
                    break;

                case ObjectMapItemType.Worksheet:
                    var worksheetProps = ((Worksheet)objectToAdd).CustomProperties;
                    RemoveExistingCustomProperty(worksheetProps);
                    // Worksheet custom properties take just a name and value; the old entry is
                    // cleared first, as for workbooks.
                    worksheetProps.Add(OBJECT_ID_PROPERTY_NAME, id.ToString());
                    break;

                default:
                    // Any kind other than Workbook or Worksheet throws before anything is written.
                    throw new AdapterException("Unexpected object type");
            }
        }
    }
}
