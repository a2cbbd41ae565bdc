/*
 * Declares static P/Invoke entry points into one native library so managed code can read and
 * change the settings that library holds. Each extern method is bound by an explicit EntryPoint to
 * an export named NSettings_get_X or NSettings_put_X, and most settings come as a get/put pair.
 * The class keeps no fields, so every call crosses into native code and a put followed by a get
 * reads back whatever the native side stored. String results arrive as BSTRs that the marshaler
 * copies into managed strings, while int and bool travel by value.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Diagnostics.CodeAnalysis;
using IGSettings;

namespace IGSettings { 
    //This class is simply a transfer station to link to the unmanaged code.
    //This just avoids us having to declare the functions in every single file, just this file of shared declarations,
    //Which of course must match the DLL naming convention.
    public class interfaceNET {

    /// <summary>
    /// The native function returns a BSTR. The marshaler builds a managed string from it and then
    /// frees the BSTR with SysFreeString, so the native side must allocate it with the BSTR
    /// allocator and callers free nothing themselves. A null BSTR comes back as a null string.
    /// </summary>
    [return: MarshalAs(UnmanagedType.BStr)]
    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_QuickTime", SetLastError=true)]
    public static extern string NSettings_get_QuickTime();


    /// <summary>
    /// The result comes through an out parameter rather than a return value. The caller passes the
    /// address of a local int and the native code writes it before returning. Which values mean
    /// success is decided by the native code, so callers should test the int they get back.
    /// </summary>
    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_register_NET", SetLastError=true)]
    public static extern void NSettings_register_NET( out int outIsOk);


    /// <summary>
    /// Same BSTR handling as the string getter above. Each call yields a new managed string, so
    /// compare results with string equality, not reference equality.
    /// </summary>
    [return: MarshalAs(UnmanagedType.BStr)]
    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_License", SetLastError=true)]
    public static extern string NSettings_get_License();

    /// <summary>
    /// With CharSet.Unicode the string is passed as a pointer to UTF-16 characters that is valid
    /// only for the duration of the call, so native code must copy it if it keeps the value. A null
    /// argument arrives as a null pointer.
    /// </summary>
    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_License", SetLastError=true)]
    public static extern void NSettings_put_License(  string inVal);



    /// <summary>
    /// Plain int return, marshaled by value with no conversion. No put is declared for it, so
    /// managed code can read this value but not set it.
    /// </summary>
    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_LicError", SetLastError=true)]
    public static extern int NSettings_get_LicError();



    /// <summary>
    /// Another string getter with no matching put, so from managed code this value is read-only.
    /// </summary>
    [return: MarshalAs(UnmanagedType.BStr)]
    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_TrialKey", SetLastError=true)]
    public static extern string NSettings_get_TrialKey();



    /// <summary>
    /// Without a MarshalAs attribute a bool return is marshaled as a 4-byte Win32 BOOL: zero reads
    /// as false and any nonzero value, for example 1, 2 or -1, reads as true.
    /// </summary>
    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_LogErrors", SetLastError=true)]
    public static extern bool NSettings_get_LogErrors();

    /// <summary>
    /// A bool argument is sent as a 4-byte BOOL, 1 for true and 0 for false, so the exported
    /// function's parameter must be 32 bits wide to match.
    /// </summary>
    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_LogErrors", SetLastError=true)]
    public static extern void NSettings_put_LogErrors(  bool inVal);



    /// <summary>
    /// int maps straight to a 32-bit native integer. The unit and the valid range of this value
    /// live in the native code.
    /// </summary>
    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_MaxSize", SetLastError=true)]
    public static extern int NSettings_get_MaxSize();

    /// <summary>
    /// Nothing checks the argument before the call: put_MaxSize(0) or a negative number reaches the
    /// native function unchanged, so any validation is the native side's job.
    /// </summary>
    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_MaxSize", SetLastError=true)]
    public static extern void NSettings_put_MaxSize(  int inVal);



    /// <summary>
    /// This pair shares no managed state; the put below stores through the native library and this
    /// getter reads the value back from there.
    /// </summary>
    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_EnableImpersonation", SetLastError=true)]
    public static extern bool NSettings_get_EnableImpersonation();

    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_EnableImpersonation", SetLastError=true)]
    public static extern void NSettings_put_EnableImpersonation(  bool inVal);



    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_AutoRecover", SetLastError=true)]
    public static extern bool NSettings_get_AutoRecover();

    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_AutoRecover", SetLastError=true)]
    public static extern void NSettings_put_AutoRecover(  bool inVal);



    /// <summary>
    /// SetLastError=true makes the runtime capture the thread's last Win32 error as soon as the
    /// call returns. Read it with Marshal.GetLastWin32Error immediately afterwards, because the
    /// next P/Invoke on the same thread replaces it.
    /// </summary>
    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_IJLImport", SetLastError=true)]
    public static extern bool NSettings_get_IJLImport();

    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_IJLImport", SetLastError=true)]
    public static extern void NSettings_put_IJLImport(  bool inVal);



    /// <summary>
    /// The DLL is loaded on the first call to any method here, not when the class is referenced. If
    /// it cannot be found that call throws DllNotFoundException, and an export missing from it
    /// throws EntryPointNotFoundException for that method alone.
    /// </summary>
    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_IJLExport", SetLastError=true)]
    public static extern bool NSettings_get_IJLExport();

    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_IJLExport", SetLastError=true)]
    public static extern void NSettings_put_IJLExport(  bool inVal);



    /// <summary>
    /// The EntryPoint string is what gets looked up in the DLL's export table, so the C# method
    /// name could change freely. The EntryPoint text must match the export exactly, including case.
    /// </summary>
    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_IMImport", SetLastError=true)]
    public static extern bool NSettings_get_IMImport();

    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_IMImport", SetLastError=true)]
    public static extern void NSettings_put_IMImport(  bool inVal);



    /// <summary>
    /// No CallingConvention is given, so the default Winapi applies, which is stdcall on 32-bit
    /// Windows; the exports must be built with that convention there.
    /// </summary>
    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_IMExport", SetLastError=true)]
    public static extern bool NSettings_get_IMExport();

    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_IMExport", SetLastError=true)]
    public static extern void NSettings_put_IMExport(  bool inVal);



    /// <summary>
    /// Nothing here locks. If threads call a put and a get for the same setting at once, what each
    /// one sees depends on the native side.
    /// </summary>
    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_IMInfo", SetLastError=true)]
    public static extern bool NSettings_get_IMInfo();

    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_IMInfo", SetLastError=true)]
    public static extern void NSettings_put_IMInfo(  bool inVal);


    
    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_QTLoad", SetLastError=true)]
    public static extern bool NSettings_get_QTLoad();

    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_QTLoad", SetLastError=true)]
    public static extern void NSettings_put_QTLoad(  bool inVal);



    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_QTUnload", SetLastError=true)]
    public static extern bool NSettings_get_QTUnload();

    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_QTUnload", SetLastError=true)]
    public static extern void NSettings_put_QTUnload(  bool inVal);



    /// <summary>
    /// An int setting, unlike its bool neighbours; the value passes through unscaled in both
    /// directions.
    /// </summary>
    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_QTUnloadPeriod", SetLastError=true)]
    public static extern int NSettings_get_QTUnloadPeriod();

    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_QTUnloadPeriod", SetLastError=true)]
    public static extern void NSettings_put_QTUnloadPeriod(  int inVal);



    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_QTImport", SetLastError=true)]
    public static extern bool NSettings_get_QTImport();

    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_QTImport", SetLastError=true)]
    public static extern void NSettings_put_QTImport(  bool inVal);



    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_QTExport", SetLastError=true)]
    public static extern bool NSettings_get_QTExport();

    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_QTExport", SetLastError=true)]
    public static extern void NSettings_put_QTExport(  bool inVal);



    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_QTInfo", SetLastError=true)]
    public static extern bool NSettings_get_QTInfo();

    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_QTInfo", SetLastError=true)]
    public static extern void NSettings_put_QTInfo(  bool inVal);



    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_QTMemoryIP", SetLastError=true)]
    public static extern bool NSettings_get_QTMemoryIP();

    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_QTMemoryIP", SetLastError=true)]
    public static extern void NSettings_put_QTMemoryIP(  bool inVal);



    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_QTMemoryOP", SetLastError=true)]
    public static extern bool NSettings_get_QTMemoryOP();

    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_QTMemoryOP", SetLastError=true)]
    public static extern void NSettings_put_QTMemoryOP(  bool inVal);



    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_QTImportMovies", SetLastError=true)]
    public static extern bool NSettings_get_QTImportMovies();

    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_QTImportMovies", SetLastError=true)]
    public static extern void NSettings_put_QTImportMovies(  bool inVal);



    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_QTImportMPEG", SetLastError=true)]
    public static extern bool NSettings_get_QTImportMPEG();

    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_QTImportMPEG", SetLastError=true)]
    public static extern void NSettings_put_QTImportMPEG(  bool inVal);



    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_QTInfoMovies", SetLastError=true)]
    public static extern bool NSettings_get_QTInfoMovies();

    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_QTInfoMovies", SetLastError=true)]
    public static extern void NSettings_put_QTInfoMovies(  bool inVal);


    
    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_IPLTransform", SetLastError=true)]
    public static extern bool NSettings_get_IPLTransform();

    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_IPLTransform", SetLastError=true)]
    public static extern void NSettings_put_IPLTransform(  bool inVal);



    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_LogOperations", SetLastError=true)]
    public static extern bool NSettings_get_LogOperations();

    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_LogOperations", SetLastError=true)]
    public static extern void NSettings_put_LogOperations(  bool inVal);



    /// <summary>
    /// Another int pair; whatever unit the native code uses for this value is not converted on the
    /// managed side.
    /// </summary>
    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_MaxOperationTime", SetLastError=true)]
    public static extern int NSettings_get_MaxOperationTime();

    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_MaxOperationTime", SetLastError=true)]
    public static extern void NSettings_put_MaxOperationTime(  int inVal);



    /// <summary>
    /// String getter with the same BSTR-to-managed copy and free as the other string returns above.
    /// </summary>
    [return: MarshalAs(UnmanagedType.BStr)]
    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_LogDirectory", SetLastError=true)]
    public static extern string NSettings_get_LogDirectory();

    /// <summary>
    /// The string is pinned or copied as UTF-16 only for this call, so the native side keeps its
    /// own copy if it stores the directory.
    /// </summary>
    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_LogDirectory", SetLastError=true)]
    public static extern void NSettings_put_LogDirectory(  string inVal);



    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_LogMaxFileSize", SetLastError=true)]
    public static extern int NSettings_get_LogMaxFileSize();

    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_LogMaxFileSize", SetLastError=true)]
    public static extern void NSettings_put_LogMaxFileSize(  int inVal);



    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_LittleCMS", SetLastError=true)]
    public static extern bool NSettings_get_LittleCMS();

    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_LittleCMS", SetLastError=true)]
    public static extern void NSettings_put_LittleCMS(  bool inVal);



    /// <summary>
    /// Read side of a string pair; a null result is possible if the native side returns a null
    /// BSTR.
    /// </summary>
    [return: MarshalAs(UnmanagedType.BStr)]
    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_ColorProfileDirectory", SetLastError=true)]
    public static extern string NSettings_get_ColorProfileDirectory();

    /// <summary>
    /// Write side of that pair, marshaled like the other string puts as a call-scoped UTF-16
    /// pointer.
    /// </summary>
    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_ColorProfileDirectory", SetLastError=true)]
    public static extern void NSettings_put_ColorProfileDirectory(  string inVal);



    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_EPSFImport", SetLastError=true)]
    public static extern bool NSettings_get_EPSFImport();

    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_EPSFImport", SetLastError=true)]
    public static extern void NSettings_put_EPSFImport(  bool inVal);



    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_EPSFInfo", SetLastError=true)]
    public static extern bool NSettings_get_EPSFInfo();

    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_EPSFInfo", SetLastError=true)]
    public static extern void NSettings_put_EPSFInfo(  bool inVal);


    
    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_JPEGInfo", SetLastError=true)]
    public static extern bool NSettings_get_JPEGInfo();

    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_JPEGInfo", SetLastError=true)]
    public static extern void NSettings_put_JPEGInfo(  bool inVal);



    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_LogAsserts", SetLastError=true)]
    public static extern bool NSettings_get_LogAsserts();

    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_LogAsserts", SetLastError=true)]
    public static extern void NSettings_put_LogAsserts(  bool inVal);



    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_VetJPEGs", SetLastError=true)]
    public static extern bool NSettings_get_VetJPEGs();

    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_VetJPEGs", SetLastError=true)]
    public static extern void NSettings_put_VetJPEGs(  bool inVal);



    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_ReduceDepth", SetLastError=true)]
    public static extern bool NSettings_get_ReduceDepth();

    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_ReduceDepth", SetLastError=true)]
    public static extern void NSettings_put_ReduceDepth(  bool inVal);



    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_GDIPlusImport", SetLastError=true)]
    public static extern bool NSettings_get_GDIPlusImport();

    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_GDIPlusImport", SetLastError=true)]
    public static extern void NSettings_put_GDIPlusImport(  bool inVal);



    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_PSPDFImport", SetLastError=true)]
    public static extern bool NSettings_get_PSPDFImport();

    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_PSPDFImport", SetLastError=true)]
    public static extern void NSettings_put_PSPDFImport(  bool inVal);



    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_PSPDFInfo", SetLastError=true)]
    public static extern bool NSettings_get_PSPDFInfo();

    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_PSPDFInfo", SetLastError=true)]
    public static extern void NSettings_put_PSPDFInfo(  bool inVal);


    
    /// <summary>
    /// Read-only bool with no put declared, so managed code can only query this state.
    /// </summary>
    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_GhostscriptOK", SetLastError=true)]
    public static extern bool NSettings_get_GhostscriptOK();



    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_APSPDFImport", SetLastError=true)]
    public static extern bool NSettings_get_APSPDFImport();

    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_APSPDFImport", SetLastError=true)]
    public static extern void NSettings_put_APSPDFImport(  bool inVal);


    
    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_TXTImport", SetLastError=true)]
    public static extern bool NSettings_get_TXTImport();

    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_TXTImport", SetLastError=true)]
    public static extern void NSettings_put_TXTImport(  bool inVal);



    /// <summary>
    /// Last int pair in the class, read by value like the other int getters.
    /// </summary>
    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_get_MaxTxtFile", SetLastError=true)]
    public static extern int NSettings_get_MaxTxtFile();

    /// <summary>
    /// The int is passed as is, so a caller setting 0 or a negative value gets exactly that in
    /// native code.
    /// </summary>
    [DllImport("ImageGlue6CE.dll", CharSet=CharSet.Unicode, EntryPoint="NSettings_put_MaxTxtFile", SetLastError=true)]
    public static extern void NSettings_put_MaxTxtFile(  int inVal);


    }

}
