/*
 * Stand-in for user32.dll, the Windows window manager's library, under Mono: a plain stub that
 * only lets GameSuite_MouseDown run. It does not drag the window. Built as libuser32.so beside
 * PxGameSuite.exe, where Mono finds it for [DllImport("user32.dll")].
 */

/* Returns nonzero, as ReleaseCapture does when it succeeds. */
int ReleaseCapture(void)
{
    return 1;
}

/* Returns 0, as SendMessage does for WM_NCLBUTTONDOWN once the message is handled. */
int SendMessage(void *hWnd, int Msg, int wParam, int lParam)
{
    return 0;
}
