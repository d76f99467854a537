// Stand-in for deltaDNA's DeltaDNA.Params: named event parameters; nested Params become dictionaries.
using System.Collections.Generic;

namespace DeltaDNA
{
    public class Params
    {
        private readonly Dictionary<string, object> _params = new Dictionary<string, object>();

        public Params AddParam(string key, object value)
        {
            _params[key] = value;
            return this;
        }

        public Dictionary<string, object> AsDictionary()
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> param in _params)
            {
                Params nested = param.Value as Params;
                result[param.Key] = nested != null ? nested.AsDictionary() : param.Value;
            }
            return result;
        }
    }
}
