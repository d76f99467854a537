// Stand-in for deltaDNA's DeltaDNA.GameEvent: a named event with its parameters.
using System.Collections.Generic;

namespace DeltaDNA
{
    public class GameEvent
    {
        private readonly Params _params = new Params();

        public GameEvent(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public GameEvent AddParam(string key, object value)
        {
            _params.AddParam(key, value);
            return this;
        }

        public Dictionary<string, object> AsDictionary()
        {
            return new Dictionary<string, object>
            {
                { "eventName", Name },
                { "eventParams", _params.AsDictionary() }
            };
        }
    }
}
