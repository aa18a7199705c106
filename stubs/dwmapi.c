/* Stand-in for Windows' dwmapi.dll, which Mono on Linux lacks: KyForm's screenshot mode asks it
 * for a window's frame bounds. Built to libdwmapi.so beside PlatformaSecici.exe. Non-zero means
 * "no answer", so KyForm keeps Form.Bounds. */
int DwmGetWindowAttribute(void *hwnd, int attr, void *value, int size)
{
    return 1;
}
