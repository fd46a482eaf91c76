// Stand-in for RenderHeads AVProMovieCapture DeviceList: the devices of one kind, found by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RenderHeads.Media.AVProMovieCapture
{
    public class DeviceList : IEnumerable<Device>
    {
        readonly List<Device> m_Devices;
        internal DeviceList(IEnumerable<Device> devices) { m_Devices = devices.ToList(); }

        public Device FindDevice(string name) =>
            string.IsNullOrEmpty(name) ? null : m_Devices.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));

        public IEnumerator<Device> GetEnumerator() => m_Devices.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
