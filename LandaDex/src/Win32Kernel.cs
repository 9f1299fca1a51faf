/*
 * Wraps GDI, window and memory calls so callers need not know whether they run on the desktop
 * framework or on Windows CE. Each wrapper asks FullFramework on every call and forwards to the
 * matching binding in WinAPI.Win32 or WinAPI.CE, converting arguments where the two differ. On top
 * of these it draws solid-plus-gradient bands, rectangle gradients and text at an angle. Each
 * drawing routine takes a device context from a Graphics object and hands it back before
 * returning.
 */
using System;
using System.Drawing;


namespace LandaDex
{
    /// <summary>
    /// Wrappers for Win32 and Windows CE API functions.
    /// </summary>
    public static class Win32Kernel
    {
        public static IntPtr GetForegroundWindow()
        {
            if (FullFramework())
            {
                return WinAPI.Win32.GetForegroundWindow();
            }
            else
            {
                return WinAPI.CE.GetForegroundWindow();
            }
        }

        /// <summary>
        /// Any platform ID other than WinCE takes the Win32 branch.
        /// </summary>
        public static bool FullFramework()
        {
            return (System.Environment.OSVersion.Platform != PlatformID.WinCE);
        }

        public static string GetDeviceWorkingDirectory()
        {
            if (FullFramework())
            {
                return System.IO.Directory.GetCurrentDirectory();
            }
            else
            {
                // .Net CF fix
                string s = System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
                // A module path such as \Program Files\Dex\Dex.exe gives \Program Files\Dex.
                return System.IO.Path.GetDirectoryName(s);
            }
        }

        // support functions
        public static bool AlphaBlend(IntPtr hdcDest, int nXOriginDest, int nYOriginDest, int nWidthDest,
            int nHeightDest, IntPtr hdcSrc, int nXOriginSrc, int nYOriginSrc, int nWidthSrc, int nHeightSrc, WinAPI.BLENDFUNCTION blendFunction)
        {
            if (FullFramework())
            {
                return WinAPI.Win32.AlphaBlend(hdcDest, nXOriginDest, nYOriginDest, nWidthDest, nHeightDest, hdcSrc, nXOriginSrc, nYOriginSrc, nWidthSrc, nHeightSrc, blendFunction);
            }
            else
            {
                return WinAPI.CE.AlphaBlend(hdcDest, nXOriginDest, nYOriginDest, nWidthDest, nHeightDest, hdcSrc, nXOriginSrc, nYOriginSrc, nWidthSrc, nHeightSrc, blendFunction);
            }
        }


        /// <summary>
        /// Returns the folder part of a path, for example C:\Data\a.cfg gives C:\Data. Null or
        /// empty input, or a path for which FileInfo yields no directory, gives an empty string, so
        /// callers never receive null.
        /// </summary>
        public static string PathFromFilepath(string aFilepath)
        {
            if (!string.IsNullOrEmpty(aFilepath))
            {
                System.IO.FileInfo aConfig = new System.IO.FileInfo(aFilepath);
                string sPath = aConfig.DirectoryName;

                if (string.IsNullOrEmpty(sPath))
                {
                    return string.Empty;
                }
                else
                {
                    return sPath;
                }
            }
            else
            {
                return string.Empty;
            }
        }

        public static bool GradientFill(IntPtr hdc, WinAPI.TRIVERTEX[] pVertex, uint dwNumVertex, WinAPI.GRADIENT_RECT[] pMesh, uint dwNumMesh, uint dwMode)
        {
            if (FullFramework())
            {
                return WinAPI.Win32.GradientFill(hdc, pVertex, dwNumVertex, pMesh, dwNumMesh, dwMode);
            }
            else
            {
                return WinAPI.CE.GradientFill(hdc, pVertex, dwNumVertex, pMesh, dwNumMesh, dwMode);
            }
        }

        public static bool RoundRect(IntPtr hdc, int nLeftRect, int nTopRect,
          int nRightRect, int nBottomRect, int nWidth, int nHeight)
        {
            if (FullFramework())
            {
                return WinAPI.Win32.RoundRect(hdc, nLeftRect, nTopRect, nRightRect, nBottomRect, nWidth, nHeight);
            }
            else
            {
                return WinAPI.CE.RoundRect(hdc, nLeftRect, nTopRect, nRightRect, nBottomRect, nWidth, nHeight);
            }
        }

