/*
 * Routes Z80 port reads and writes to registered devices and keeps one cache slot per port for
 * each direction. The first access to a port scans the device list for the single device whose
 * CanHandle accepts it, then stores that device. A port nobody claims caches a null device, so
 * reads from it give 0xFF and writes to it are dropped. Adding or removing any device clears the
 * whole cache for that direction, so each port is looked up again on its next access.
 */
using System.Runtime.CompilerServices;

namespace TordeBex.OakEmu.Cpus.Z80;

public sealed class InputOutput
{
    /// <summary>
    /// Indexed by the 16-bit port. A null slot means the port is not yet resolved, not that it has
    /// no device.
    /// </summary>
    private readonly InputDevice?[] inputDeviceCache = new InputDevice?[65536];
    private readonly OutputDevice?[] outputDeviceCache = new OutputDevice?[65536];
    private readonly List<InputDevice> inputDevices = new();
    private readonly List<OutputDevice> outputDevices = new();

    /// <summary>
    /// CanHandle answers are cached, so if a device changes the ports it claims after use, they are
    /// only rechecked after the next add or remove.
    /// </summary>
    public void AddDevice(InputDevice device)
    {
        // New device so cache is invalid.
        Array.Clear(inputDeviceCache);

        inputDevices.Add(device);
    }

    public void RemoveDevice(InputDevice device)
    {
        // Removing a device that was never added leaves the cache alone.
        if (inputDevices.Remove(device))
        {
            // Removed a device, so cache is invalid.
            Array.Clear(inputDeviceCache);
        }
    }

    public void ClearInputDevices()
    {
        Array.Clear(inputDeviceCache);

        inputDevices.Clear();
    }

    public void AddDevice(OutputDevice device)
    {
        // New device so cache is invalid.
        Array.Clear(outputDeviceCache);

        outputDevices.Add(device);
    }

    public void RemoveDevice(OutputDevice device)
    {
        if (outputDevices.Remove(device))
        {
            // Removed a device, so cache is invalid.
            Array.Clear(outputDeviceCache);
        }
    }

    public void ClearOutputDevices()
    {
        Array.Clear(outputDeviceCache);

        outputDevices.Clear();
    }

    public void ClearDevices()
    {
        ClearInputDevices();
        ClearOutputDevices();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public byte Read(ushort port)
    {
        var device = inputDeviceCache[port];
        if (device is null)
        {
            device = GetInputDevice(port);
            inputDeviceCache[port] = device;
        }

        // For an unclaimed port, this returns the null device's 0xFF.
        return device.Read(port);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool TryRead(ushort port, out byte value)
    {
        var device = inputDeviceCache[port];
        if (device is null)
        {
            device = GetInputDevice(port);
            inputDeviceCache[port] = device;
        }

        // The type test on the cached null device is what tells an unclaimed port apart from a
        // real device.
        if (device is NullInputDevice)
        {
            value = 0;
            return false;
        }

        value = device.Read(port);
        return true;
    }

    private InputDevice GetInputDevice(ushort port)
    {
        var devices = inputDevices.Where(x => x.CanHandle(port)).ToList();

        // Two or more matching devices throw. That result is not cached, so each later access to
        // that port throws again.
        return devices.Count switch
        {
            0 => NullInputDevice.Instance,
            1 => devices[0],
            _ => throw new InvalidOperationException($"Multiple input devices can handle the port {port}.")
        };
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public byte Read(int port)
    {
        // The cast keeps the low 16 bits, so port 0x100FE reads port 0x00FE.
        return Read((ushort)port);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool TryRead(int port, out byte value)
    {
        return TryRead((ushort)port, out value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Write(ushort port, byte value)
    {
        var device = outputDeviceCache[port];
        if (device is null)
        {
            device = GetOutputDevice(port);
            outputDeviceCache[port] = device;
        }

        device.Write(port, value);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool TryWrite(ushort port, byte value)
    {
        var device = outputDeviceCache[port];
        if (device is null)
        {
            device = GetOutputDevice(port);
            outputDeviceCache[port] = device;
        }

        if (device is NullOutputDevice)
        {
            return false;
        }

        device.Write(port, value);
        return true;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool TryWrite(int port, byte value)
    {
        return TryWrite((ushort)port, value);
    }

    private OutputDevice GetOutputDevice(ushort port)
    {
        var devices = outputDevices.Where(x => x.CanHandle(port)).ToList();

        return devices.Count switch
        {
            0 => NullOutputDevice.Instance,
            1 => devices[0],
            _ => throw new InvalidOperationException($"Multiple output devices can handle the port {port}.")
        };
    }
}
