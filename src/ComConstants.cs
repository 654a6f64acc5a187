/*
 * MSHTML download-control bit flags, combinable with |, held in WebBrowserController.DlControl to
 * choose what a page load may fetch or run.
 */
using System;

namespace カブラウザもどき
{
    /// <summary>
    /// WebBrowserのダウンロード制御フラグ（MSHTMLのDLCTL値）
    /// </summary>
    [Flags]
    public enum ComConstants
    {
        DLCTL_DLIMAGES = 0x10,
        DLCTL_NO_SCRIPTS = 0x80,
        DLCTL_NO_JAVA = 0x100,
        DLCTL_NO_RUNACTIVEXCTLS = 0x200,
        DLCTL_NO_DLACTIVEXCTLS = 0x400
    }
}