        /// <summary>
        /// Converts the rectangle to corner coordinates: X=10, Y=20, Width=30, Height=40 becomes
        /// left 10, top 20, right 40, bottom 60.
        /// </summary>
        public static bool RoundRect(IntPtr hdc, System.Drawing.Rectangle aRect, int nWidth, int nHeight)
        {
            if (FullFramework())
            {
                return WinAPI.Win32.RoundRect(hdc, aRect.X, aRect.Y, aRect.Right, aRect.Bottom, nWidth, nHeight);
            }
            else
            {
                return WinAPI.CE.RoundRect(hdc, aRect.X, aRect.Y, aRect.Right, aRect.Bottom, nWidth, nHeight);
            }
        }

        public static bool DrawFocusRect(IntPtr hdc, ref Rectangle aRect)
        {
            if (FullFramework())
            {
                return WinAPI.Win32.DrawFocusRect(hdc, ref aRect);
            }
            else
            {
                return WinAPI.CE.DrawFocusRect(hdc, ref aRect);
            }
        }

        /// <summary>
        /// Paints a band along one axis as a solid start margin, a gradient middle and a solid end
        /// margin. aButtonState swaps the two colors, so the whole band, margins included, is
        /// reversed. Example, left to right, width 100, start offset 10, end offset 5: the start
        /// strip covers x 0 to 10, the gradient x 10 to 95, and the end strip x 95 to 100.
        /// </summary>
        public static void DrawGradient(System.Drawing.Graphics aGr, System.Drawing.Rectangle aRect, EasyGradientFill.FillDirection aFillDirection, int aGradientOffsetStart, int aGradientOffsetEnd, System.Drawing.Color aStartColor, System.Drawing.Color aEndColor, bool aButtonState)
        {
            // A margin of 0 pixels is not filled; the gradient rectangle begins at the offset.
            if (aGradientOffsetStart > 0)
            {
                if (aFillDirection == EasyGradientFill.FillDirection.LeftToRight)
                {
                    using (SolidBrush brush = new SolidBrush((aButtonState ? aEndColor : aStartColor)))
                        aGr.FillRectangle(brush, 0, 0, aGradientOffsetStart, aRect.Height);
                }
                else
                {
                    using (SolidBrush brush = new SolidBrush((aButtonState ? aEndColor : aStartColor)))
                        aGr.FillRectangle(brush, 0, 0, aRect.Width, aGradientOffsetStart);
                }
            }
            // The offset replaces aRect.X or aRect.Y rather than being added to it, and the margin
            // strips are drawn from coordinate 0. The three parts therefore line up when aRect
            // starts at the origin.
            Rectangle aGradientRect = aRect;
            if (aFillDirection == EasyGradientFill.FillDirection.LeftToRight)
            {
                aGradientRect.X = aGradientOffsetStart;
                aGradientRect.Width = aGradientRect.Width - aGradientOffsetStart - aGradientOffsetEnd;
            }
            else
            {
                aGradientRect.Y = aGradientOffsetStart;
                aGradientRect.Height = aGradientRect.Height - aGradientOffsetStart - aGradientOffsetEnd;
            }
            // Fill takes and releases the device context itself, so the surrounding GDI+
            // FillRectangle calls on aGr are not blocked by a held HDC.
            EasyGradientFill.Fill(aGr, aGradientRect, (aButtonState ? aEndColor : aStartColor), (aButtonState ? aStartColor : aEndColor), aFillDirection);
            if (aGradientOffsetEnd > 0)
            {
                if (aFillDirection == EasyGradientFill.FillDirection.LeftToRight)
                {
                    // The end strip begins where the gradient ends, at its X plus Width.
                    using (SolidBrush brush = new SolidBrush((aButtonState ? aStartColor : aEndColor)))
                        aGr.FillRectangle(brush, aGradientRect.X + aGradientRect.Width, 0, aGradientOffsetEnd, aGradientRect.Height);
                }
                else
                {
                    using (SolidBrush brush = new SolidBrush((aButtonState ? aStartColor : aEndColor)))
                        aGr.FillRectangle(brush, 0, aGradientRect.Y + aGradientRect.Height, aGradientRect.Width, aGradientOffsetEnd);
                }
            }
        }



        public sealed class EasyGradientFill
        {
            /// <summary>
            /// The values equal the GDI modes GRADIENT_FILL_RECT_H (0) and GRADIENT_FILL_RECT_V
            /// (1), so Fill passes fillDir on as the mode by a plain cast.
            /// </summary>
            public enum FillDirection
            {
                LeftToRight = 0,
                TopToBottom = 1
            }


