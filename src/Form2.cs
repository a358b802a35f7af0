/*
 * Runs the emulator's display window. Key events are turned into the emulated keyboard's codes and
 * queued on the parent form's keyboard device, and releasing a key raises that device's interrupt.
 * UpdateScreen redraws the LEM1802 text screen from machine memory: it fills the reusable
 * rgbValues buffer with border and character pixels, copies it into the 136×112 off-screen bitmap,
 * and stretches that over the hidden Screen picture box's area of the form. It also reads and
 * clears the parent's disk-activity flag, and lights one of three console LEDs from the parent's
 * console number, which Ctrl with 1–3 changes. The constructor must run before UpdateScreen, since
 * it allocates the bitmaps and the pixel buffer.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace DCPUStation
{
    public partial class Form2 : Form
    {
        /// <summary>
        /// Holds the 128×96 text area plus its border at native resolution; UpdateScreen writes it
        /// through LockBits each frame and then scales it up.
        /// </summary>
        private Bitmap offScreenBmp = null;
        /// <summary>
        /// Set once the window starts closing; nothing in this class resets it.
        /// </summary>
        public bool bClosed = false;
        /// <summary>
        /// Owner of the emulated machine, the keyboard device and the shared flags (console number,
        /// disk activity) that this window reads and writes.
        /// </summary>
        private Form1 MyParent;
        /// <summary>
        /// Indicator images are copied from resources once here, so each frame can draw them
        /// without reloading.
        /// </summary>
        private Bitmap LEDOnBTMP;
        private Bitmap LEDOffBTMP;
        private Bitmap SmallLedOn;
        private Bitmap SmallLedOff;
        /// <summary>
        /// Pixel staging buffer in 32bpp ARGB layout, reused every frame; its size must equal the
        /// off-screen bitmap's width × height × 4.
        /// </summary>
        private byte[] rgbValues;

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Only records the close; e.Cancel is left untouched, so the window still closes.
            this.bClosed = true;
        }

        public Form2(Form1 _parent)
        {
            this.MyParent = _parent;
            InitializeComponent(); /* Configures PictureBox item */
            // The picture box area is exactly 4× the bitmap width (136) and 3× its height (112);
            // UpdateScreen draws into this same 544×336 area.
            this.Screen.Width = 544;
            this.Screen.Height = 336;
            this.offScreenBmp = new System.Drawing.Bitmap(
                128 + 4 * 2, /* 128 pixels, with a border of 4 pixels on each side */
                96 + 8 * 2, /* 96 pixels, with a border of 8 pixels on each side */
                System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            LEDOnBTMP = new Bitmap(DCPUStation.Properties.Resources.LED_On);
            LEDOffBTMP = new Bitmap(DCPUStation.Properties.Resources.LED_Off);
            SmallLedOn = new Bitmap(DCPUStation.Properties.Resources.SmallLED_On);
            SmallLedOff = new Bitmap(DCPUStation.Properties.Resources.SmallLED_Off);
            int RectBytes = 136 * 112 * 4; /* bitmap width (136) * bitmap height (112) * bytes per pixel (4) */
            // Allocated once, so UpdateScreen does not create a 60,928-byte array every frame.
            rgbValues = new byte[RectBytes];
        }

        public void AddKeyToBuffer(int val)
        {
            // Ctrl+'1', '2' or '3' without Shift selects console 0, 1 or 2; for example Ctrl+2
            // gives 0x32 − 0x31 = 1.
            if (val >= 0x31 && val <= 0x33 && 0 != GetKeyPressedState(0x91) && 1 != GetKeyPressedState(0x90))
                MyParent.iConsoleNumber = (val - 0x31);
            // Every value reaches the keyboard device, including the modifier codes 0x90/0x91 and
            // the digits that switched console above.
            MyParent.KeyboardDevice.AddKey(MyParent.Machine, (UInt16)val);
        }
        
        /// <summary>
        /// Reports the emulated Shift (0x90) and Control (0x91) codes as 1 or 0 from
        /// Control.ModifierKeys at call time, not from queued events; any other code reports 0.
        /// </summary>
        public UInt16 GetKeyPressedState(UInt16 KeyCode)
        {
            if (KeyCode == 0x90)
            {
                if ((Control.ModifierKeys & Keys.Shift) == 0)
                    return 0;
                else
                    return 1;
            }
            else if (KeyCode == 0x91)
            {
                if ((Control.ModifierKeys & Keys.Control) == 0)
                    return 0;
                else
                    return 1;
            }
            return 0;
        }

        /// <summary>
        /// Backspace and Enter become codes 0x10 and 0x11, and printable ASCII 32–126 is queued as
        /// itself. Digits are left to OnKeyDown so they are not queued twice. Other characters,
        /// such as Ctrl+letter control codes, are dropped.
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            int keyval = e.KeyChar;

            if (keyval == 8)
            {
                AddKeyToBuffer(0x010);
            }
            else if (keyval == 13)
            {
                AddKeyToBuffer(0x11);
            }
            else if (keyval >= 0x30 && keyval <= 0x39)
            {
               // We can't add the 0123456789 key, because the OnKeyDown code also
               // adds keys. So we just flat out ignore them at this stage, because
               // OnKeyDown will add '0123456789' keys because they work
            }
            else if (keyval >= 32 && keyval <= 126)
            {
                AddKeyToBuffer(keyval);
            }

        }

        /// <summary>
        /// Handles keys with no printable character (arrows, Insert, Delete, Shift, Control) and
        /// the unshifted digits from both the top row and the numeric keypad.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Control is queued as 0x91 and handled no further.
            if (e.KeyCode == Keys.ControlKey)
            {
                AddKeyToBuffer(0x91);
                return;
            }
            // With Shift held a top-row digit key types a symbol, which OnKeyPress queues.
            if (e.Shift && e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9)
                return;

            switch (e.KeyCode)
            {

                case Keys.Insert:
                    this.AddKeyToBuffer(0x012); // Key Insert
                    break;
                case Keys.Delete:
                    this.AddKeyToBuffer(0x013); // Key Delete
                    break;
                case Keys.Up:
                    this.AddKeyToBuffer(0x80); // Key Up
                    break;
                case Keys.Down:
                    this.AddKeyToBuffer(0x81); // Key Down
                    break;
                case Keys.Left:
                    this.AddKeyToBuffer(0x82); // Key Left
                    break;
                case Keys.Right:
                    this.AddKeyToBuffer(0x83); // Key Right
                    break;
                case Keys.ShiftKey:
                    this.AddKeyToBuffer(0x90); // Key Shift
                    break;
                case Keys.ControlKey:
                    this.AddKeyToBuffer(0x91); // Key Control
                    break;
                // Top-row and keypad digits both map to ASCII '0'–'9', so NumPad7 and D7 each
                // queue 0x37.
                case Keys.D0:
                    AddKeyToBuffer(0x30);
                    break;
                case Keys.D1:
                    AddKeyToBuffer(0x31);
                    break;
                case Keys.D2:
                    AddKeyToBuffer(0x32);
                    break;
                case Keys.D3:
                    AddKeyToBuffer(0x33);
                    break;
                case Keys.D4:
                    AddKeyToBuffer(0x34);
                    break;
                case Keys.D5:
                    AddKeyToBuffer(0x35);
                    break;
                case Keys.D6:
                    AddKeyToBuffer(0x36);
                    break;
                case Keys.D7:
                    AddKeyToBuffer(0x37);
                    break;
                case Keys.D8:
                    AddKeyToBuffer(0x38);
                    break;
                case Keys.D9:
                    AddKeyToBuffer(0x39);
                    break;
                case Keys.NumPad0:
                    AddKeyToBuffer(0x30);
                    break;
                case Keys.NumPad1:
                    AddKeyToBuffer(0x31);
                    break;
                case Keys.NumPad2:
                    AddKeyToBuffer(0x32);
                    break;
                case Keys.NumPad3:
                    AddKeyToBuffer(0x33);
                    break;
                case Keys.NumPad4:
                    AddKeyToBuffer(0x34);
                    break;
                case Keys.NumPad5:
                    AddKeyToBuffer(0x35);
                    break;
                case Keys.NumPad6:
                    AddKeyToBuffer(0x36);
                    break;
                case Keys.NumPad7:
                    AddKeyToBuffer(0x37);
                    break;
                case Keys.NumPad8:
                    AddKeyToBuffer(0x38);
                    break;
                case Keys.NumPad9:
                    AddKeyToBuffer(0x39);
                    break;

                // These keys, like any key not listed, queue nothing on key-down.
                case Keys.Select:
                case Keys.Print:
                case Keys.Execute:
                case Keys.Snapshot:
                case Keys.Help:
                    break;

                default:
                    break;
            }

        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
                // Any key release raises the keyboard device's interrupt; WinForms raises KeyUp
                // after KeyDown and KeyPress, so the key's codes are already queued.
                MyParent.KeyboardDevice.SendInterrupt(MyParent.Machine);
        }

        /* We could just top-shift the RGB nibbles, but simply stretching them
         * from 00 to 55 to FF in a top:bottom manner results in prettier
         * interpolated color mixing */
        private static void DecodeColor(ushort PackedColor, ref byte[] colors, int baseidx)
        {
            // Byte 0 takes bits 0–3, byte 1 bits 4–7 and byte 2 bits 8–11. In Format32bppArgb
            // memory order these are blue, green and red, so 0x0F00 decodes to pure red.
            colors[baseidx + 0] = (byte)((PackedColor & 0x000F) << 4);
            colors[baseidx + 1] = (byte)(((PackedColor >> 4) & 0x000F) << 4);
            colors[baseidx + 2] = (byte)(((PackedColor >> 8) & 0x000F) << 4);
            // Copying each high nibble into the low nibble turns 0xN0 into 0xNN (0xA0 becomes
            // 0xAA), so nibble F reaches the full 0xFF.
            colors[baseidx + 0] |= (byte)(colors[baseidx + 0] >> 4);
            colors[baseidx + 1] |= (byte)(colors[baseidx + 1] >> 4);
            colors[baseidx + 2] |= (byte)(colors[baseidx + 2] >> 4);
            colors[baseidx + 3] = 255;
        }

        /// <summary>
        /// Renders one frame in order: border, 32×12 character grid, pending-load mark, then the
        /// scaled image and the LEDs onto the form.
        /// </summary>
        public void UpdateScreen(
            ref MachineState Machine,
            Form1 parent,
            ref DeviceLEM1802 ScreenDevice)
        {
            int oX = Screen.Left;
            int oY = Screen.Top;
            // Blink follows the wall-clock second: blinkOn is true on even seconds and false on
            // odd ones.
            int BlinkPhase = DateTime.Now.Second;
            bool blinkOn = true;
            if ((BlinkPhase & 1) != 0) blinkOn = false;

            // A new Graphics for the form surface is made each frame and disposed at the end.
            Graphics DestGraphics = CreateGraphics();

            // Covers the whole 136×112 bitmap, so the lock maps every pixel.
            System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, 128+8, 96+16);
            System.Drawing.Imaging.BitmapData bmpData = offScreenBmp.LockBits(rect, System.Drawing.Imaging.ImageLockMode.WriteOnly,
                System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            IntPtr scan0 = bmpData.Scan0;

            int i, x, y, c;
            // Bytes 0–3 hold the background (or border) colour and bytes 4–7 the foreground, so
            // each pixel picks its colour with offset 0 or 4.
            byte[] Colors = new byte[2 * 4]; /* Foreground and background */

            /* Border */
            UInt16 BorderColor;
            // A zero palette base selects the built-in palette; otherwise the border index is
            // added to the base and wrapped to 16 bits to read machine memory.
            if (ScreenDevice.BasePalette == 0)
                BorderColor = ScreenDevice.DefaultPalette[ScreenDevice.BorderColorIndex];
            else
                BorderColor = Machine.Memory[0xFFFF & (ScreenDevice.BasePalette + ScreenDevice.BorderColorIndex)];

            // A zero video base draws no characters, and the border uses packed colour 15, which
            // DecodeColor turns into bytes FF, 00, 00.
            if (0 == ScreenDevice.BaseVideoMemory)
                BorderColor = 15; /* Screen off */
            DecodeColor(BorderColor, ref Colors, 0);
            int iRgbValuesLength = 136 * 112 * 4;
            int WIDTH = 128 + 8;
            // Floods the whole buffer with the border colour first; the character grid then
            // overwrites all but a 4-pixel frame left and right and an 8-pixel frame top and
            // bottom.
            for (i = 0; i < iRgbValuesLength; i += 4)
            {
                rgbValues[0 + i] = Colors[0];
                rgbValues[1 + i] = Colors[1];
                rgbValues[2 + i] = Colors[2];
                rgbValues[3 + i] = 255;
            }

            if (0 != ScreenDevice.BaseVideoMemory)
            {
                ushort word;
                int charidx;
                ushort ForeColor;
                ushort BackColor;
                int BytesPerPixel = 4;
                int ptr;

                
                // The screen is 12 rows of 32 cells, one memory word per cell starting at
                // BaseVideoMemory; row y starts at offset y × 32.
                for (y = 0; y < 12; y++)
                {
                    /* Lookup the original model LEM1802 text-mode to the pixel-art like character mode
                     * http://dwarffortresswiki.org/index.php/DF2010:CP437 */
                    charidx = ScreenDevice.BaseVideoMemory + (y * 32);

                    for (x = 0; x < 32; x++)
                    {
                        // Cell word: bits 0–6 are the character, bit 7 blink, bits 8–11 the
                        // background palette index, bits 12–15 the foreground index. Addresses
                        // wrap at 0xFFFF.
                        word = Machine.Memory[charidx & 0xFFFF];
                        c = word & 0x7F;
                        // A blinking cell shows as a space (0x20) while blinkOn is true, so its
                        // glyph appears only in odd seconds.
                        if (0 != (word & 0x0080))
                        {
                            if (blinkOn) c = 0x20;
                        }

                        /* Find character scanlines */
                        c <<= 1; /* Multiply by 2 as each character occupies 2 words */
                        // Glyphs are 4 columns by 8 rows in two words: the high and low bytes of
                        // the first word are columns 0 and 1, those of the second word columns 2
                        // and 3.
                        ushort[] charWords = new ushort[2];
                        // Font memory is used when its base is non-zero; otherwise the built-in
                        // table is read, with c now 0–254.
                        if (0 != ScreenDevice.BaseFontMemory)
                        {
                            charWords[0] = Machine.Memory[0xffff & (ScreenDevice.BaseFontMemory + c)];
                            charWords[1] = Machine.Memory[0xffff & (ScreenDevice.BaseFontMemory + c + 1)];
                        }
                        else
                        {
                            charWords[0] = ScreenDevice.DefaultCharTable[c];
                            charWords[1] = ScreenDevice.DefaultCharTable[c + 1];
                        }

                        // Same rule as the border: a non-zero palette base reads colours from
                        // machine memory, zero uses the built-in palette.
                        if (0 != ScreenDevice.BasePalette)
                        {
                            ForeColor = Machine.Memory[0xffff & (ScreenDevice.BasePalette + (word >> 12 & 0xF))];
                            BackColor = Machine.Memory[0xffff & (ScreenDevice.BasePalette + (word >> 8 & 0xF))];
                        }
                        else
                        {
                            ForeColor = ScreenDevice.DefaultPalette[(word >> 12 & 0xF)];
                            BackColor = ScreenDevice.DefaultPalette[(word >> 8 & 0xF)];
                        }
                        DecodeColor(BackColor, ref Colors, 0); /* Background */
                        DecodeColor(ForeColor, ref Colors, 4); /* Foreground */

                        /* Character */
                        int PixelColumn = ((x + 1) * 4);
                        // Cells start one cell in from the edge: x=0, y=0 lands at pixel column 4,
                        // row 8, byte offset (8 × 136 + 4) × 4 = 4368. x=31 ends at column 131,
                        // leaving columns 132–135 as border.
                        int PixelRow = ((y + 1) * 8);
                        ptr = (PixelRow * (WIDTH) + PixelColumn) * BytesPerPixel;

                        // Walks down one pixel column: i=7 tests bit 0 for the top row and i=0
                        // tests bit 7 for the bottom row. After the 4 bytes are written, adding
                        // (136 − 1) × 4 moves ptr to the same column one row lower.
                        for (i = 7; i >= 0; i--)
                        {
                            c = 0 == (((ushort)(charWords[0] >> 8)) & (1 << (7 - i))) ? 0 : 4;
                            rgbValues[ptr++] = Colors[c + 0];
                            rgbValues[ptr++] = Colors[c + 1];
                            rgbValues[ptr++] = Colors[c + 2];
                            rgbValues[ptr++] = Colors[c + 3];
                            ptr += ((WIDTH)-1) * BytesPerPixel;
                        }
                        // Each following column restarts at the cell's top row, one pixel further
                        // right.
                        ptr = (PixelRow * (WIDTH) + PixelColumn + 1) * BytesPerPixel;
                        for (i = 7; i >= 0; i--)
                        {
                            c = 0 == (((ushort)(charWords[0])) & (1 << (7 - i))) ? 0 : 4;
                            rgbValues[ptr++] = Colors[c + 0];
                            rgbValues[ptr++] = Colors[c + 1];
                            rgbValues[ptr++] = Colors[c + 2];
                            rgbValues[ptr++] = Colors[c + 3];
                            ptr += ((WIDTH)-1) * BytesPerPixel;
                        }
                        ptr = (PixelRow * (WIDTH) + PixelColumn + 2) * BytesPerPixel;

                        for (i = 7; i >= 0; i--)
                        {
                            c = 0 == (((ushort)(charWords[1] >> 8)) & (1 << (7 - i))) ? 0 : 4;
                            rgbValues[ptr++] = Colors[c + 0];
                            rgbValues[ptr++] = Colors[c + 1];
                            rgbValues[ptr++] = Colors[c + 2];
                            rgbValues[ptr++] = Colors[c + 3];
                            ptr += ((WIDTH)-1) * BytesPerPixel;
                        }
                        ptr = (PixelRow * (WIDTH) + PixelColumn + 3) * BytesPerPixel;

                        for (i = 7; i >= 0; i--)
                        {
                            c = 0 == (((ushort)(charWords[1])) & (1 << (7 - i))) ? 0 : 4;
                            rgbValues[ptr++] = Colors[c + 0];
                            rgbValues[ptr++] = Colors[c + 1];
                            rgbValues[ptr++] = Colors[c + 2];
                            rgbValues[ptr++] = Colors[c + 3];
                            ptr += ((WIDTH)-1) * BytesPerPixel;
                        }
                        charidx++;
                    }
                }
            }
            // While a load is pending, a 6×4 green block is painted into the top border at columns
            // 130–135, rows 2–5. The bytes 0, 255, 0 are blue, green and red.
            if (parent.bPendingLoad)
            {
                Colors[0] = 0; Colors[1] = 255; Colors[2] = 0; Colors[3] = 255;
                for (y = 2; y < 6; y++)
                    for (x = 130; x < 136; x++)
                    {
                        int IdxBase = (y * (WIDTH) + x) * 4;
                        rgbValues[IdxBase + 0] = Colors[0];
                        rgbValues[IdxBase + 1] = Colors[1];
                        rgbValues[IdxBase + 2] = Colors[2];
                        rgbValues[IdxBase + 3] = Colors[3];
                    }
            }

            // Copy the RGB values back to the bitmap
            System.Runtime.InteropServices.Marshal.Copy(rgbValues, 0, scan0, iRgbValuesLength);
            // The copy above moves the buffer as one block, which works because a bitmap row is
            // exactly 136 × 4 = 544 bytes, the same as a buffer row. Unlocking commits the pixels,
            // and it must happen before DrawImage reads the bitmap.
            offScreenBmp.UnlockBits(bmpData);

            /* Slap down our offscreen bitmap onto the main display*/
            
            DestGraphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            // Stretches 136×112 to 544×336 (4× across, 3× down) at the picture box's position;
            // nearest-neighbour keeps hard pixel edges instead of blending them.
            DestGraphics.DrawImage(offScreenBmp, oX, oY, 544, 336);

            // The disk LED shows whether the parent set the disk-activity flag since the previous
            // frame.
            if (MyParent.bDiskActivity)
                DestGraphics.DrawImage(LEDOnBTMP, 280, 485, 44, 50);
            else
                DestGraphics.DrawImage(LEDOffBTMP, 280, 485, 44, 50);

            // Three console LEDs 20 pixels apart; only the one matching iConsoleNumber is lit, and
            // none is lit if the number is outside 0–2.
            for (i = 0; i < 3; i++)
            {
                if (i == MyParent.iConsoleNumber)
                    DestGraphics.DrawImage(SmallLedOn, 30 + 20 * i, 455, 25, 28);
                else
                    DestGraphics.DrawImage(SmallLedOff, 30 + 20 * i, 455, 25, 28);

            }

            // Clearing the flag lights the LED for one frame per setting, so it stays on only
            // while activity keeps setting it again.
            MyParent.bDiskActivity = false;

            DestGraphics.Dispose();
        }
    }
}
