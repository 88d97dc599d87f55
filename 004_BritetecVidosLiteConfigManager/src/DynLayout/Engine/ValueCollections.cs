/*
 * What control managers keep
 * per device between loading and saving. DeviceValueCollectionBase holds one value collection per
 * device (CreateAddValueCollection makes it on first use) and the slave values the user changed
 * (ChangedControls, keyed "<control id>+++<index>").
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>Base of the values one manager keeps for one device.</summary>
    public class ValueCollectionBase
    {
        public IDevice Device { get; set; }
    }

    public class DeviceValueCollectionBase<T> : Dictionary<IDevice, T> where T : ValueCollectionBase, new()
    {
        public ChangedControlsCollection ChangedControls { get; } = new ChangedControlsCollection();

        /// <summary>The collection of the device, made and added if there is none yet.</summary>
        public T CreateAddValueCollection(IDevice device)
        {
            T res;
            GetAddValueCollection(device, out res);
            return res;
        }

        /// <summary>True when the device had a collection already; res is the (new) collection.</summary>
        public bool GetAddValueCollection(IDevice device, out T res)
        {
            if (TryGetValue(device, out res)) return true;
            res = new T { Device = device };
            Add(device, res);
            return false;
        }

        public bool GetValueCollection(IDevice device, out T res)
        {
            return TryGetValue(device, out res);
        }

        public new virtual void Clear()
        {
            base.Clear();
            ChangedControls.Clear();
        }
    }

    public class ChangedControl
    {
        public ChangedControl(int controlIndex, string controlId, string value)
        {
            ControlIndex = controlIndex;
            ControlId = controlId;
            Value = value;
        }

        public int ControlIndex { get; private set; }
        public string ControlId { get; private set; }
        public string Value { get; private set; }
    }

    /// <summary>The last value of each changed slave, keyed "&lt;control id&gt;+++&lt;index&gt;".</summary>
    public class ChangedControlsCollection : Dictionary<string, ChangedControl>
    {
        public void Add(int index, string controlId, string value)
        {
            this[controlId + "+++" + index] = new ChangedControl(index, controlId, value);
        }
    }
}
