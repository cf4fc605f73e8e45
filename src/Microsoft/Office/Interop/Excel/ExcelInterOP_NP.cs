/*
 * Declares just enough of the spreadsheet program's COM object model to create the application,
 * add a workbook and a sheet, write cells and save. Control runs from Application.Workbooks to
 * Workbooks.Add, then from Workbook.Worksheets to Sheets.Add, then through Worksheet.Cells for
 * each cell, and ends with _Workbook.SaveAs and Close. Sheets.Add hands back a plain object, so it
 * needs a cast to Worksheet before Cells can be reached.
 */
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Embedded COM type declaration: only the members used are declared, so every call goes
    /// through IDispatch by DispId, and the Guid, DispId and LCIDConversion values must match the
    /// spreadsheet type library.
    /// </summary>
    [ComImport]
    [DefaultMember ("_Default")]
    [TypeIdentifier]
    [Guid ("000208DB-0000-0000-C000-000000000046")]
    [InterfaceType (ComInterfaceType.InterfaceIsIDispatch)]
    public interface Workbooks : IEnumerable
    {
        /// <summary>
        /// LCIDConversion (1) makes the runtime pass a locale id as the second unmanaged argument,
        /// right after Template. Sheets.Add also uses DispId 0xb5 without conflict because each
        /// interface is dispatched on its own.
        /// </summary>
        [DispId (0xb5)]
        [LCIDConversion (1)]
        [return: MarshalAs (UnmanagedType.Interface)]
        Workbook Add ([In][Optional][MarshalAs (UnmanagedType.Struct)] object Template);
    }

    /// <summary>
    /// Workbook below carries this same Guid and declares no members, so the workbook returned by
    /// Workbooks.Add gets SaveAs, Close and Worksheets from here.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [Guid ("000208DA-0000-0000-C000-000000000046")]
    [InterfaceType (ComInterfaceType.InterfaceIsIDispatch)]
    public interface _Workbook
    {
        /// <summary>
        /// All twelve parameters are optional, so a caller can pass just Filename and FileFormat.
        /// AccessMode, the only one not typed object, falls back to xlNoChange, and the locale id
        /// is appended as a thirteenth argument.
        /// </summary>
        [DispId (0x785)]
        [LCIDConversion (12)]
        void SaveAs ([In][Optional][MarshalAs (UnmanagedType.Struct)] object Filename, [In][Optional][MarshalAs (UnmanagedType.Struct)] object FileFormat, [In][Optional][MarshalAs (UnmanagedType.Struct)] object Password, [In][Optional][MarshalAs (UnmanagedType.Struct)] object WriteResPassword, [In][Optional][MarshalAs (UnmanagedType.Struct)] object ReadOnlyRecommended, [In][Optional][MarshalAs (UnmanagedType.Struct)] object CreateBackup, [In][Optional][DefaultParameterValue (XlSaveAsAccessMode.xlNoChange)] XlSaveAsAccessMode AccessMode, [In][Optional][MarshalAs (UnmanagedType.Struct)] object ConflictResolution, [In][Optional][MarshalAs (UnmanagedType.Struct)] object AddToMru, [In][Optional][MarshalAs (UnmanagedType.Struct)] object TextCodepage, [In][Optional][MarshalAs (UnmanagedType.Struct)] object TextVisualLayout, [In][Optional][MarshalAs (UnmanagedType.Struct)] object Local);

        /// <summary>
        /// All three arguments may be omitted; the locale id follows as a fourth.
        /// </summary>
        [DispId (0x115)]
        [LCIDConversion (3)]
        void Close ([In][Optional][MarshalAs (UnmanagedType.Struct)] object SaveChanges, [In][Optional][MarshalAs (UnmanagedType.Struct)] object Filename, [In][Optional][MarshalAs (UnmanagedType.Struct)] object RouteWorkbook);

        /// <summary>
        /// A read-only sheet collection whose Add creates new sheets.
        /// </summary>
        Sheets Worksheets
        {
            [return: MarshalAs (UnmanagedType.Interface)]
            [DispId (0x1ee)]
            get;
        }
    }

    [DefaultMember ("_Default")]
    [TypeIdentifier]
    [Guid ("000208D7-0000-0000-C000-000000000046")]
    [InterfaceType (ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport]
    public interface Sheets : IEnumerable
    {
        /// <summary>
        /// All four placement arguments are optional. The new sheet comes back marshaled as a bare
        /// IDispatch object, so it must be cast to Worksheet to reach Cells.
        /// </summary>
        [LCIDConversion (4)]
        [return: MarshalAs (UnmanagedType.IDispatch)]
        [DispId (0xb5)]
        object Add ([In][Optional][MarshalAs (UnmanagedType.Struct)] object Before, [In][Optional][MarshalAs (UnmanagedType.Struct)] object After, [In][Optional][MarshalAs (UnmanagedType.Struct)] object Count, [In][Optional][MarshalAs (UnmanagedType.Struct)] object Type);
    }

    [ComImport]
    [TypeIdentifier]
    [Guid ("000208DA-0000-0000-C000-000000000046")]
    [InterfaceType (ComInterfaceType.InterfaceIsIDispatch)]
    public interface Workbook : _Workbook
    {
    }

    /// <summary>
    /// new Application () starts the spreadsheet program through its registered class
    /// (ApplicationClass); where it is not installed, that throws and the caller reports it.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [Guid ("000208D5-0000-0000-C000-000000000046")]
    [InterfaceType (ComInterfaceType.InterfaceIsIDispatch)]
    [CoClass (typeof (ApplicationClass))]
    public interface Application
    {
        /// <summary>
        /// The read-only starting point: its Add creates a new workbook.
        /// </summary>
        Workbooks Workbooks
        {
            [return: MarshalAs (UnmanagedType.Interface)]
            [DispId (0x23c)]
            get;
        }
    }

    /// <summary>
    /// CoClass on Application names this class, so new Application () creates the COM class whose
    /// id is this Guid.
    /// </summary>
    [ComImport]
    [Guid ("00024500-0000-0000-C000-000000000046")]
    public class ApplicationClass
    {
    }

    [ComImport]
    [TypeIdentifier]
    [Guid ("000208D8-0000-0000-C000-000000000046")]
    [InterfaceType (ComInterfaceType.InterfaceIsIDispatch)]
    public interface Worksheet
    {
        Range Cells
        {
            [return: MarshalAs (UnmanagedType.Interface)]
            [DispId (0xee)]
            get;
        }
    }

    /// <summary>
    /// Cells[row, column] reads or writes one cell value; rows and columns count from 1.
    /// </summary>
    [ComImport]
    [TypeIdentifier]
    [Guid ("00020846-0000-0000-C000-000000000046")]
    [InterfaceType (ComInterfaceType.InterfaceIsIDispatch)]
    public interface Range
    {
        /// <summary>
        /// IndexerName _Default and DispId 0 bind the C# indexer to the default dispatch member.
        /// Indices and values travel as VARIANTs, so ints and strings are boxed into object.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName ("_Default")]
        object this [[In][Optional][MarshalAs (UnmanagedType.Struct)] object RowIndex, [In][Optional][MarshalAs (UnmanagedType.Struct)] object ColumnIndex]
        {
            [DispId (0)]
            [return: MarshalAs (UnmanagedType.Struct)]
            get;
            [DispId (0)]
            [param: In]
            [param: MarshalAs (UnmanagedType.Struct)]
            set;
        }
    }

    [TypeIdentifier ("00020813-0000-0000-C000-000000000046", "Microsoft.Office.Interop.Excel.XlFileFormat")]
    public enum XlFileFormat
    {
        /// <summary>
        /// Only this format is declared; it boxes into SaveAs's FileFormat object, and its number
        /// must equal the type library's.
        /// </summary>
        xlOpenXMLWorkbook = 51
    }

    /// <summary>
    /// Values for SaveAs's AccessMode, which is xlNoChange when omitted.
    /// </summary>
    [TypeIdentifier ("00020813-0000-0000-C000-000000000046", "Microsoft.Office.Interop.Excel.XlSaveAsAccessMode")]
    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1,
        xlShared = 2,
        xlExclusive = 3
    }
}
