// Stand-in for NAppUpdate.Framework (the auto-update library): only the members the studio's
// updater calls, written from its callers.
using System.Collections.Generic;
using NAppUpdate.Framework.Common;
using NAppUpdate.Framework.Tasks;

namespace NAppUpdate.Framework.Conditions
{
    /// <summary>
    /// Combines conditions left to right: the first one starts the result, each next one is
    /// joined by its ConditionType. No conditions at all is met.
    /// </summary>
    public class BooleanCondition : IUpdateCondition
    {
        /// <summary>
        /// How a condition joins the ones before it (NOT means "and not").
        /// </summary>
        public enum ConditionType
        {
            AND,
            OR,
            NOT
        }

        private readonly List<KeyValuePair<IUpdateCondition, ConditionType>> _conditions =
            new List<KeyValuePair<IUpdateCondition, ConditionType>>();

        public BooleanCondition()
        {
            Attributes = new Dictionary<string, string>();
        }

        public IDictionary<string, string> Attributes { get; private set; }

        public void AddCondition(IUpdateCondition condition, ConditionType type)
        {
            _conditions.Add(new KeyValuePair<IUpdateCondition, ConditionType>(condition, type));
        }

        public bool IsMet(IUpdateTask task)
        {
            bool? result = null;
            foreach (var pair in _conditions)
            {
                bool met = pair.Key.IsMet(task);
                switch (pair.Value)
                {
                    case ConditionType.OR:
                        result = (result ?? false) || met;
                        break;
                    case ConditionType.NOT:
                        result = (result ?? true) && !met;
                        break;
                    default:
                        result = (result ?? true) && met;
                        break;
                }
            }
            return result ?? true;
        }
    }
}
