/*
 * Round-trips a configuration through Save and Load and checks that nothing is lost. One rule in a
 * group holds an instance of every action type and, inside an any-list, every condition type.
 * Beside it sit a disabled rule and every variable not created by the system.
 */
using System;
using System.Linq;
using FileJugglerCore.Actions;
using FileJugglerCore.Conditions;
using FileJugglerCore.Variables;
using Xunit;

namespace FileJugglerCore.Tests
{
    public class ConfigurationTests : TestEnvironment
    {
        [Fact]
        public void SaveThenLoadKeepsEveryActionConditionAndVariable()
        {
            var variables = new VariableEnumerator();
            var configuration = new Configuration(variables, new ConditionEnumerator(), new ActionEnumerator());
            // Types are sorted by name before use, so the type sequences compared after loading
            // also prove that order is kept.
            var actionTypes = new ActionEnumerator().OrderBy(t => t.Name).ToList();
            var conditionTypes = new ConditionEnumerator().OrderBy(t => t.Name).ToList();
            var userVariables = variables.Where(v => v.Type != VariableType.SystemCreated).ToList();
            // Each variable gets a fresh id, so matching ids after loading show they were read
            // back from the saved file.
            userVariables.ForEach(v => v.Id = Guid.NewGuid());

            var group = new RuleGroup { Description = "Office" };
            var rule = NewRule(Work, new ConditionListAny { Conditions = conditionTypes.Select(t => (Condition)Activator.CreateInstance(t)).ToList() },
                actionTypes.Select(t => (Actions.Action)Activator.CreateInstance(t)).ToArray());
            // One action property is changed, so the check below confirms that settings inside an
            // action survive, not only its type.
            rule.Actions.OfType<SortInFolders>().Single().SortType = SortType.ByMonth;
            group.Rules.Add(rule);
            // A second rule with Enabled false checks that the flag is stored.
            group.Rules.Add(new Rule { Description = "Disabled", Enabled = false });
            var data = new ConfigurationData();
            data.Rules.Add(group);
            data.UserVariables.AddRange(userVariables);
            configuration.Save(data);

            var loaded = configuration.Load();
            var loadedGroup = (RuleGroup)loaded.Rules.Single();
            Assert.Equal("Office", loadedGroup.Description);
            var loadedRule = loadedGroup.Rules[0];
            Assert.Equal(rule.RuleId, loadedRule.RuleId);
            Assert.Equal(Work, loadedRule.WatchDirectories.Single().Path);
            Assert.Equal(actionTypes, loadedRule.Actions.Select(a => a.GetType()));
            Assert.Equal(SortType.ByMonth, loadedRule.Actions.OfType<SortInFolders>().Single().SortType);
            Assert.Equal(conditionTypes, ((ConditionList)loadedRule.Condition).Conditions.Select(c => c.GetType()));
            Assert.False(loadedGroup.Rules[1].Enabled);
            Assert.Equal(userVariables.Select(v => (v.GetType(), v.Id)), loaded.UserVariables.Select(v => (v.GetType(), v.Id)));
        }
    }
}
