/*
 * Open always throws, so callers in this build never receive a file path.
 */
using System;
using UnityEngine;

public static class WindowsQrFilePicker
{
    public static string Open()
    {
        throw new PlatformNotSupportedException("QR image import is available in the Windows game.");
    }
}
