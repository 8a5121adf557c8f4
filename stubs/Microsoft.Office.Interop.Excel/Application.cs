// Stand-in for Excel and its interop assembly (Microsoft.Office.Interop.Excel), which this machine doesn't have.
// It holds only the types and members that the adapter calls, under Excel's names and shapes, and keeps one running
// Excel in memory: every Application object shares its workbooks. Files are the stand-in's own JSON format.
using Ole32;
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    internal static class ExcelError
    {
        /// <summary>
        /// Excel's own error for a failed call on its object model
        /// </summary>
        internal static COMException Create(string message)
        {
            return new COMException(message, unchecked((int)0x800A03EC));
        }
    }

    public interface _Application
    {
    }

    [Guid("00024500-0000-0000-C000-000000000046")]
    public class Application : _Application
    {
        internal static readonly List<Workbook> OpenWorkbooks = new List<Workbook>();
        internal static Workbook ActiveWorkbook;
        private static bool visible;
        private static bool displayAlerts = true;
        private static int runningObjectTableCookie;

        /// <summary>
        /// The first Application while none is running starts Excel, which registers it in the Running Object Table
        /// </summary>
        public Application()
        {
            if (runningObjectTableCookie == 0)
            {
                runningObjectTableCookie = RunningObjectTable.Instance.Register(0, this, new ActiveObjectMoniker(GetType().GUID));
            }
        }

        public XlCalculation Calculation => XlCalculation.xlCalculationAutomatic;

        public bool DisplayAlerts
        {
            get => displayAlerts;
            set => displayAlerts = value;
        }

        public bool Visible
        {
            get => visible;
            set => visible = value;
        }

        public Workbooks Workbooks => new Workbooks();

        public void Calculate()
        {
        }

        public Range Intersect(Range Arg1, Range Arg2)
        {
            int top = Math.Max(Arg1.Top, Arg2.Top), left = Math.Max(Arg1.Left, Arg2.Left);
            int bottom = Math.Min(Arg1.Bottom, Arg2.Bottom), right = Math.Min(Arg1.Right, Arg2.Right);
            if (Arg1.Sheet != Arg2.Sheet || top > bottom || left > right)
            {
                return null;
            }
            return new Range(Arg1.Sheet, top, left, bottom, right);
        }

        public void Quit()
        {
            OpenWorkbooks.ToList().ForEach(workbook => workbook.Close());
            RunningObjectTable.Instance.Revoke(runningObjectTableCookie);
            runningObjectTableCookie = 0;
        }
    }

    public class Workbooks : IEnumerable
    {
        private static int bookCount;

        public Workbook Add(object Template)
        {
            var workbook = new Workbook("Book" + ++bookCount, "");
            workbook.AddSheet();
            return Opened(workbook);
        }

        public Workbook Open(string Filename, params object[] options)
        {
            var fullName = Path.GetFullPath(Filename);
            if (!File.Exists(fullName))
            {
                throw ExcelError.Create($"Sorry, we couldn't find {Filename}");
            }
            return Opened(Workbook.Read(fullName));
        }

        public IEnumerator GetEnumerator()
        {
            return Application.OpenWorkbooks.ToList().GetEnumerator();
        }

        private static Workbook Opened(Workbook workbook)
        {
            Application.OpenWorkbooks.Add(workbook);
            workbook.Activate();
            return workbook;
        }
    }
}
