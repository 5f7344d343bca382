using Discord;
using Protocols;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Interop2
{
    /// <summary>
    /// Wraps a single FreeType library handle and rasterises strings into column-major 8-bit
    /// buffers that are PixelSize rows high.
    /// </summary>
    public class FontRenderer
    {
        /// <summary>
        /// Declared but never used here.
        /// </summary>
        private const Int32 RENDERER_BORDER = 4;

        /// <summary>
        /// Matches FreeType's FT_LOAD_RENDER flag, which makes each load produce an anti-aliased
        /// bitmap in the glyph slot.
        /// </summary>
        private const Int32 FT_LOAD_RENDER = 4;

        /// <summary>
        /// The index into fonts is the font id that AddFace returns, and minOffsets and maxOffsets
        /// use the same index.
        /// </summary>
        List<FaceEntry> fonts = new List<FaceEntry>();
        List<int> fontEnuLength = new List<int>();

        /// <summary>
        /// The topmost pixel row found when measuring each font
        /// </summary>
        public List<uint> minOffsets = new List<uint>();

        /// <summary>
        /// The bottommost pixel row found when measuring each font
        /// </summary>
        public List<uint> maxOffsets = new List<uint>();

        private uint fontSize = 45;

        private IntPtr _ftLibrary; //The address to the FreeType Library


        //The following methods are used to bind functions from the freetype dll
        #region FreeType DLL import bindings
        [DllImport("freetype6.dll", CallingConvention = CallingConvention.Cdecl)] //Initializes the FreeType library, receiving a pointer to a FT_Library.
        internal static extern int FT_Init_FreeType(out IntPtr aLibrary);

        [DllImport("freetype6.dll", CallingConvention = CallingConvention.Cdecl)] //Destroys the FreeType library object.
        internal static extern int FT_Done_FreeType(IntPtr aLibrary);

        [DllImport("freetype6.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)] //This function calls FT_Open_Face to open a font by its pathname.
        internal static extern int FT_New_Face(IntPtr aLibrary, byte[] fontData, int size, out IntPtr aFace);

        [DllImport("freetype6.dll", CallingConvention = CallingConvention.Cdecl)] //This function opens a font either from a file or a memory block. 
        internal static extern int FT_New_Memory_Face(IntPtr aLibrary, IntPtr aData, long aDataSize, int aFaceIndex, out IntPtr aFace);

        [DllImport("freetype6.dll", CallingConvention = CallingConvention.Cdecl)] //A function used to set the pixel size of the bitmap. 
        internal static extern int FT_Set_Pixel_Sizes(IntPtr aFace, UInt32 pixelWidth, UInt32 pixelHeight);

        [DllImport("freetype6.dll", CallingConvention = CallingConvention.Cdecl)] //A function used to load a single glyph into the glyph slot of a face object.
        internal static extern int FT_Load_Glyph(IntPtr aFace, UInt32 aGlyph, Int32 loadFlags);

        [DllImport("freetype6.dll", CallingConvention = CallingConvention.Cdecl)] //A function used to load a single glyph into the glyph slot of a face object. 
        internal static extern int FT_Load_Char(IntPtr aFace, UInt32 charCode, Int32 loadFlags);

        [DllImport("freetype6.dll", CallingConvention = CallingConvention.Cdecl)] //Invokes the renderer module to convert the image found (set by FT_Load_Glyph). 
        internal static extern int FT_Render_Glyph(IntPtr aGlyphSlot, UInt32 aRenderMode);

        [DllImport("freetype6.dll", CallingConvention = CallingConvention.Cdecl)] //Returns a character index (glyph slot id) to the requested character code.
        internal static extern UInt32 FT_Get_Char_Index(IntPtr aFace, UInt32 charCode);
        #endregion

        /// <summary>
        /// FreeType returns 0 on success. Any positive code is logged and then either thrown or
        /// returned as false; negative values count as success.
        /// </summary>
        private static bool returnValueOKOrError(int value, string function, bool throwError = false)
        {
            if (value > 0)
            {
                Log.Write(String.Format("FreeType error : {0} in function {1}", value, function), Log.LogLevel.Error);

                if (throwError)
                    throw new Exception(String.Format("FreeType error : {0} in function {1}", value, function));
                else
                    return false;
            }
            else
                return true;
        }

        private void Initialize()
        {
            returnValueOKOrError(FT_Init_FreeType(out _ftLibrary), "FT_Init_FreeType", true);
        }

        /// <summary>
        /// Ctor
        /// </summary>
        public FontRenderer()
        {
            Initialize();
        }

        /// <summary>
        /// The font size used for the text rendering
        /// </summary>
        public uint PixelSize
        {
            get { return this.fontSize; }
            set
            {
                this.fontSize = value;
                // Faces already added take the new size, with their baseline and bounds.
                for (Int32 i = 0; i < fonts.Count; ++i)
                {
                    FaceEntry entry = fonts[i];
                    returnValueOKOrError(FT_Set_Pixel_Sizes(entry.face, 0, value), "FT_Set_Pixel_Sizes", false);
                    if (returnValueOKOrError(FT_Load_Char(entry.face, 65, FT_LOAD_RENDER), "FT_Load_Char A", false))
                        entry.lineHeight = ((FtFaceRecord)Marshal.PtrToStructure(entry.metricsPointer, typeof(FtFaceRecord))).bitmapInfo.rows + 1;
                    fonts[i] = entry;
                    minOffsets[i] = value;
                    maxOffsets[i] = 0;
                    SetFontBounds(i);
                }
            }
        }

        /// <summary>
        /// Adds a font to the renderer
        /// </summary>
        /// <param name="CFFData">
        /// The raw CFF font data
        /// </param>
        /// <param name="name">
        /// The name of the font
        /// </param>
        /// <returns>
        /// The font id
        /// </returns>
        public int AddFace(byte[] CFFData, string name)
        {
            // Stays -1 when the face cannot be opened, and SetFontBounds(-1) will then throw on
            // the list access.
            int resultFontIdx = 0;
            AddFace(CFFData, name, ref resultFontIdx);

            // Starting values for the bounds scan: min begins at the full height and max at 0, so
            // the first inked row replaces both.
            minOffsets.Add(PixelSize);
            maxOffsets.Add(0);

            // Render all the Basic Latin to calculate the height bounds
            SetFontBounds(resultFontIdx);

            return resultFontIdx;
        }

        private void AddFace(byte[] CFFData, string name, ref int FontIndex)
        {
            lock (this)
            {
                // The pin is never released in the code shown, because FreeType keeps reading the
                // memory face for as long as the face is alive.
                GCHandle dPinHandle = GCHandle.Alloc(CFFData, GCHandleType.Pinned);
                IntPtr nTypeFace;
                // Face index 0 means the first face in the font data.
                if (returnValueOKOrError(FT_New_Memory_Face(_ftLibrary, dPinHandle.AddrOfPinnedObject(), CFFData.Length, 0, out nTypeFace), "FT_New_Memory_Face " + name, false))
                {
                    // Width 0 tells FreeType to use the same value as the height.
                    returnValueOKOrError(FT_Set_Pixel_Sizes(nTypeFace, 0, PixelSize), "FT_Set_Pixel_Sizes " + name, false);

                    //Load Glyph for Font Sizing Values To Be Used Later
                    IntPtr nGlyphSlot = Marshal.ReadIntPtr(nTypeFace, 152);

                    // Renders 'A' (code 65) so its bitmap height gives the baseline used for every
                    // later string.
                    if (returnValueOKOrError(FT_Load_Char(nTypeFace, 65, FT_LOAD_RENDER), "FT_Load_Char A " + name, false))
                    {
                        FtFaceRecord nGlyph = (FtFaceRecord)Marshal.PtrToStructure(nGlyphSlot, typeof(FtFaceRecord));
                        FaceEntry newFont = new FaceEntry();
                        newFont.face = nTypeFace;
                        newFont.metricsPointer = nGlyphSlot;
                        // lineHeight is the number of rows in 'A' plus one, and it places the
                        // baseline for every glyph drawn with this face.
                        newFont.lineHeight = nGlyph.bitmapInfo.rows + 1;
                        newFont.pinnedBuffer = dPinHandle;
                        fonts.Add(newFont);
                        FontIndex = fonts.Count - 1;
                        return;
                    }
                }
            }
            // Also reached when loading 'A' fails after the face was opened; in that case the face
            // and its pin are not released here.
            FontIndex = -1;
        }

        /// <summary>
        /// A struct that simply clutters together some variables that need to be passed to the native method
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct GlyphBufferUnion
        {
            /// <summary>
            /// A UTF-32 decomposition of a UTF16 string as a byte array
            /// </summary>
            [FieldOffset(0)]
            public byte[] byteView;

            /// <summary>
            /// A UTF-32 decomposition of a UTF16 string as per-4 bytes in an array
            /// </summary>
            [FieldOffset(0)]
            public UInt32[] codepointView;
        }

        /// <summary>
        /// Mirrors FreeType's FT_GlyphSlotRec with 64-bit FT_Long fields. The field order and sizes
        /// must match the native structure for PtrToStructure to read bitmap and advance correctly.
        /// </summary>
        internal struct FtFaceRecord
        {
            internal IntPtr library;
            internal IntPtr face;
            internal IntPtr next;
            internal UInt32 glyphIndex;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            internal IntPtr[] generic;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            internal Int64[] metrics;

            internal Int64 linearHoriAdvance;
            internal Int64 linearVertAdvance;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            internal Int64[] advance;

            internal UInt32 format;
            internal FtBitmapInfo bitmapInfo;
            internal Int32 bitmapLeft;
            internal Int32 bitmapTop;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            internal Int64[] outline;

            internal UInt32 numSubglyphs;
            internal IntPtr subglyphs;
            internal IntPtr controlData;
            internal Int64 controlLength;
            internal Int64 lsbDelta;
            internal Int64 rsbDelta;
            internal IntPtr other;
            private IntPtr internalData;
        }

        internal struct FaceEntry
        {
            public IntPtr face;
            public IntPtr metricsPointer;
            public Int32 lineHeight;

            public GCHandle pinnedBuffer;
        }

        /// <summary>
        /// Mirrors FT_Bitmap. Its position and size inside FtFaceRecord decide where bitmapLeft and
        /// bitmapTop are read from.
        /// </summary>
        internal struct FtBitmapInfo
        {
            internal Int32 rows;
            internal Int32 width;
            internal Int32 pitch;
            internal IntPtr buffer;
            internal Int16 numGrays;
            internal byte pixelMode;
            internal byte paletteMode;
            internal IntPtr palette;
        }

        /// <summary>
        /// Writes glyph coverage column by column into fontGlyph. Each column is PixelSize bytes,
        /// and length comes back as advance width (at most the buffer's width) times PixelSize.
        /// </summary>
        private unsafe void RenderStringMesh(string txText, byte* fontGlyph, ref int length, int FontIndex = 0)
        {
            lock (this)
            {
                FaceEntry selectedFont = this.fonts[FontIndex];

                uint[] resultInDWords;
                Int32 textWidth;

                GlyphBufferUnion mString = default(GlyphBufferUnion);
                mString.byteView = Encoding.UTF32.GetBytes(txText);
                // One UTF-32 code point per 4 bytes; a surrogate pair is one code point, so a
                // string can hold fewer code points than chars.
                resultInDWords = mString.codepointView;


                textWidth = 0;

                for (Int32 i = 0; i < mString.byteView.Length / 4; ++i)
                {

                    if (returnValueOKOrError(FT_Load_Char(selectedFont.face, resultInDWords[i], FT_LOAD_RENDER), "FT_Load_Char " + txText[i].ToString(), false))
                    {
                        FtFaceRecord nNativeStruct = (FtFaceRecord)Marshal.PtrToStructure(selectedFont.metricsPointer, typeof(FtFaceRecord));
                        byte* nGlyphData = (byte*)nNativeStruct.bitmapInfo.buffer.ToPointer();

                        // Iterates up to the bitmap pitch instead of its width, so any padding
                        // bytes in a row are copied too.
                        for (Int32 x = 0; x < nNativeStruct.bitmapInfo.pitch; ++x)
                        {
                            for (Int32 y = 0; y < nNativeStruct.bitmapInfo.rows; ++y)
                            {
                                Int32 glyphWinX = x + nNativeStruct.bitmapLeft + textWidth;
                                Int32 glyphWinY = y + selectedFont.lineHeight - nNativeStruct.bitmapTop;
                                // Ink outside the buffer (PixelSize rows, a PixelSize-wide cell
                                // per char) is skipped, so wide or deep glyphs are cropped.
                                if (glyphWinX < 0 || glyphWinY < 0 || glyphWinY >= (Int32)PixelSize || glyphWinX >= txText.Length * (Int32)PixelSize)
                                    continue;

                                // Column-major layout: byte address = x * PixelSize + y. For
                                // example, with size 45, pixel (2,3) is byte 93.
                                fontGlyph[(glyphWinX * (Int32)PixelSize) + (glyphWinY)] = nGlyphData[y * nNativeStruct.bitmapInfo.pitch + x];
                            }
                        }

                        // This is the accumulated character advance
                        textWidth += (Int32)(nNativeStruct.advance[0] >> 6);
                    }
                }
                length = Math.Min(textWidth, txText.Length * (Int32)PixelSize) * (Int32)PixelSize;
            }
        }

        /// <summary>
        /// Renders A-Z and a-z and records the first and last inked rows, so later strings can be
        /// cropped to the same vertical band.
        /// </summary>
        private void SetFontBounds(Int32 fontIndex)
        {
            StringBuilder sb = new StringBuilder(52);
            for (Char c = 'A'; c <= 'Z'; ++c)
                sb.Append(c);
            for (Char c = 'a'; c <= 'z'; ++c)
                sb.Append(c);

            // Rendering all the basic latin should be "Enough" to determine the font's height bounds, since they don't have any diacritics
            string allBasicLetterSet = sb.ToString();

            // The buffer gives each of the 52 letters a PixelSize by PixelSize cell; for example
            // 45*52*45 = 105300 bytes.
            int bFontSize = (int)(PixelSize * allBasicLetterSet.Length * PixelSize);
            unsafe
            {
                byte* BufferBoundsTest = (byte*)Marshal.AllocHGlobal((int)(PixelSize * allBasicLetterSet.Length * PixelSize));
                FillNewBuffer(BufferBoundsTest, bFontSize);

                Int32 bFontEnuLength = 0;
                RenderStringMesh(allBasicLetterSet, BufferBoundsTest, ref bFontEnuLength, fontIndex);
                if (bFontEnuLength > 0)
                {
                    Int32 InitHeight = (Int32)minOffsets[fontIndex];
                    Int32 InitLine = (Int32)maxOffsets[fontIndex];

                    GridPoint2 bounds2;
                    // This result is overwritten at line 541 before anything reads it.
                    RenderString(allBasicLetterSet, out bounds2, fontIndex);
                    minOffsets[fontIndex] = (uint)(PixelSize - bounds2.X);

                    // Every rendered byte is checked, with the row taken as i % PixelSize.
                    for (Int32 i = 0; i < bFontEnuLength; ++i)
                    {
                        int ix = (int)(i % PixelSize);
                        if (BufferBoundsTest[i] > 0)
                        {

                            if (InitHeight > ix)
                                InitHeight = ix;
                            else if (InitLine < ix)
                                InitLine = ix;

                        }
                    }
                    minOffsets[fontIndex] = (uint)InitHeight;
                    maxOffsets[fontIndex] = (uint)InitLine;
                    Marshal.FreeHGlobal(new IntPtr(BufferBoundsTest));
                }
                else
                {
                    Marshal.FreeHGlobal(new IntPtr(BufferBoundsTest));
                    minOffsets[fontIndex] = 0;
                    maxOffsets[fontIndex] = 0;
                }
            }
        }

        /// <summary>
        /// Transposes the column-major coverage into a row-major RGBA buffer with coverage in all
        /// four channels, then crops it to the rows between the font's min and max offsets extended
        /// by this string's own ink.
        /// </summary>
        private unsafe byte[] ConvertToRGBA(byte* Buffer, Int32 BenuLength, Int32 fontIndex, out GridPoint2 bounds)
        {
            if (BenuLength > 0)
            {
                // Width is the total advance, length / PixelSize, and height starts at PixelSize.
                bounds = new GridPoint2(BenuLength / (Int32)PixelSize, (Int32)PixelSize);
                Int32 FontBoundsCalc = (bounds.X * bounds.Y);
                byte* bPixels = (byte*)Marshal.AllocHGlobal(FontBoundsCalc * 4);

                int newFontHeight = (int)maxOffsets[fontIndex];
                int newFontHeightInit = (int)minOffsets[fontIndex];
                for (Int32 i = 0; i < FontBoundsCalc; ++i)
                {
                    int ix = i / (int)PixelSize;
                    int iy = i % (int)PixelSize;
                    bPixels[4 * (ix + iy * bounds.X) + 3] = Buffer[i];
                    bPixels[4 * (ix + iy * bounds.X)] = Buffer[i];
                    bPixels[4 * (ix + iy * bounds.X) + 1] = Buffer[i];
                    bPixels[4 * (ix + iy * bounds.X) + 2] = Buffer[i];

                    // Track the topmost and bottommost rows that hold any pixel
                    if (Buffer[i] > 0)
                    {
                        if (newFontHeightInit > iy)
                            newFontHeightInit = iy;
                        else if (newFontHeight < iy)
                            newFontHeight = iy;
                    }
                }

                //now go and clip out useless parts
                bounds.Y = newFontHeight - newFontHeightInit + 1;

                byte[] result = new byte[(bounds.Y) * (bounds.X) * 4];

                //Copy and clear our buffers
                Marshal.Copy(new IntPtr(bPixels + (newFontHeightInit * bounds.X * 4)), result, 0, result.Length);
                Marshal.FreeHGlobal(new IntPtr(bPixels));
                return result;
            }
            else
            {
                // When nothing was rendered, a 1x1 bounds and a single byte are returned.
                bounds = new GridPoint2(1, 1);
                Log.Write("Failed to render string using native interface", Log.LogLevel.Error);
                return new byte[1];
            }
        }

        /// <summary>
        /// Returns an RGBA byte array along with its width and height in bounds. The native scratch
        /// buffer is freed before returning, but not if rendering throws.
        /// </summary>
        public unsafe byte[] RenderString(string str, out GridPoint2 bounds, int FontIndex = 0)
        {
            Int32 InBounds = (Int32)(PixelSize * str.Length * PixelSize);

            byte* buffer = (byte*)Marshal.AllocHGlobal((Int32)(PixelSize * str.Length * PixelSize));
            FillNewBuffer(buffer, InBounds);

            Int32 length = 0;

            RenderStringMesh(str, buffer, ref length, FontIndex);

            byte[] resultOfConverted = ConvertToRGBA(buffer, length, FontIndex, out bounds);

            Marshal.FreeHGlobal(new IntPtr(buffer));
            return resultOfConverted;
        }

        /// <summary>
        /// Zeroes the buffer in 8-byte writes and then clears the remaining 0 to 7 tail bytes one
        /// by one; for example 13 bytes means one Int64 write followed by 5 byte writes.
        /// </summary>
        private static unsafe void FillNewBuffer(byte* g, int blength)
        {
            for (int i = 0; i < blength / 8; ++i)
                Marshal.WriteInt64(new IntPtr(g + (i * 8)), 0);

            for (Int32 leftOvers = blength % 8; leftOvers > 0; --leftOvers)
                Marshal.WriteByte(new IntPtr(g + blength - (leftOvers)), 0);

        }
    }
}
