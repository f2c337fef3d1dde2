using System;
using System.Runtime.CompilerServices;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Screen;

public sealed class AccurateScreen() : ZXSpectrumScreen(ScreenType.Accurate, ScreenWidth, ScreenHeight, true, true)
{
    private const int Retrace = 96;
    private const int ScreenX = 48;
    private const int RightBorderX = ScreenX + 256;                         // 48 + 256 = 304.
    private const int RetraceX = RightBorderX + 48;                         // 304 + 48 = 352.
    private const int ResetX = RetraceX + Retrace - 1;                      // 352 + 96 - 1 = 447.
    private const int ScreenY = 48;
    private const int BottomBorderY = 240;
    /// <summary>
    /// The last line drawn: when the beam reaches its end, rendering stops for the rest of the
    /// frame.
    /// </summary>
    private const int StopRenderingY = 295;

    /// <summary>
    /// Counts frame starts; only its multiples of 16 matter, because they flip the flash phase.
    /// </summary>
    private int frameCount;

    private bool flash;

    private int x;

    private int y;

    private bool rendering;

    internal bool Flash => flash;

    /// <summary>
    /// 14 bytes: frame count (4), flash (1), x (4), y (4) and rendering (1), in the same order that
    /// BinarySerialize writes them.
    /// </summary>
    protected override int GetBinarySerializedStateSize() => 4 + 1 + 4 + 4 + 1;

    /// <summary>
    /// Display coordinates are shifted past the border, so a display left of 0 becomes image column
    /// 48.
    /// </summary>
    public override PixelImage Crop(ScreenArea area) => Image.Crop(ScreenX + area.Left, ScreenX + area.Top, area.Width, area.Height);

    public override void CropInto(int left, int top, PixelImage target) => Image.CropInto(ScreenX + left, ScreenX + top, target);

    public override ScreenArea MapDisplayArea(ScreenArea area) => new(ScreenX + area.Left, ScreenX + area.Top, area.Width, area.Height);

    internal override void Initialize(ZXSpectrum spectrum)
    {
        var screen = ScreenConverter.Instance.Convert(spectrum.ScreenMemory);
        for (var x = 0; x < screen.Width; x++)
        {
            for (var y = 0; y < screen.Height; y++)
            {
                // Display pixel (0, 0) lands at image pixel (48, 48), inside the border.
                MutableImage[x + ScreenX, y + ScreenX] = screen[x, y];
            }
        }
    }

    protected override void FrameStarted(ZXSpectrum spectrum)
    {
        x = 0;
        y = 0;
        frameCount++;
        // The phase flips every 16th frame, so a full on-and-off flash cycle takes 32 frames.
        if (frameCount % 16 == 0)
        {
            flash = !flash;
        }

        rendering = true;
    }

    public override void Render(ZXSpectrum spectrum, int tStatesElapsed)
    {
        if (!rendering)
        {
            return;
        }

        // For example, 224 T-states give 448 pixels, exactly one full line.
        var pixels = 2 * tStatesElapsed;
        for (var pixel = 0; pixel < pixels; pixel++)
        {
            RenderPixel(spectrum);
            UpdateCoordinates();
            // Once the last pixel of the frame is drawn, any T-states left in this call are
            // dropped.
            if (!rendering)
            {
                return;
            }
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void RenderPixel(ZXSpectrum spectrum)
    {
        // Retrace positions still advance the beam in UpdateCoordinates but leave the image
        // untouched.
        if (x >= RetraceX)
        {
            return;
        }

        if (y is < ScreenY or >= BottomBorderY || x is < ScreenY or >= RightBorderX)
        {
            // The border uses the normal-brightness pixel colour with the same value as the border
            // colour.
            MutableImage.UnsafeSet(x, y, (PixelColour)spectrum.Screen.Border);
            return;
        }

        // For example, beam (48, 48) reads display pixel (0, 0).
        var displayX = x - ScreenY;
        var displayY = y - ScreenY;
        var colour = spectrum.GetDisplayPixelColour(displayX, displayY, flash);
        MutableImage.UnsafeSet(x, y, colour);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void UpdateCoordinates()
    {
        if (x == ResetX)
        {
            if (y == StopRenderingY)
            {
                rendering = false;
                return;
            }

            x = 0;
            y++;
        }
        else
        {
            x++;
        }
    }

    protected override void BinarySerialize<TWriter>(ref TWriter writer)
    {
        writer.Write((uint)frameCount);
        writer.Write(flash);
        writer.Write((uint)x);
        writer.Write((uint)y);
        writer.Write(rendering);
    }

    protected override void BinaryRestore<TReader>(ref TReader reader)
    {
        // The checked casts throw OverflowException if a stored value is above int.MaxValue.
        frameCount = checked((int)reader.ReadUInt32());
        flash = reader.ReadBool();
        x = checked((int)reader.ReadUInt32());
        y = checked((int)reader.ReadUInt32());
        rendering = reader.ReadBool();
    }
}
