/*
 * Object-map item kinds, Workbook 0 and Worksheet 1, with no TypeScript export attributes.
 */
namespace GalnoDex.Excel.Models
{
  public enum ObjectMapItemType
  {
    Workbook,
    Worksheet
  }

}
