/*
 * Combines child conditions into one result, as a logical AND or a logical OR chosen by Type.
 * Evaluate hands off to EvaluateAll or EvaluateAny. Each one evaluates the children in list order,
 * stops at the first result that settles the outcome, and keeps the earliest RetryAfter among the
 * children it evaluated. Clone copies the children one by one, and GetUsedVariables gathers
 * variable usages from them.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using FileJugglerCore.Log;
using FileJugglerCore.RuleExecution;
using FileJugglerCore.Variables;
using System;

namespace FileJugglerCore.Conditions
{
  public abstract class ConditionList : Condition, IUsesVariables
  {
	/// <summary>
	/// Not serialized: after XML loading the mode comes from the constructor of the concrete
	/// subclass. The base default is All.
	/// </summary>
	[XmlIgnore]
	public ConditionListType Type;

	public List<Condition> Conditions = new List<Condition>();

	public ConditionList()
	{
	  Type = ConditionListType.All;
	}

	private EvaluationResult EvaluateAny(RuleFileInformation ruleFileInformation, IFileJugglerLogger logger)
	{
	  EvaluationResult result = new EvaluationResult();
	  logger.Debug("Any of the following must be true:");
	  int i = 0;
	  foreach (Condition condition in Conditions)
	  {
		EvaluationResult evalResult = condition.Evaluate(ruleFileInformation, logger);
		result.Result |= evalResult.Result;
		i++;
		if (evalResult.RetryAfter != null)
		{
		  // Comparing with a null RetryAfter through the lifted < operator gives false, so the
		  // null check is what lets the first non-null value be taken. A later value replaces it
		  // only when it is earlier.
		  result.RetryAfter = ((evalResult.RetryAfter < result.RetryAfter) || (result.RetryAfter == null)) ? evalResult.RetryAfter : result.RetryAfter;
		}
		if (result.Result)
		{
		  break;
		}
	  }
	  if (result.Result)
	  {
		// i counts the conditions evaluated; a value below Count means the loop stopped early on a
		// true result.
		if (i < Conditions.Count)
		{
		  logger.Debug("At least one of the conditions were met. It wasn't neccessary to evaluate all conditions.");
		}
		else
		{
		  logger.Debug("At least one of the conditions were met.");
		}
	  }
	  else
	  {
		logger.Debug("No conditions were met.");
	  }
	  return result;
	}

	private EvaluationResult EvaluateAll(RuleFileInformation ruleFileInformation, IFileJugglerLogger logger)
	{
	  EvaluationResult returnResult = new EvaluationResult();
	  logger.Debug("All of the following must be true:");
	  int i = 0;
	  for (int j = 0; j < Conditions.Count; j++)
	  {
		// Example: children returning true, false, true stop after the second, which leaves i at 2
		// of 3 and logs that not all were evaluated.
		EvaluationResult evalResult = Conditions[j].Evaluate(ruleFileInformation, logger);
		if (j == 0)
		{
		  returnResult.Result = evalResult.Result;
		}
		else
		{
		  returnResult.Result &= evalResult.Result;
		}
		i++;
		if (evalResult.RetryAfter != null && (returnResult.RetryAfter == null || evalResult.RetryAfter < returnResult.RetryAfter))
		{
		  returnResult.RetryAfter = evalResult.RetryAfter;
		}
		if (!returnResult.Result)
		{
		  break;
		}
	  }
	  if (returnResult.Result)
	  {
		logger.Debug("All conditions were met.");
	  }
	  else if (i < Conditions.Count)
	  {
		logger.Debug("Not all conditions were met. It wasn't neccessary to evaluate all conditions.");
	  }
	  else
	  {
		logger.Debug("Not all conditions were met.");
	  }
	  return returnResult;
	}

	public override EvaluationResult Evaluate(RuleFileInformation ruleFileInformation, IFileJugglerLogger logger)
	{
	  EvaluationResult returnResult = new EvaluationResult();
	  switch (Type)
	  {
		case ConditionListType.Any:
		  returnResult = EvaluateAny(ruleFileInformation, logger);
		  break;
		case ConditionListType.All:
		  returnResult = EvaluateAll(ruleFileInformation, logger);
		  break;
	  }
	  return returnResult;
	}

	public override object Clone()
	{
	  List<Condition> newSourceConditions = new List<Condition>();
	  foreach (Condition condition in Conditions)
	  {
		// Children are cloned through their own Clone, so nested lists recurse. Without replacing
		// the list, the clone would share it with the original.
		newSourceConditions.Add((Condition)condition.Clone());
	  }
	  ConditionList cloned = (ConditionList)MemberwiseClone();
	  cloned.Conditions = newSourceConditions;
	  return cloned;
	}

	public IEnumerable<VariableUsage> GetUsedVariables()
	{
	  // Walks the children from last to first. A nested ConditionList yields its own children's
	  // usages, since it implements IUsesVariables.
	  for (int i = Conditions.Count - 1; i >= 0; i--)
	  {
		Condition c = Conditions[i];
		if (c is IUsesVariables)
		{
		  foreach (VariableUsage variableUsage in (c as IUsesVariables).GetUsedVariables())
		  {
			yield return variableUsage;
		  }
		}
	  }
	}
  }
}
