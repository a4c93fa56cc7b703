// Stand-in for Plugin.BLE's platform implementation: an adapter that is always on and finds one jump mat.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE.Abstractions
{
    internal class BluetoothLE : IBluetoothLE
    {
        // Never raised: the adapter stays on.
#pragma warning disable CS0067
        public event EventHandler<BluetoothStateChangedArgs> StateChanged;
#pragma warning restore CS0067

        public BluetoothState State { get { return BluetoothState.On; } }

        public IAdapter Adapter { get; } = new Adapter();
    }

    internal class Adapter : IAdapter
    {
        private readonly List<IDevice> m_connectedDevices = new List<IDevice>();

        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceEventArgs> DeviceConnected;
        public event EventHandler<DeviceEventArgs> DeviceDisconnected;
        public event EventHandler ScanTimeoutElapsed;

        // Never raised: the mat does not drop its connection.
#pragma warning disable CS0067
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
#pragma warning restore CS0067

        public IReadOnlyList<IDevice> ConnectedDevices { get { return m_connectedDevices.ToList(); } }

        public Task StartScanningForDevicesAsync()
        {
            // A connected mat stops advertising, so a scan finds the mat only while it is free.
            if (m_connectedDevices.Contains(JumpMat.Device))
            {
                ScanTimeoutElapsed?.Invoke(this, System.EventArgs.Empty);
            }
            else
            {
                DeviceDiscovered?.Invoke(this, new DeviceEventArgs(JumpMat.Device));
            }

            // Returns at once, where Plugin.BLE scans until its scan timeout and then raises
            // ScanTimeoutElapsed; here a free mat is found with no timeout event after it.
            return Task.CompletedTask;
        }

        public Task StopScanningForDevicesAsync()
        {
            return Task.CompletedTask;
        }

        public Task ConnectToDeviceAsync(IDevice device)
        {
            if (!(device is Device))
            {
                throw new ArgumentException("Unknown device.", nameof(device));
            }

            if (!m_connectedDevices.Contains(device))
            {
                m_connectedDevices.Add(device);
                DeviceConnected?.Invoke(this, new DeviceEventArgs(device));
            }

            return Task.CompletedTask;
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            if (m_connectedDevices.Remove(device))
            {
                // Notifications end with the connection; the next connection subscribes again.
                ((Device)device).StopUpdates();
                DeviceDisconnected?.Invoke(this, new DeviceEventArgs(device));
            }

            return Task.CompletedTask;
        }
    }

    internal class Device : IDevice
    {
        private readonly IReadOnlyList<Service> m_services;

        public Device(string name, params Service[] services)
        {
            Name = name;
            m_services = services;
        }

        public string Name { get; }

        public Task<IReadOnlyList<IService>> GetServicesAsync()
        {
            return Task.FromResult<IReadOnlyList<IService>>(m_services.ToList<IService>());
        }

        public void StopUpdates()
        {
            foreach (var characteristic in m_services.SelectMany(s => s.Characteristics))
            {
                characteristic.IsUpdating = false;
            }
        }
    }

    internal class Service : IService
    {
        public Service(Guid id, params Characteristic[] characteristics)
        {
            Id = id;
            Characteristics = characteristics;
        }

        public Guid Id { get; }

        public IReadOnlyList<Characteristic> Characteristics { get; }

        public Task<IReadOnlyList<ICharacteristic>> GetCharacteristicsAsync()
        {
            return Task.FromResult<IReadOnlyList<ICharacteristic>>(Characteristics.ToList<ICharacteristic>());
        }
    }

    internal class Characteristic : ICharacteristic
    {
        private readonly bool m_canUpdate;
        private readonly bool m_canWrite;

        public Characteristic(Guid id, bool can_update, bool can_write)
        {
            Id = id;
            Value = new byte[0];
            m_canUpdate = can_update;
            m_canWrite = can_write;
        }

        public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        /// <summary>
        /// Raised with a copy of each value written.
        /// </summary>
        public event Action<byte[]> Written;

        public Guid Id { get; }

        public byte[] Value { get; private set; }

        public bool IsUpdating { get; set; }

        public Task StartUpdatesAsync()
        {
            if (!m_canUpdate)
            {
                throw new InvalidOperationException("Characteristic does not support notify.");
            }

            IsUpdating = true;
            return Task.CompletedTask;
        }

        public Task<bool> WriteAsync(byte[] data)
        {
            if (!m_canWrite)
            {
                throw new InvalidOperationException("Characteristic does not support write.");
            }

            Value = data.ToArray();
            Written?.Invoke(Value.ToArray());
            return Task.FromResult(true);
        }

        /// <summary>
        /// Sets the value as a notification from the device would, and raises ValueUpdated.
        /// </summary>
        public void Update(byte[] value)
        {
            // Raises ValueUpdated whether or not StartUpdatesAsync was called, since IsUpdating is
            // not checked, where a real device only notifies after updates are started.
            Value = value;
            ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
        }
    }
}
