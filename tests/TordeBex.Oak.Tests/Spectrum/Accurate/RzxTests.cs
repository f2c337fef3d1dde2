using TordeBex.OakEmu.Machines.ZXSpectrum;
using TordeBex.OakEmu.Machines.ZXSpectrum.Recording.Rzx;
using TordeBex.OakEmu.Machines.ZXSpectrum.Screen;
using TordeBex.OakIO.ZXSpectrum.Recording.Rzx;
using Xunit;

namespace TordeBex.Oak.Tests.Spectrum.Accurate;

public class RzxTests
{
    /// <summary>
    /// Keeps each frame's pixels and counts the sound samples; Start and Stop have nothing to do
    /// here.
    /// </summary>
    private sealed class FrameRecorder : IVideoWithSoundRecorder
    {
        public readonly List<byte[]> Images = [];
        public int Samples;

        public void Start(ushort width, ushort height, decimal frameRate, int sampleRate)
        {
        }

        public void WriteImage(scoped ReadOnlyPixelImageView image) => Images.Add(image.ToPixelColourBytes());

        public void WriteSample(double sample) => Samples++;

        public void Stop()
        {
        }
    }

    /// <summary>
    /// 24 frames recorded with sound at the ROM's prompt while P, then R, then nothing is held, the
    /// file read back from its bytes, and the screens of the recording; recorded once for the tests.
    /// </summary>
    private static readonly Lazy<(RzxFile File, FrameRecorder Screen)> Session = new(RecordSession);

    private static (RzxFile, FrameRecorder) RecordSession()
    {
        var screen = new FrameRecorder();
        var spectrum = ZXSpectrum.Create48k(EmulatorType.Accurate, enableSound: true);
        // 120 frames bring the ROM to its prompt before recording starts.
        spectrum.ExecuteFrames(120);

        using var rzxRecorder = new RzxRecorder(spectrum);
        using (spectrum.Record(screen))
        {
            // Four phases of 6 frames each give the 24 recorded frames.
            foreach (var keys in new[] { Keys.P, Keys.None, Keys.R, Keys.None })
            {
                spectrum.Keyboard.Pressed = keys;
                for (var frame = 0; frame < 6; frame++)
                {
                    spectrum.ExecuteFrame();
                    rzxRecorder.CompleteFrame();
                }
            }
        }

        // Read back from its bytes, so the tests replay what a saved file holds.
        return (RzxFormat.Instance.Read(rzxRecorder.Stop().ToByteArray()), screen);
    }

    [Fact]
    public void Recorded_session_with_key_presses_replays_to_the_same_screen()
    {
        var (file, recorded) = Session.Value;

        var replayed = new FrameRecorder();
        new RzxReplayRunner(file, enableSound: false).ReplayToVideo(replayed);

        // The first and last screens differ, which shows the key presses took effect.
        Assert.NotEqual(recorded.Images[0], recorded.Images[^1]);
        Assert.Equal(recorded.Images, replayed.Images);
    }

    [Fact]
    public void Trailing_frames_run_on_with_sound()
    {
        var replayed = new FrameRecorder();
        new RzxReplayRunner(Session.Value.File).ReplayToVideo(replayed, extraEndFrames: 50);

        // 24 recorded frames plus 50 extra gives 74.
        Assert.Equal(74, replayed.Images.Count);
        // 69888 T-states at 3.5 MHz sampled at 44.1 kHz is about 880.6 samples a frame.
        Assert.InRange(replayed.Samples, 74 * 875, 74 * 885);
    }

    [Fact]
    public void Replay_whose_input_runs_out_throws()
    {
        var file = Session.Value.File;
        var frames = file.InputRecordings.Single().Frames;
        // Same fetch counts but no input bytes, so the first port read finds nothing.
        RzxFile starved = new([file.Snapshot!, new RzxInputRecordingBlock([.. frames.Select(frame => new RzxInputFrame(frame.FetchCount, []))])]);

        var exception = Assert.Throws<InvalidDataException>(() => new RzxReplayRunner(starved, enableSound: false).ReplayToVideo(new FrameRecorder()));

        Assert.Equal("RZX replay has no recorded input byte for the port read.", exception.Message);
    }
}
