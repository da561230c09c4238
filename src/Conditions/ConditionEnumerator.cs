/*
 * Finds every concrete Condition subclass, direct or indirect, in the assembly that defines
 * Condition, and exposes these as a fixed list of types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace FileJugglerCore.Conditions
{
    public class ConditionEnumerator : IEnumerable<Type>
    {
        private readonly List<Type> conditionTypes = new List<Type>();

        public ConditionEnumerator()
        {
            // The scan runs once, at construction. Attributes such as ClassDisabled are not
            // checked here, so SleepCondition is listed too.
            var conditions = Assembly.GetAssembly(typeof(Condition)).GetTypes()
                                .Where(t => t.IsClass && !t.IsAbstract && t.IsSubclassOf(typeof(Condition)));
            foreach (Type conditionType in conditions)
            {
                conditionTypes.Add(conditionType);
            }
        }

        public IEnumerator<Type> GetEnumerator()
        {
            return conditionTypes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
