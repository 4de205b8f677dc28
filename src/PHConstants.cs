/*
 * Holds the Win32 imports and the struct used to exchange strings with the host window.
 * SendMessage passes COPYDATASTRUCT by reference, and its lpData is marshalled as an ANSI string
 * pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace PH_FireTV
{
  class PHConstants
  {
    [DllImport("User32.dll")]
    public static extern Int32 SendMessage(int hwnd, int msg, int wParam, ref COPYDATASTRUCT lParam);

    [DllImport("Kernel32.dll")]
    public static extern void RtlMoveMemory(ref Int32 dest, Int32 src, Int32 size);

    [DllImport("Kernel32.dll")]
    public static extern void RtlMoveMemory(ref string dest, Int32 src, Int32 size);

    [DllImport("User32.dll")]
    public static extern int MessageBox(int h, string m, string c, int type);

    public struct COPYDATASTRUCT
    {
      public Int32 dwData;
      /// <summary>
      /// phfiretv fills this with the string length in characters.
      /// </summary>
      public Int32 cbData;
      [MarshalAs(UnmanagedType.LPStr)]
      public string lpData;
    }

    // Message Box Constants
    public enum MessageBoxResult : uint
    {
      /// <summary>
      /// The enum is typed as uint while MessageBox returns int, so a result must be cast before it
      /// is compared.
      /// </summary>
      Ok = 0x01,
      Cancel = 0x02,
      Abort = 0x03,
      Retry = 0x04,
      Ignore = 0x05,
      Yes = 0x06,
      No = 0x07,
      Close = 0x08,
      Help = 0x09,
      TryAgain = 0x0A,
      Continue = 0x0B,
      Timeout = 0x7D00
    }
  }
}
