/*
 * Lists every topic the channel can carry: workbook, worksheet, cell and application operations,
 * plus event registration, event delivery and log messages. The TypeGen attributes mark the enum
 * for export as a named, non-default TypeScript enum whose members are initialized with strings
 * rather than numbers. That lets the script side match topics by the same names.
 */
using TypeGen.Core.TypeAnnotations;

namespace GalnoDex.Excel.Models
{
    /// <summary>
    /// The channel's topics; each member's name is the topic's name on the wire
    /// </summary>
    [TsDefaultExport(false)]
    [ExportTsEnum]
    [TsStringInitializers(true)]
    public enum ChannelTopic
    {
        ActivateWorkbook,
        ActivateWorksheet,
        AddWorksheet,
        CalculateWorkbook,
        CalculateWorksheet,
        ClearAllCellFormatting,
        ClearAllCellValues,
        ClearAllCells,
        ClearCellFormatting,
        ClearCellValues,
        ClearCells,
        CloseWorkbook,
        CreateWorkbook,
        DeleteWorksheet,
        DeregisterEvent,
        EventFired,
        FilterCells,
        GetActiveWorksheet,
        GetCalculationMode,
        GetCellNames,
        GetCells,
        GetRangeAddress,
        GetWorkbookById,
        GetWorkbookFilePath,
        GetWorkbookName,
        GetWorkbookWindowBounds,
        GetWorkbooks,
        GetWorksheetById,
        GetWorksheetByName,
        GetWorksheetName,
        GetWorksheets,
        LogMessage,
        OpenWorkbook,
        ProtectWorksheet,
        QuitApplication,
        RegisterEvent,
        SaveWorkbook,
        SaveWorkbookAs,
        SetCellFormatting,
        SetCellName,
        SetCellValues,
        SetWorkbookWindowBounds,
        SetWorksheetName,
    }
}
