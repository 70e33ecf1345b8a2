/*
 * Creates a Windows shortcut file through the late-bound WScript.Shell COM object, filling in the
 * target, arguments, description, working folder, icon and window style from a Param.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace ControlLibrary
{
    /// <summary>
    /// ショートカット(.lnk)の作成 (Windows シェルの WScript.Shell)
    /// </summary>
    public static class ShortCut
    {
        public class Param
        {
            public string description;
            public string targetPath;   // null ならこの実行ファイル
            public string arguments;
            public string iconpath;
            public int style;           // 1:通常 3:最大化 7:最小化
        }

        public static bool Create(string lnkPath, Param p)
        {
            Type type = Type.GetTypeFromProgID("WScript.Shell");
            // Returns false when the ProgID is not registered; failures after this point are not
            // caught and reach the caller.
            if (type == null) return false;
            dynamic shell = Activator.CreateInstance(type);
            try
            {
                // With no targetPath, the shortcut points at the running executable.
                string target = p.targetPath ?? Environment.ProcessPath ?? Process.GetCurrentProcess().MainModule.FileName;
                dynamic link = shell.CreateShortcut(lnkPath);
                link.TargetPath = target;
                link.Arguments = p.arguments ?? string.Empty;
                link.Description = p.description ?? string.Empty;
                link.WorkingDirectory = Path.GetDirectoryName(target) ?? string.Empty;
                // Without an icon path, the first icon in the target file is used.
                link.IconLocation = string.IsNullOrEmpty(p.iconpath) ? target + ",0" : p.iconpath;
                // A style of 0 or below becomes 1.
                link.WindowStyle = 0 < p.style ? p.style : 1;
                link.Save();
                return true;
            }
            finally
            {
                // Runs even when a call above throws, so the shell object is released on both
                // paths.
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(shell);
            }
        }
    }
}
