/*
 * Abstract base for screen renderers; it holds a PixelImage of the size the subclass chooses, the
 * border colour and a feed of frame updates. Create returns the Fast or Accurate subclass.
 * StartFrame lets the subclass update the image and then publishes a copy to subscribers, and
 * Record connects an IScreenRecorder to that feed. Serialization writes the border, the raw image
 * bytes and then any subclass state, and Restore reads them back in the same order.
 */
using TordeBex.OakEmu.Serialization;

namespace TordeBex.OakEmu.Machines.ZXSpectrum.Screen;

public abstract class ZXSpectrumScreen : IBinaryRestorable, IBinarySerializable
{
    internal const int DisplayWidth = 256;
    internal const int DisplayHeight = 192;
    internal const int PixelsPerByte = 8;

    internal const int TopBorderHeight = 48;
    internal const int BottomBorderHeight = 56;
    internal const int LeftBorderWidth = 48;
    internal const int RightBorderWidth = 48;

    /// <summary>
    /// 256 + 48 + 48 = 352 wide and 192 + 48 + 56 = 296 high.
    /// </summary>
    public const int ScreenWidth =  DisplayWidth + LeftBorderWidth + RightBorderWidth;
    public const int ScreenHeight = DisplayHeight + TopBorderHeight + BottomBorderHeight;

    private readonly ScreenUpdates screenUpdates;

    private protected ZXSpectrumScreen(ScreenType type, int width, int height, bool rendersBorder, bool rendersFlash)
    {
        Type = type;
        Width = width;
        Height = height;
        RendersBorder = rendersBorder;
        RendersFlash = rendersFlash;

        // The image takes the size passed in by the subclass, which may differ from ScreenWidth
        // and ScreenHeight.
        MutableImage = new PixelImage(width, height);
        screenUpdates = new ScreenUpdates(width, height);
    }

    public static ZXSpectrumScreen Create(ScreenType type) =>
        type switch
        {
            ScreenType.Fast => new FastScreen(),
            ScreenType.Accurate => new AccurateScreen(),
            _ => throw new NotSupportedException($"The {nameof(ScreenType)} {type} is not supported.")
        };

    public ScreenType Type { get; }

    public int Width { get; }

    public int Height { get; }

    public bool RendersBorder { get; }

    public bool RendersFlash { get; }

    public Colour Border { get; set; }

    public IReadOnlyPixelImage Image => MutableImage;

    internal PixelImage MutableImage { get; }

    internal abstract void Initialize(ZXSpectrum spectrum);

    public void Clear(PixelColour colour = PixelColour.Black)
    {
        for (var x = 0; x < MutableImage.Width; x++)
        {
            for (var y = 0; y < MutableImage.Height; y++)
            {
                MutableImage[x, y] = colour;
            }
        }
    }

    public void StartFrame(ZXSpectrum spectrum)
    {
        // Runs before publishing, so subscribers receive the image as it stands after the
        // subclass's frame-start work.
        FrameStarted(spectrum);
        screenUpdates.OnFrame(Image);
    }

    protected abstract void FrameStarted(ZXSpectrum spectrum);

    public virtual void Render(ZXSpectrum spectrum, int tStatesElapsed)
    {
        // Most screens only render on frame start and end not on ticks between.
    }

    public abstract PixelImage Crop(ScreenArea area);

    public abstract void CropInto(int left, int top, PixelImage target);

    public IDisposable SubscribeToUpdates(Action<IReadOnlyPixelImage> onFrame)
    {
        return screenUpdates.SubscribeToUpdates(onFrame);
    }

    /// <summary>
    /// Record the screen output by subscribing to it.
    /// </summary>
    public IDisposable Record(IScreenRecorder recorder)
    {
        // Width and height are truncated to ushort for the recorder.
        recorder.Start((ushort)Width, (ushort)Height, ZXSpectrum.FrameRate);

        // The cast holds because the feed broadcasts the PixelImage buffers taken from
        // ScreenUpdates.
        var subscription = SubscribeToUpdates(image => recorder.WriteImage(new ReadOnlyPixelImageView((PixelImage)image)));

        // Unsubscribes before stopping the recorder, then disposes the recorder when it implements
        // IDisposable.
        return new Disposable(() =>
        {
            subscription.Dispose();
            recorder.Stop();
            (recorder as IDisposable)?.Dispose();
        });
    }

    public abstract ScreenArea MapDisplayArea(ScreenArea area);

    protected virtual int GetBinarySerializedStateSize() => 0;

    bool IBinarySerializable.TryGetSerializedSize(out int size)
    {
        // One byte for the border, plus the image bytes, plus subclass state; a subclass that
        // overrides BinarySerialize must report its extra size here.
        size = 1 + MutableImage.RawData.Length + GetBinarySerializedStateSize();
        return true;
    }

    internal void Serialize<TWriter>(ref TWriter writer) where TWriter : IBinaryWriter, allows ref struct
    {
        // The write order must match the read order in Restore.
        writer.Write(Border);
        writer.Write(MutableImage.RawData);
        BinarySerialize(ref writer);
    }

    void IBinarySerializable.BinarySerialize<TWriter>(ref TWriter writer) => Serialize(ref writer);

    protected virtual void BinarySerialize<TWriter>(ref TWriter writer)
        where TWriter : IBinaryWriter, allows ref struct
    {
    }

    internal void Restore<TReader>(ref TReader reader) where TReader : IBinaryReader, allows ref struct
    {
        Border = reader.ReadEnum<Colour>();
        // Reads straight into the existing image buffer for its current length, so the saved state
        // must come from a screen of the same dimensions.
        reader.Read(MutableImage.RawData);
        BinaryRestore(ref reader);
    }

    void IBinaryRestorable.BinaryRestore<TReader>(ref TReader reader) => Restore(ref reader);

    protected virtual void BinaryRestore<TReader>(ref TReader reader)
        where TReader : IBinaryReader, allows ref struct
    {
    }
}
