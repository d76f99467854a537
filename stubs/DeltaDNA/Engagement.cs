// Stand-in for deltaDNA's DeltaDNA.Engagement: a decision point request; JSON holds the decision, which stays
// null since no engage server answers.
using System.Collections.Generic;

namespace DeltaDNA
{
    public class Engagement
    {
        private readonly Params _params = new Params();

        public Engagement(string decisionPoint)
        {
            DecisionPoint = decisionPoint;
        }

        public string DecisionPoint { get; private set; }
        public Dictionary<string, object> JSON { get; private set; }
        public string Error { get; internal set; }

        public Engagement AddParam(string key, object value)
        {
            _params.AddParam(key, value);
            return this;
        }
    }
}