            /// <summary>
            /// Fills a given rectangle with selected gradient colors and direction
            /// </summary>
            /// <param name="gr">Graphics object in which the gradient has to be drawn</param>
            /// <param name="rc">Rectangle that has to be filled</param>
            /// <param name="startColor">Starting color that has to be used while filling the gradient</param>
            /// <param name="endColor">Ending color</param>
            /// <param name="fillDir">Enum value defining the direction in which the gradient has to be drawn</param>
            /// <returns>True if the method succeeds. Else false</returns>
            public static bool Fill(Graphics gr, Rectangle rc, Color startColor, Color endColor, FillDirection fillDir)
            {
                bool bRes = true;

                // Equal colors skip the native call and paint with a solid brush, leaving the
                // result true.
                if (startColor != endColor)
                {
                    WinAPI.TRIVERTEX[] tVertexs = new WinAPI.TRIVERTEX[2];
                    // The two vertices carry the upper-left and lower-right corners with their
                    // colors; GRADIENT_RECT(0, 1) refers to them by index.
                    tVertexs[0] = new WinAPI.TRIVERTEX(rc.X, rc.Y, startColor);
                    tVertexs[1] = new WinAPI.TRIVERTEX(rc.Right, rc.Bottom, endColor);
                    WinAPI.GRADIENT_RECT[] tRect = new WinAPI.GRADIENT_RECT[1];
                    tRect[0] = new WinAPI.GRADIENT_RECT(0, 1);
                    // While the HDC is taken the Graphics object cannot be drawn on, so it is
                    // released right after the native call, whatever its result.
                    IntPtr hdc = gr.GetHdc();

                    if (Win32Kernel.FullFramework())
                    {
                        bRes = WinAPI.Win32.GradientFill(hdc, tVertexs, (uint)tVertexs.Length, tRect, (uint)tRect.Length, (uint)fillDir);
                    }
                    else
                    {
                        bRes = WinAPI.CE.GradientFill(hdc, tVertexs, (uint)tVertexs.Length, tRect, (uint)tRect.Length, (uint)fillDir);
                    }

                    gr.ReleaseHdc(hdc);
                }
                else
                {
                    SolidBrush solidBrush = new SolidBrush(startColor);
                    gr.FillRectangle(solidBrush, rc);
                    solidBrush.Dispose();
                }
                return bRes;
            }
        }


        public static IntPtr CreateFontIndirect(IntPtr lplf)
        {
            if (FullFramework())
            {
                return WinAPI.Win32.CreateFontIndirect(lplf);
            }
            else
            {
                return WinAPI.CE.CreateFontIndirect(lplf);
            }
        }

        public static bool ExtTextOut(IntPtr hdc, int X, int Y, uint fuOptions,
       ref System.Drawing.Rectangle lprc, string lpString, uint cbCount, int[] lpDx)
        {
            if (FullFramework())
            {
                return WinAPI.Win32.ExtTextOut(hdc, X, Y, fuOptions, ref lprc, lpString, cbCount, lpDx);
            }
            else
            {
                return WinAPI.CE.ExtTextOut(hdc, X, Y, fuOptions, ref lprc, lpString, cbCount, lpDx);
            }
        }

        /// <summary>
        /// The desktop binding takes a COLORREF laid out as 0x00BBGGRR, so R=0x12, G=0x34, B=0x56
        /// becomes 0x00563412 and alpha is dropped. The CE binding receives the Color as it is.
        /// </summary>
        public static int SetTextColor(IntPtr hdc, Color crColor)
        {
            if (FullFramework())
            {
                int intcrColor = (((int)crColor.B) << 16) + (((int)crColor.G) << 8) + crColor.R;
                return WinAPI.Win32.SetTextColor(hdc, intcrColor);
            }
            else
            {
                return WinAPI.CE.SetTextColor(hdc, crColor);
            }
        }

        /// <summary>
        /// Sets the current background color to the specified color value
        /// </summary>
        public static int SetBkColor(IntPtr hdc, Color crColor)
        {
            if (FullFramework())
            {
                // Same 0x00BBGGRR packing as SetTextColor.
                int intcrColor = (((int)crColor.B) << 16) + (((int)crColor.G) << 8) + crColor.R;
                return WinAPI.Win32.SetBkColor(hdc, intcrColor);
            }
            else
            {
                return WinAPI.CE.SetBkColor(hdc, crColor);
            }
        }

