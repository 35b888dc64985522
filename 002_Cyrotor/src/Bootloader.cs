/*
 * Game-specific startup that turns on vsync, shrinks a screen-sized window so that its frame fits
 * on the display, and patches the zip code page before handing off to the framework's startup
 * coroutine.
 */
using Cyrotor;
using Cyrotor.Interop;
using Cyrotor.Unity.Framework;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections;
using System.Threading;
using UnityEngine;

public class Bootloader : Cyrotor.Unity.Framework.Bootloader
{
  public Bootloader()
  {
  }

  protected void Awake()
  {
    QualitySettings.vSyncCount = 1;
  }

  protected override void AdjustWindowRect(ref int width, ref int height)
  {
    // Only a request exactly matching the current screen resolution is changed; any other size
    // passes through untouched.
    if (width != Screen.currentResolution.width || height != Screen.currentResolution.height)
    {
      return;
    }
    string text = Environment.CommandLine.ToLowerInvariant();
    // Unity's -popupwindow option gives a borderless window, so there is no frame to make room
    // for.
    if (text.Contains("-popupwindow"))
    {
      return;
    }
    User32.RECT rect = new User32.RECT();
    rect.left = 0;
    rect.top = 0;
    rect.right = width;
    rect.bottom = height;
    // The window is found by its title, which is the application name; if no window is found, the
    // size stays as requested.
    IntPtr intPtr = User32.FindWindow(null, Cyrotor.Unity.Framework.Application.Name);
    if (intPtr != IntPtr.Zero)
    {
      User32.WindowStyles windowStyles = (User32.WindowStyles)0;
      windowStyles |= User32.WindowStyles.WS_CAPTION;
      windowStyles |= User32.WindowStyles.WS_SYSMENU;
      windowStyles |= User32.WindowStyles.WS_MINIMIZEBOX;
      windowStyles |= User32.WindowStyles.WS_MAXIMIZEBOX;
      windowStyles |= User32.WindowStyles.WS_THICKFRAME;
      windowStyles |= User32.WindowStyles.WS_VISIBLE;
      if (User32.AdjustWindowRect(ref rect, windowStyles, false))
      {
        // AdjustWindowRect grows the rect by the frame, so the frame size is subtracted from the
        // client size. For example, a width of 1920 widened to left -8, right 1928 gives 1936 -
        // 1920 = 16, so the width becomes 1904.
        width -= rect.right - rect.left - width;
        height -= rect.bottom - rect.top - height;
        string message = "[Bootloader] Adjusting window size to " + width + "x" + height + ".";
        Cyrotor.Diagnostics.Log(message);
      }
    }
  }

  protected override IEnumerator Start()
  {
    int oemCodePage = Thread.CurrentThread.CurrentCulture.TextInfo.OEMCodePage;
    Debug.Log(string.Format("Default codepage number is {0}.", oemCodePage));
    // When the culture reports OEM code page 1, SharpZipLib's default code page is set to 850
    // before any zip work starts.
    if (oemCodePage == 1)
    {
      Debug.LogWarning(string.Format("Default codepage number was {0} for current thread, zip constant changed to 850.", oemCodePage));
      ZipConstants.DefaultCodePage = 850;
    }
    // The base startup runs only after the code page fix, as a nested coroutine.
    yield return StartCoroutine(base.Start());
  }
}
