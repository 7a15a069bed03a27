/*
 * Checks an app ID and starts the native platform through a CAPI wrapper. CPPLogCallback fits
 * UnityLogDelegate's Cdecl signature and writes a native ANSI tag and message to the Unity log as
 * "tag: message".
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Oculus.Platform
{
    public class WindowsPlatform
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void UnityLogDelegate(IntPtr tag, IntPtr msg);

        private void CPPLogCallback(IntPtr tag, IntPtr message)
        {
            Debug.Log(string.Format("{0}: {1}", Marshal.PtrToStringAnsi(tag), Marshal.PtrToStringAnsi(message)));
        }

        public bool Initialize(string appId)
        {
            // An empty ID throws rather than returning false, so true comes back once the wrapper
            // call returns.
            if (string.IsNullOrEmpty(appId))
            {
                throw new UnityException("AppID must not be null or empty");
            }

            CAPI.ovr_UnityInitWrapperWindows(appId, IntPtr.Zero);
            return true;
        }
    }
}