        /// <summary>
        /// Sets the background mix mode of the specified device context. The background mix mode is used with text,
        /// hatched brushes, pens that are not solid lines, and lines drawn using the LineTo function.
        /// </summary>
        public static int SetBkMode(IntPtr hDC, int nMode)
        {
            if (FullFramework())
            {
                return WinAPI.Win32.SetBkMode(hDC, nMode);
            }
            else
            {
                return WinAPI.CE.SetBkMode(hDC, nMode);
            }
        }


        /// <summary>
        /// Meant for objects no longer selected into a device context, as in DrawRotatedText, which
        /// reselects the previous font before deleting its own.
        /// </summary>
        public static bool DeleteObject(IntPtr hObject)
        {
            if (FullFramework())
            {
                return WinAPI.Win32.DeleteObject(hObject);
            }
            else
            {
                return WinAPI.CE.DeleteObject(hObject);
            }
        }


        /// <summary>
        /// Returns the object previously selected, which callers keep so they can restore it.
        /// </summary>
        public static IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj)
        {
            if (FullFramework())
            {
                return WinAPI.Win32.SelectObject(hdc, hgdiobj);
            }
            else
            {
                return WinAPI.CE.SelectObject(hdc, hgdiobj);
            }
        }


        public static IntPtr LocalAlloc(int flags, int size)
        {
            if (FullFramework())
            {
                return WinAPI.Win32.LocalAlloc(flags, size);
            }
            else
            {
                return WinAPI.CE.LocalAlloc(flags, size);
            }
        }

        /// <summary>
        /// The native result is discarded.
        /// </summary>
        public static void LocalFree(IntPtr p)
        {
            if (FullFramework())
            {
                WinAPI.Win32.LocalFree(p);
            }
            else
            {
                WinAPI.CE.LocalFree(p);
            }
        }

        // messages
        public static int SendMessage(IntPtr hWnd, uint Message, uint wParam, uint lParam)
        {
            if (FullFramework())
            {
                return WinAPI.Win32.SendMessage(hWnd, Message, wParam, lParam);
            }
            else
            {
                return WinAPI.CE.SendMessage(hWnd, Message, wParam, lParam);
            }
        }

        /// <summary>
        /// InputModeEditor calls this with GW_CHILD (5) to reach the first child of the window that
        /// holds capture.
        /// </summary>
        public static IntPtr GetWindow(IntPtr hWnd, uint aCmd)
        {
            if (FullFramework())
            {
                return WinAPI.Win32.GetWindow(hWnd, aCmd);
            }
            else
            {
                return WinAPI.CE.GetWindow(hWnd, aCmd);
            }
        }

        /// <summary>
        /// InputModeEditor reads the capture window right after setting Capture on a control, then
        /// clears Capture again.
        /// </summary>
        public static IntPtr GetCapture()
        {
            if (FullFramework())
            {
                return WinAPI.Win32.GetCapture();
            }
            else
            {
                return WinAPI.CE.GetCapture();
            }
        }

        /// <summary>
        /// The font handle is built from aFont with the requested angle; when none is produced,
        /// nothing is drawn.
        /// </summary>
        public static void DrawRotatedText(System.Drawing.Graphics aGraphics, string aText, System.Drawing.Font aFont, Color aTextColor, System.Drawing.Rectangle aRect, int aAngle)
        {
            WinAPI.LogFont.LOGFONT aLF = new WinAPI.LogFont.LOGFONT(aFont, aAngle);
            IntPtr hFont = aLF.GetHFont();



            if (hFont != System.IntPtr.Zero)
            {
                IntPtr dc = aGraphics.GetHdc();
                // The previous font is kept so it can be reselected before the new one is deleted.
                IntPtr dcOrg = SelectObject(dc, hFont);
                // Mode 1 is TRANSPARENT, so the background behind the glyphs is left unpainted;
                // the old mode is kept for restoring.
                int oldBkMmode = SetBkMode(dc, 1);
                SetTextColor(dc, aTextColor);
                System.Drawing.Rectangle rect = new System.Drawing.Rectangle(aRect.X, aRect.Y, aRect.Width, aRect.Height);
                // With options 0 the rectangle neither clips nor fills, so the text starts at its
                // top-left and may extend past it. The character count is the string's length.
                ExtTextOut(dc, rect.Left, rect.Top, 0u, ref rect, aText, (uint)aText.Length, null);

                // Settings are restored in reverse order, and the font is deleted only after it is
                // deselected. The text color set above stays on the device context.
                SetBkMode(dc, oldBkMmode);
                SelectObject(dc, dcOrg);
                DeleteObject(hFont);

                aGraphics.ReleaseHdc(dc);
            }
        }
    }
}
