/*
 * Detects a second running copy through a named mutex and, if asked, brings the first copy's
 * window forward. The first copy stores its main window handle with MMFData.SetMMFData under the
 * base name, and a later copy's CheckCurrent reads it back with GetMMFData. The mutex name adds
 * the suffix and "_Mutex", while the shared memory uses the base name alone, so both must be given
 * the same base name.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Threading;

namespace ControlLibrary
{
    /// <summary>
    /// 二重起動の防止(名前付きミューテックス)
    /// </summary>
    public class CurrentApp
    {
        private Mutex _mutex;
        private const int SW_RESTORE = 9;

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// 最初のインスタンスなら true。既に動いていれば、activate の時はそのウインドウを前面にして false
        /// </summary>
        /// <param name="name">MMFData と同じ名前(ミューテックスには "_Mutex" を付けて、共有メモリと名前を分ける)</param>
        /// <param name="suffix">名前に付け足す識別子</param>
        public bool CheckCurrent(string name, string suffix, bool activate)
        {
            // Requesting initial ownership means the first instance holds the mutex until Close,
            // which must run on this same thread because only the owning thread can release a
            // mutex.
            _mutex = new Mutex(true, name + suffix + "_Mutex", out bool createdNew);
            if (createdNew) return true;

            _mutex.Dispose();
            _mutex = null;
            if (activate)
            {
                IntPtr hwnd = MMFData.GetMMFData(name);
                if (hwnd != IntPtr.Zero)
                {
                    ShowWindow(hwnd, SW_RESTORE);
                    SetForegroundWindow(hwnd);
                }
            }
            return false;
        }

        public void Close()
        {
            if (_mutex == null) return;
            _mutex.ReleaseMutex();
            _mutex.Dispose();
            _mutex = null;
        }
    }

    /// <summary>
    /// メインウインドウのハンドルを名前付き共有メモリに置く
    /// </summary>
    public class MMFData
    {
        private MemoryMappedFile _mmf;

        public void SetMMFData(string name, IntPtr hwnd)
        {
            // Created once and held in _mmf, because named memory disappears when its last handle
            // closes; the 8 bytes hold the handle as a 64-bit value at offset 0.
            _mmf ??= MemoryMappedFile.CreateOrOpen(name, sizeof(long));
            using var view = _mmf.CreateViewAccessor();
            view.Write(0, hwnd.ToInt64());
        }

        /// <summary>
        /// 他のインスタンスが置いたハンドル。無ければ IntPtr.Zero
        /// </summary>
        internal static IntPtr GetMMFData(string name)
        {
            try
            {
                // OpenExisting throws FileNotFoundException, which is an IOException, when no
                // instance has published a handle, so the result is then IntPtr.Zero.
                using var mmf = MemoryMappedFile.OpenExisting(name);
                using var view = mmf.CreateViewAccessor();
                return new IntPtr(view.ReadInt64(0));
            }
            catch (IOException) { return IntPtr.Zero; }
        }

        public void Close()
        {
            _mmf?.Dispose();
            _mmf = null;
        }
    }
}
