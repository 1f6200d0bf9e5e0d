// Stand-in for the SIMPL+ runtime (Crestron.Logos.SplusObjects): the module base class and its
// signals. The host (the control system) sets an input's value, which runs the handlers registered
// on it; an output keeps its value and tells the host. Instance and reference names are the host's.
using System;
using System.Collections.Generic;

namespace Crestron.Logos.SplusObjects
{
    public enum CrestronStringEncoding
    {
        eEncodingASCII,
        eEncodingUTF16
    }

    public class SignalEventArgs : EventArgs
    {
        public SignalEventArgs(object signal) { Signal = signal; }
        public object Signal { get; private set; }
    }

    public class InputChangeHandlerWrapper
    {
        readonly Func<object, object> _handler;
        public InputChangeHandlerWrapper(Func<object, object> handler, bool isLocal) { _handler = handler; }
        internal void Invoke(object signal) { _handler(new SignalEventArgs(signal)); }
    }

    public class SplusExecutionContext
    {
        public int SourceCodeLine { get; set; }
    }

    /// <summary>An input; the host's SetValue stores the value and runs each change handler in turn.</summary>
    public abstract class InputSignal
    {
        protected InputSignal(uint number, SplusObject owner) { Number = number; Owner = owner; }
        public uint Number { get; private set; }
        public SplusObject Owner { get; private set; }

        protected void Changed(List<InputChangeHandlerWrapper> handlers)
        {
            foreach (var h in handlers.ToArray()) h.Invoke(this);
        }
    }

    public class DigitalInput : InputSignal
    {
        public DigitalInput(uint number, SplusObject owner) : base(number, owner) { }
        public ushort Value { get; private set; }
        public List<InputChangeHandlerWrapper> OnDigitalChange { get; } = new List<InputChangeHandlerWrapper>();
        public void SetValue(ushort value) { Value = value; Changed(OnDigitalChange); }
    }

    public class AnalogInput : InputSignal
    {
        public AnalogInput(uint number, SplusObject owner) : base(number, owner) { }
        /// <summary>The 16-bit value read as signed, as SIMPL+ does for a negative analog.</summary>
        public int IntValue { get { return (short)Value; } }
        public ushort Value { get; private set; }
        public List<InputChangeHandlerWrapper> OnAnalogChange { get; } = new List<InputChangeHandlerWrapper>();
        public void SetValue(ushort value) { Value = value; Changed(OnAnalogChange); }
    }

    public class StringInput : InputSignal
    {
        readonly int _maxLength;
        string _value = "";
        public StringInput(uint number, int maxLength, SplusObject owner) : base(number, owner) { _maxLength = maxLength; }
        public List<InputChangeHandlerWrapper> OnSerialChange { get; } = new List<InputChangeHandlerWrapper>();
        public Crestron.SimplSharp.SimplSharpString ToSimplSharpString() { return _value; }
        public void SetValue(string value)
        {
            _value = value.Length > _maxLength ? value.Substring(0, _maxLength) : value;
            Changed(OnSerialChange);
        }
    }

    /// <summary>An output; each value written is kept and handed to the owner's OutputChanged.</summary>
    public abstract class OutputSignal
    {
        protected OutputSignal(uint number, SplusObject owner) { Number = number; Owner = owner; }
        public uint Number { get; private set; }
        public SplusObject Owner { get; private set; }
        protected void Changed(object value) { Owner.OnOutputChanged(this, value); }
    }

    public class DigitalOutput : OutputSignal
    {
        ushort _value;
        public DigitalOutput(uint number, SplusObject owner) : base(number, owner) { }
        public ushort Value { get { return _value; } set { _value = value; Changed(value); } }
    }

    public class AnalogOutput : OutputSignal
    {
        ushort _value;
        public AnalogOutput(uint number, SplusObject owner) : base(number, owner) { }
        public ushort Value { get { return _value; } set { _value = value; Changed(value); } }
    }

    public class StringOutput : OutputSignal
    {
        public StringOutput(uint number, SplusObject owner) : base(number, owner) { }
        public string Value { get; private set; } = "";
        public void UpdateValue(string value) { Value = value; Changed(value); }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SplusStructAttribute : Attribute
    {
        public SplusStructAttribute(int size, bool isNvram, bool isStruct) { }
    }

    public class SplusStructureBase
    {
        public SplusStructureBase(SplusObject caller) { }
        public void PopulateCustomAttributeList(bool value) { }
    }

    public abstract class SplusObject
    {
        readonly string _instanceName;
        readonly string _referenceName;

        protected SplusObject(string instanceName, string referenceId, CrestronStringEncoding encoding)
        {
            _instanceName = instanceName;
            _referenceName = referenceId;
        }

        protected Dictionary<uint, DigitalInput> m_DigitalInputList = new Dictionary<uint, DigitalInput>();
        protected Dictionary<uint, DigitalOutput> m_DigitalOutputList = new Dictionary<uint, DigitalOutput>();
        protected Dictionary<uint, AnalogInput> m_AnalogInputList = new Dictionary<uint, AnalogInput>();
        protected Dictionary<uint, AnalogOutput> m_AnalogOutputList = new Dictionary<uint, AnalogOutput>();
        protected Dictionary<uint, StringInput> m_StringInputList = new Dictionary<uint, StringInput>();
        protected Dictionary<uint, StringOutput> m_StringOutputList = new Dictionary<uint, StringOutput>();
        protected SplusStructureBase NVRAM;

        /// <summary>Raised with the output and its new value each time the module writes an output.</summary>
        public event Action<OutputSignal, object> OutputChanged;
        internal void OnOutputChanged(OutputSignal signal, object value) { var h = OutputChanged; if (h != null) h(signal, value); }

        public abstract void LogosSplusInitialize();
        public abstract void LogosSimplSharpInitialize();
        public abstract object FunctionMain(object obj);

        protected string GetSymbolInstanceName() { return _instanceName; }
        protected string GetSymbolReferenceName() { return _referenceName; }

        protected SplusExecutionContext SplusThreadStartCode(SignalEventArgs args) { return new SplusExecutionContext(); }
        protected SplusExecutionContext SplusSimplSharpDelegateThreadStartCode() { return new SplusExecutionContext(); }
        protected SplusExecutionContext SplusFunctionMainStartCode() { return new SplusExecutionContext(); }
        protected void ObjectFinallyHandler() { }
        protected void ObjectFinallyHandler(SignalEventArgs args) { }

        /// <summary>The runtime prints an exception that a module's code did not handle.</summary>
        protected void ObjectCatchHandler(Exception e) { Console.Error.WriteLine("[" + _instanceName + "] " + e); }
    }
}
