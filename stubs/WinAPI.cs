// Stand-in for the Win32 and Windows CE system libraries (gdi32, user32, kernel32, msimg32,
// coredll) that LandaDex.WinAPI binds to. They cannot be loaded on this host, so these managed
// members do what Win32Kernel and HiResTimer need: GradientFill fills for real through
// Graphics.FromHdc, the performance counter answers from Stopwatch, and the other calls only
// let their callers run (no renderer is rebuilt).
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace LandaDex
{
    public static class WinAPI
    {
        public struct TRIVERTEX
        {
            public int x;
            public int y;
            public ushort Red;
            public ushort Green;
            public ushort Blue;
            public ushort Alpha;

            public TRIVERTEX(int x, int y, Color color)
            {
                this.x = x;
                this.y = y;
                Red = (ushort)(color.R << 8);
                Green = (ushort)(color.G << 8);
                Blue = (ushort)(color.B << 8);
                Alpha = (ushort)(color.A << 8);
            }

            public Color ToColor()
            {
                return Color.FromArgb(Alpha >> 8, Red >> 8, Green >> 8, Blue >> 8);
            }
        }

        public struct GRADIENT_RECT
        {
            public uint UpperLeft;
            public uint LowerRight;

            public GRADIENT_RECT(uint upperLeft, uint lowerRight)
            {
                UpperLeft = upperLeft;
                LowerRight = lowerRight;
            }
        }

        public struct BLENDFUNCTION
        {
            public byte BlendOp;
            public byte BlendFlags;
            public byte SourceConstantAlpha;
            public byte AlphaFormat;
        }

        /// <summary>GRADIENT_FILL_RECT_H is 0, GRADIENT_FILL_RECT_V is 1.</summary>
        private static bool FillGradient(IntPtr hdc, TRIVERTEX[] pVertex, GRADIENT_RECT[] pMesh, uint dwNumMesh, uint dwMode)
        {
            using (Graphics g = Graphics.FromHdc(hdc))
            {
                for (int i = 0; i < dwNumMesh; i++)
                {
                    TRIVERTEX a = pVertex[pMesh[i].UpperLeft];
                    TRIVERTEX b = pVertex[pMesh[i].LowerRight];
                    Rectangle rc = Rectangle.FromLTRB(a.x, a.y, b.x, b.y);
                    if (rc.Width <= 0 || rc.Height <= 0)
                    {
                        continue;
                    }
                    // Any mode other than 0 fills a vertical gradient between the two corner
                    // vertices, while Win32 GradientFill takes mode 2 as triangles.
                    LinearGradientMode mode = dwMode == 0 ? LinearGradientMode.Horizontal : LinearGradientMode.Vertical;
                    using (LinearGradientBrush brush = new LinearGradientBrush(rc, a.ToColor(), b.ToColor(), mode))
                    {
                        g.FillRectangle(brush, rc);
                    }
                }
            }
            return true;
        }

        private static readonly Stopwatch m_Clock = Stopwatch.StartNew();

        public static class Win32
        {
            public static IntPtr GetForegroundWindow() { return IntPtr.Zero; }
            /// <summary>
            /// Draws nothing and returns false, where Win32 AlphaBlend copies the source bitmap
            /// onto the destination with blending.
            /// </summary>
            public static bool AlphaBlend(IntPtr hdcDest, int nXOriginDest, int nYOriginDest, int nWidthDest, int nHeightDest, IntPtr hdcSrc, int nXOriginSrc, int nYOriginSrc, int nWidthSrc, int nHeightSrc, BLENDFUNCTION blendFunction) { return false; }
            public static bool GradientFill(IntPtr hdc, TRIVERTEX[] pVertex, uint dwNumVertex, GRADIENT_RECT[] pMesh, uint dwNumMesh, uint dwMode) { return FillGradient(hdc, pVertex, pMesh, dwNumMesh, dwMode); }
            /// <summary>
            /// Draws nothing and returns false, unlike Win32 RoundRect, which draws a rounded
            /// rectangle.
            /// </summary>
            public static bool RoundRect(IntPtr hdc, int nLeftRect, int nTopRect, int nRightRect, int nBottomRect, int nWidth, int nHeight) { return false; }
            public static bool DrawFocusRect(IntPtr hdc, ref Rectangle lprc) { return false; }
            /// <summary>
            /// Gives IntPtr.Zero for any argument, where Win32 CreateFontIndirect returns a new
            /// font handle.
            /// </summary>
            public static IntPtr CreateFontIndirect(IntPtr lplf) { return IntPtr.Zero; }
            /// <summary>
            /// Draws no text and returns false, unlike Win32 ExtTextOut.
            /// </summary>
            public static bool ExtTextOut(IntPtr hdc, int X, int Y, uint fuOptions, ref Rectangle lprc, string lpString, uint cbCount, int[] lpDx) { return false; }
            public static int SetTextColor(IntPtr hdc, int crColor) { return 0; }
            public static int SetBkColor(IntPtr hdc, int crColor) { return 0; }
            public static int SetBkMode(IntPtr hdc, int iBkMode) { return 0; }
            public static bool DeleteObject(IntPtr hObject) { return true; }
            public static IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj) { return IntPtr.Zero; }
            /// <summary>
            /// The flags are ignored, so memory asked for with LMEM_ZEROINIT is not zeroed here as
            /// Win32 LocalAlloc would do.
            /// </summary>
            public static IntPtr LocalAlloc(int flags, int size) { return System.Runtime.InteropServices.Marshal.AllocHGlobal(size); }
            public static IntPtr LocalFree(IntPtr p) { System.Runtime.InteropServices.Marshal.FreeHGlobal(p); return IntPtr.Zero; }
            public static int SendMessage(IntPtr hWnd, uint Msg, uint wParam, uint lParam) { return 0; }
            public static IntPtr GetWindow(IntPtr hWnd, uint uCmd) { return IntPtr.Zero; }
            public static IntPtr GetCapture() { return IntPtr.Zero; }
            public static bool QueryPerformanceFrequency(out long lpFrequency) { lpFrequency = Stopwatch.Frequency; return true; }
            public static bool QueryPerformanceCounter(out long lpPerformanceCount) { lpPerformanceCount = m_Clock.ElapsedTicks; return true; }
        }

        public static class CE
        {
            public static IntPtr GetForegroundWindow() { return Win32.GetForegroundWindow(); }
            public static bool AlphaBlend(IntPtr hdcDest, int nXOriginDest, int nYOriginDest, int nWidthDest, int nHeightDest, IntPtr hdcSrc, int nXOriginSrc, int nYOriginSrc, int nWidthSrc, int nHeightSrc, BLENDFUNCTION blendFunction) { return false; }
            public static bool GradientFill(IntPtr hdc, TRIVERTEX[] pVertex, uint dwNumVertex, GRADIENT_RECT[] pMesh, uint dwNumMesh, uint dwMode) { return FillGradient(hdc, pVertex, pMesh, dwNumMesh, dwMode); }
            public static bool RoundRect(IntPtr hdc, int nLeftRect, int nTopRect, int nRightRect, int nBottomRect, int nWidth, int nHeight) { return false; }
            public static bool DrawFocusRect(IntPtr hdc, ref Rectangle lprc) { return false; }
            public static IntPtr CreateFontIndirect(IntPtr lplf) { return IntPtr.Zero; }
            public static bool ExtTextOut(IntPtr hdc, int X, int Y, uint fuOptions, ref Rectangle lprc, string lpString, uint cbCount, int[] lpDx) { return false; }
            public static int SetTextColor(IntPtr hdc, Color crColor) { return 0; }
            public static int SetBkColor(IntPtr hdc, Color crColor) { return 0; }
            public static int SetBkMode(IntPtr hdc, int iBkMode) { return 0; }
            public static bool DeleteObject(IntPtr hObject) { return true; }
            public static IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj) { return IntPtr.Zero; }
            public static IntPtr LocalAlloc(int flags, int size) { return Win32.LocalAlloc(flags, size); }
            public static IntPtr LocalFree(IntPtr p) { return Win32.LocalFree(p); }
            public static int SendMessage(IntPtr hWnd, uint Msg, uint wParam, uint lParam) { return 0; }
            public static IntPtr GetWindow(IntPtr hWnd, uint uCmd) { return IntPtr.Zero; }
            public static IntPtr GetCapture() { return IntPtr.Zero; }
            public static bool QueryPerformanceFrequency(out long lpFrequency) { return Win32.QueryPerformanceFrequency(out lpFrequency); }
            public static bool QueryPerformanceCounter(out long lpPerformanceCount) { return Win32.QueryPerformanceCounter(out lpPerformanceCount); }
        }

        public static class LogFont
        {
            /// <summary>The font description that DrawRotatedText hands to CreateFontIndirect.</summary>
            public class LOGFONT
            {
                public int lfHeight;
                public int lfEscapement;
                public int lfOrientation;
                public int lfWeight;
                public string lfFaceName;

                public LOGFONT(Font aFont, int aAngle)
                {
                    lfHeight = -(int)Math.Round(aFont.SizeInPoints);
                    lfEscapement = aAngle * 10;
                    lfOrientation = aAngle * 10;
                    lfWeight = aFont.Bold ? 700 : 400;
                    lfFaceName = aFont.Name;
                }

                public IntPtr GetHFont()
                {
                    return Win32.CreateFontIndirect(IntPtr.Zero);
                }
            }
        }
    }
}
