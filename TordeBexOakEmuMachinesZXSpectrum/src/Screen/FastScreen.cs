/*
 * Keeps a border-free image the size of the display and rebuilds all of it from screen memory at
 * Initialize and at every frame start. Memory writes made during a frame therefore appear only at
 * the next frame. Crop and area mapping pass coordinates through unchanged.
 */
using System;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Screen;

public sealed class FastScreen() : ZXSpectrumScreen(ScreenType.Fast, DisplayWidth, DisplayHeight, false, false)
{
    internal override void Initialize(ZXSpectrum spectrum)
    {
        ScreenConverter.Instance.Convert(spectrum.ScreenMemory, MutableImage);
    }

    protected override void FrameStarted(ZXSpectrum spectrum)
    {
        ScreenConverter.Instance.Convert(spectrum.ScreenMemory, MutableImage);
    }

    public override PixelImage Crop(ScreenArea area) => Image.Crop(area);

    public override void CropInto(int left, int top, PixelImage target) => Image.CropInto(left, top, target);

    public override ScreenArea MapDisplayArea(ScreenArea area) => area;
}
