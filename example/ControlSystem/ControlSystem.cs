using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Crestron.Logos.SplusObjects;
using RendaTia;
using UserModule_DEVICEMODULE;

namespace ControlSystem
{
    /// <summary>
    /// The control system's part: it creates the system module and one device module per zone,
    /// starts them as the control system does, turns typed lines into signals and reports every
    /// output change as "&lt;module&gt; &lt;SIGNAL&gt; = &lt;value&gt;".
    /// </summary>
    public class ControlSystem
    {
        public readonly RENDATIA_MODULE System = new RENDATIA_MODULE();
        public readonly List<UserModuleClass_DEVICEMODULE> Zones = new List<UserModuleClass_DEVICEMODULE>();
        readonly List<Dictionary<string, object>> _inputs = new List<Dictionary<string, object>>();

        public event Action<string> Output;

        /// <summary>One device module per reference name, with instance names Zone0001, Zone0002, ...</summary>
        public ControlSystem(IList<string> reference_names)
        {
            System.Ready_Out = v => Emit("system READY_FB = " + v);
            for (int i = 0; i < reference_names.Count; i++)
            {
                var zone = new UserModuleClass_DEVICEMODULE(string.Format("Zone{0:D4}", i + 1), reference_names[i], CrestronStringEncoding.eEncodingASCII);
                zone.LogosSplusInitialize();
                zone.LogosSimplSharpInitialize();
                var signals = typeof(UserModuleClass_DEVICEMODULE).GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                    .Where(f => typeof(InputSignal).IsAssignableFrom(f.FieldType) || typeof(OutputSignal).IsAssignableFrom(f.FieldType))
                    .ToDictionary(f => f.Name, f => f.GetValue(zone));
                var names = signals.Where(kv => kv.Value is OutputSignal).ToDictionary(kv => kv.Value, kv => kv.Key);
                var prefix = (i + 1) + " ";
                zone.OutputChanged += (signal, value) => Emit(prefix + names[signal] + " = " + value);
                _inputs.Add(signals);
                Zones.Add(zone);
            }
            foreach (var zone in Zones)
                zone.FunctionMain(null);
        }

        void Emit(string line)
        {
            var h = Output;
            if (h != null) h(line);
        }

        /// <summary>
        /// "system READY|IP|ENABLEDEBUGMODE|PAUSEALL|MUTEALL value" drives the system module;
        /// "&lt;n&gt; SIGNAL value" sets an input of device module n (a string input takes the rest of the line).
        /// </summary>
        public void Input(string line)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 3);
            if (parts.Length < 3) throw new ArgumentException("expected: <system|n> <SIGNAL> <value>");
            if (parts[0] == "system")
            {
                switch (parts[1])
                {
                    case "READY": System.Ready_In(int.Parse(parts[2])); break;
                    case "IP": System.IP_In(parts[2]); break;
                    case "ENABLEDEBUGMODE": System.EnableDebugMode_In(int.Parse(parts[2])); break;
                    case "PAUSEALL": System.PauseAll_In(int.Parse(parts[2])); break;
                    case "MUTEALL": System.MuteAll_In(int.Parse(parts[2])); break;
                    default: throw new ArgumentException("no such system input: " + parts[1]);
                }
                return;
            }
            object signal;
            if (!_inputs[int.Parse(parts[0]) - 1].TryGetValue(parts[1], out signal) || !(signal is InputSignal))
                throw new ArgumentException("no such input: " + parts[1]);
            if (signal is StringInput) ((StringInput)signal).SetValue(parts[2]);
            else if (signal is AnalogInput) ((AnalogInput)signal).SetValue((ushort)int.Parse(parts[2]));
            else ((DigitalInput)signal).SetValue((ushort)int.Parse(parts[2]));
        }
    }
}
