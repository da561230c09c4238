/*
 * Class-level attributes that each store one value, set in the constructor and exposed as a
 * readonly field, except ClassDisabled, which carries none. Every one is limited to classes, and
 * since AllowMultiple is left at false, a class can have at most one of each. Action classes such
 * as AddToZip use ClassName, ClassGroupName and ClassOrder to give a readable name, a group and a
 * position.
 */
using System;

namespace FileJugglerCore.Attributes {
  [AttributeUsage(AttributeTargets.Class)]
  public class ClassDisabled : Attribute {
	public ClassDisabled() {
	}
  }

  [AttributeUsage(AttributeTargets.Class)]
  public class ClassGroupName : Attribute {
	public readonly string Group;

	public ClassGroupName(string group) {
	  Group = group;
	}
  }

  [AttributeUsage(AttributeTargets.Class)]
  public class ClassName : Attribute {
	public readonly string Name;

	public ClassName(string name) {
	  Name = name;
	}
  }

  [AttributeUsage(AttributeTargets.Class)]
  public class ClassGroupOrder : Attribute {
	public readonly int Order;

	public ClassGroupOrder(int order) {
	  Order = order;
	}
  }

  [AttributeUsage(AttributeTargets.Class)]
  public class ClassOrder : Attribute {
	public readonly int Order;

	public ClassOrder(int order) {
	  Order = order;
	}
  }

  [AttributeUsage(AttributeTargets.Class)]
  public class VariableConditionOrder : Attribute {
	public readonly int Order;

	public VariableConditionOrder(int order) {
	  Order = order;
	}
  }

  [AttributeUsage(AttributeTargets.Class)]
  public class VariableConditionPrimary : Attribute {
	public readonly bool Primary;

	public VariableConditionPrimary(bool primary) {
	  Primary = primary;
	}
  }

  [AttributeUsage(AttributeTargets.Class)]
  public class VariableConditionType : Attribute {
	/// <summary>
	/// Stores a Type object rather than a name, so it is given as typeof(...) where the attribute
	/// is applied.
	/// </summary>
	public readonly Type ConditionType;

	public VariableConditionType(Type conditionType) {
	  ConditionType = conditionType;
	}
  }
}
