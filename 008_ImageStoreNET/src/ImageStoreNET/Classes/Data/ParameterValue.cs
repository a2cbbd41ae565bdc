/*
 * Pairs a parameter name with a string value. Both are set by the constructor and can be replaced
 * later through the Parameter and Value properties, with no checks on either.
 */
namespace ImageStoreNET.Classes.Data
{
    /// <summary>
    /// Summary description for ParameterValue.
    /// </summary>
    public class ParameterValue
    {
        private string _value;
        private string _parameter;

        public ParameterValue(string parameter, string value)
        {
            _parameter = parameter;
            _value = value;
        }

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public string Parameter
        {
            get { return _parameter; }
            set { _parameter = value; }
        }
    }
}
