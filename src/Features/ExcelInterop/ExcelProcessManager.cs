/*
 * Remembers the process id behind each Excel Application it is given, found through the
 * application's main window handle, so those processes can be killed together later.
 * KillExcelProcesses skips any id whose lookup or kill throws, and afterwards forgets every id.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace WpfApp1.Features.ExcelInterop;

public class ExcelProcessManager
{
    private readonly List<int> excelProcessIds = [];

    [DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId")]
    private static extern int GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);

    public void Add(Application app) => excelProcessIds.Add(GetExcelProcessId(app));


    private int GetExcelProcessId(Application app)
    {
        // The returned thread id is discarded; only the process id from the out parameter is kept.
        _ = GetWindowThreadProcessId(new IntPtr(app.Hwnd), out var processId);

        return processId;
    }

    public void KillExcelProcesses()
    {
        foreach (var processId in excelProcessIds.ToList())
        {
            try
            {
                using var process = Process.GetProcessById(processId);
                if (!process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit();
                }
            }
            catch
            {
                continue;
            }
        }
        excelProcessIds.Clear();
    }
}
