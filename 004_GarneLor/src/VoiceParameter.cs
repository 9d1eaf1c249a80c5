/*
 * Holds one voice setting's name, default and range; assigning Value also sends it to Alrenia
 * under Name.
 */
namespace GarneLor
{
    public class VoiceParameter
    {
        public string Name;
        public float Default;
        public float MinValue;
        public float MaxValue;
        public float TypeController;
        public float SwitchGroup;

        private float _value;
        public float Value { get => _value; set { _value = value; AlreniaSDKDotNET.Alrenia.SetValue(this.Name, value); } }
    }
}
