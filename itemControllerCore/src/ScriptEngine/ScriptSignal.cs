/*
 * A keyed signal; TransmitScriptSignal stamps Source with the sender's serial number.
 */
namespace item.ControllerCore.ScriptEngine
{
    public class ScriptSignal
    {
        public uint Source;
        public uint Destination;
        public string Key;
        public object Value;
    }  
}
